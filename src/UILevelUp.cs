/*
 * Shows a level-up or rank-up panel built from the static data and isRankUp fields, which callers
 * must set before the object is activated. Awake registers the instance and hides the object.
 * OnEnable then runs either RankUp or LevelUp. Each of these clears the old item rows, fills the
 * header through UpdateRankAndLevel, adds reward and unlock rows through InstantiateItem, and
 * shows only the containers that received rows. Update animates the level filler, and OnDisable
 * decides whether data is reset for the next showing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UILevelUp : MonoBehaviour
{
    /// <summary>
    /// Chooses which scroll list a row goes into; only Reward rows push an entry to UIRewardPopup.
    /// </summary>
    private enum BonusType
    {
        Reward, Unlock
    }

    [Header("UI Level Up")]
    [SerializeField]
    private Text subtitle;
    [Header("UI Level Up - Level")]
    [SerializeField]
    private Image levelFiller;
    [SerializeField]
    private Text levelText;
    [Header("UI Level Up - Rank")]
    [SerializeField]
    private Image rankIcon;
    [SerializeField]
    private Text rankText;
    [Header("UI Level Up - Prefabs")]
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private GameObject mapPrefab;
    [Header("UI Level Up - Rewards")]
    [SerializeField]
    private GameObject containerRewards;
    [SerializeField]
    private ScrollRect scrollRewards;
    [SerializeField]
    private GameObject[] arrowsRewards;
    [Header("UI Level Up - Unlocks")]
    [SerializeField]
    private GameObject containerUnlocks;
    [SerializeField]
    private ScrollRect scrollUnlocks;
    [SerializeField]
    private GameObject[] arrowsUnlocks;

    /// <summary>
    /// Shared response read by OnEnable; OnDisable may replace it with a fresh instance, and a zero
    /// rank and level then makes the next OnEnable do nothing.
    /// </summary>
    public static LevelUpResponse data;
    /// <summary>
    /// Selects the RankUp path and the rank header, otherwise the LevelUp path and the level
    /// filler; OnDisable also reads it to decide the reset.
    /// </summary>
    public static bool isRankUp = false;
    public static UILevelUp Instance;
    private static System.Action alw;

    /// <summary>
    /// Deactivating right after setting Instance keeps the panel hidden until a caller activates it
    /// after filling data.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // A rank and level of both zero counts as nothing pending, so no rows are built and no
        // music is played.
        if (data.rank == 0 && data.level == 0) return;

        if (isRankUp)
        {
            RankUp();
        }
        else
        {
            LevelUp();
        }

        MusicScript.Instance.Play(Track.levelUp, true);
    }

    private void OnDisable()
    {
        // A rank-up always resets data. A level-up resets it only when rankUp is false, so a
        // response with both flags stays in data for a later activation.
        if (isRankUp)
            data = new LevelUpResponse();
        else if (data.levelUp && !data.rankUp)
            data = new LevelUpResponse();

        // The queue flag on the profile is cleared whenever the panel hides.
        if (MyProfile.Instance.queueActionIsActive)
            MyProfile.Instance.queueActionIsActive = false;
    }

    void Update()
    {
        // From 0 the filler gains deltaTime per frame, so it reaches full after about one second;
        // Clamp01 caps it at 1. It runs only while the filler is shown, which is the level-up
        // path.
        if (levelFiller.gameObject.activeSelf && levelFiller.fillAmount < 1)
            levelFiller.fillAmount = Mathf.Clamp01(levelFiller.fillAmount + Time.deltaTime);
    }

    public void OnClickArrowL_Rewards()
    {
        StartCoroutine(Utils.AnimateScroller(scrollRewards, 0));
    }

    /// <summary>
    /// The target is viewport width minus content width; for example, 600 minus 1000 gives -400.
    /// The left arrow uses 0 instead.
    /// </summary>
    public void OnClickArrowR_Rewards()
    {
        StartCoroutine(Utils.AnimateScroller(scrollRewards, scrollRewards.GetComponent<RectTransform>().rect.width - scrollRewards.content.sizeDelta.x));
    }

    public void OnClickArrowL_Unlocks()
    {
        StartCoroutine(Utils.AnimateScroller(scrollUnlocks, 0));
    }

    public void OnClickArrowR_Unlocks()
    {
        StartCoroutine(Utils.AnimateScroller(scrollUnlocks, scrollUnlocks.GetComponent<RectTransform>().rect.width - scrollUnlocks.content.sizeDelta.x));
    }

    void DestroyPreviousItems(RectTransform rt)
    {
        // Passing true also collects inactive rows. Destroy takes effect at the end of the frame,
        // so the new rows are added beside old ones that are still present.
        UILevelUpItem[] prev = rt.GetComponentsInChildren<UILevelUpItem>(true);
        for (int i = 0; i < prev.Length; i++)
            Destroy(prev[i].gameObject);
    }

    void UpdateRankAndLevel()
    {
        if (isRankUp)
        {
            // The shown rank is data.rank minus one; for example, rank 3 gives sprite index 2 and
            // term "Rank/Rank02".
            rankIcon.sprite = UISpriteManager.Instance.sprites.GetRank(data.rank - 1);
            rankText.text = I2.Loc.LocalizationManager.GetTermTranslation("Rank/Rank" + (data.rank - 1).ToString("00"));
            rankIcon.gameObject.SetActive(true);
            levelFiller.gameObject.SetActive(false);
        }
        else
        {
            // The filler restarts at 0 so that Update animates it to full on each level-up
            // showing.
            levelFiller.fillAmount = 0.0f;
            levelText.text = data.level.ToString();
            rankIcon.gameObject.SetActive(false);
            levelFiller.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Copies the prefab under the chosen list's content, then fills its image, raw image and text
    /// according to rType. The prefab must carry UILevelUpItem, or levelUpItem is null and the
    /// switch throws. Money, Diamonds, Fuel, Vp and Tech rows push a popup only when bType is
    /// Reward; Map, Vehicle, Decal and Pattern rows never push one.
    /// </summary>
    void InstantiateItem(Object prefab, BonusType bType, RewardType rType, string desc, int id = 0)
    {
        ScrollRect scroll = (bType == BonusType.Reward) ? scrollRewards : scrollUnlocks;
        GameObject go = Instantiate(prefab, scroll.content) as GameObject;
        // The scale is reset to one so the row keeps its prefab size under the content's scale.
        go.transform.localScale = Vector3.one;
        UILevelUpItem levelUpItem = go.GetComponent<UILevelUpItem>();

        switch (rType)
        {
            case RewardType.Money:
                if (bType == BonusType.Reward)
                    UIRewardPopup.Push(rType, desc, 0);
                levelUpItem.img.sprite = UISpriteManager.Instance.sprites.mn;
                levelUpItem.img.gameObject.SetActive(true);
                levelUpItem.rawImg.gameObject.SetActive(false);
                levelUpItem.text.text = desc;
                break;

            case RewardType.Diamonds:
                if (bType == BonusType.Reward)
                    UIRewardPopup.Push(rType, desc, 0);
                levelUpItem.img.sprite = UISpriteManager.Instance.sprites.dm;
                levelUpItem.img.gameObject.SetActive(true);
                levelUpItem.rawImg.gameObject.SetActive(false);
                levelUpItem.text.text = desc;
                break;

            case RewardType.Fuel:
                if (bType == BonusType.Reward)
                    UIRewardPopup.Push(rType, desc, 0);
                levelUpItem.img.sprite = UISpriteManager.Instance.sprites.fl;
                levelUpItem.img.gameObject.SetActive(true);
                levelUpItem.rawImg.gameObject.SetActive(false);
                levelUpItem.text.text = desc;
                break;

            // desc is both the raw map name and the key for the map's screenshot lookup.
            case RewardType.Map:
                levelUpItem.text.text = Utils.FormattedMapName(desc);
                levelUpItem.rawImg.texture = AssetsDownloader.Instance.GetMapData(desc).screenshot;
                levelUpItem.img.gameObject.SetActive(false);
                levelUpItem.rawImg.gameObject.SetActive(true);
                break;

            case RewardType.Vp:
                if (bType == BonusType.Reward)
                    UIRewardPopup.Push(rType, desc, 0);
                levelUpItem.img.sprite = UISpriteManager.Instance.sprites.vp;
                levelUpItem.img.gameObject.SetActive(true);
                levelUpItem.rawImg.gameObject.SetActive(false);
                levelUpItem.text.text = desc;
                // The Vip screen action is queued on the profile whether this row is a reward or
                // an unlock, and it runs only if UIManager.Instance exists when it executes.
                MyProfile.Instance.actionQueue.Enqueue(() =>
                {
                    //! Show VIP Screen
                    if (UIManager.Instance)
                        UIManager.Instance.ShowScreen(ScreenType.Vip);
                });
                break;
            case RewardType.Tech:
                if (bType == BonusType.Reward)
                    UIRewardPopup.Push(rType, desc, id);

                // id is cast to Tech to pick the sprite.
                levelUpItem.img.sprite = UISpriteManager.Instance.sprites.GetTech((Tech)id);
                levelUpItem.img.gameObject.SetActive(true);
                levelUpItem.rawImg.gameObject.SetActive(false);
                levelUpItem.text.text = desc;
                break;

            case RewardType.Vehicle:
                // Vehicle rows enlarge the raw image 1.5 times. The screenshot is loaded into it
                // by AssetsDownloader, and desc doubles as the suffix of the localization key.
                levelUpItem.rawImg.transform.localScale = Vector3.one * 1.5f;
                levelUpItem.img.gameObject.SetActive(false);
                levelUpItem.rawImg.gameObject.SetActive(true);
                AssetsDownloader.Instance.LoadVehicleScreenshot(desc, levelUpItem.rawImg);
                levelUpItem.text.text = I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + desc);
                break;

            case RewardType.Decal:
                levelUpItem.text.text = desc;
                levelUpItem.rawImg.texture = UISpriteManager.Instance.sprites.GetDecalPV(id);
                levelUpItem.rawImg.gameObject.SetActive(true);
                levelUpItem.img.gameObject.SetActive(false);
                break;

            case RewardType.Pattern:
                levelUpItem.text.text = desc;
                levelUpItem.rawImg.texture = UISpriteManager.Instance.sprites.GetPattern(id);
                levelUpItem.rawImg.gameObject.SetActive(true);
                levelUpItem.img.gameObject.SetActive(false);
                break;

            default:
                // An unhandled type only logs; the row keeps the prefab's default content and is
                // still activated below.
                Debug.Log("please implement InstantiateItem for '" + rType + "'");
                break;
        }

        // The row is activated whatever case ran.
        levelUpItem.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds level rewards from data.levelRewards and map unlocks from TitleData for data.level.
    /// </summary>
    void LevelUp()
    {
        DestroyPreviousItems(scrollRewards.content);
        DestroyPreviousItems(scrollUnlocks.content);

        //! Update Rank and Level
        UpdateRankAndLevel();

        //! Update Subtitle
        subtitle.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("LevelUpSubtitle"), data.level);

        //! Determine unlocked maps
        int[] unlockedMaps = TitleData.GetUnlockedMaps(data.level);

        //! Deactivate containers
        bool unlocksAreActive = false;
        // Each flag turns true only when a row is added, so a list with no rows has its container
        // hidden.
        bool rewardsAreActive = false;

        // Positive counts become rows in the order Diamonds, Money, Fuel; a zero or negative count
        // adds nothing.
        if (data.levelRewards.dm > 0)
        {
            rewardsAreActive = true;
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Diamonds, data.levelRewards.dm.ToString("N0") + " " + I2.Loc.LocalizationManager.GetTermTranslation("Diamond"));
        }
        if (data.levelRewards.mn > 0)
        {
            rewardsAreActive = true;
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Money, data.levelRewards.mn.ToString("N0") + " " + I2.Loc.LocalizationManager.GetTermTranslation("Cash"));
        }
        if (data.levelRewards.fl > 0)
        {
            rewardsAreActive = true;
            // Unlike RankUp, the fuel row shows a fixed "Full Tank" label and no amount.
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Fuel, I2.Loc.LocalizationManager.GetTermTranslation("Full Tank"));
        }
        // Each map index unlocked at this level becomes a Map row named from titleDataMaps.
        if (unlockedMaps.Length > 0)
        {
            for (int i = 0; i < unlockedMaps.Length; i++)
            {
                unlocksAreActive = true;
                InstantiateItem(mapPrefab, BonusType.Unlock, RewardType.Map, TitleData.titleDataMaps[unlockedMaps[i]].name);
            }
        }

        //! Activate Containers
        containerUnlocks.SetActive(unlocksAreActive);
        containerRewards.SetActive(rewardsAreActive);
    }

    /// <summary>
    /// Builds rank rewards from data.rankRewards and data.tech, and unlocks from the Catalog for
    /// data.rank.
    /// </summary>
    void RankUp()
    {
        DestroyPreviousItems(scrollRewards.content);
        DestroyPreviousItems(scrollUnlocks.content);

        //! Update Rank and Level
        UpdateRankAndLevel();

        //! Update Subtitle
        subtitle.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("RankUpSubtitle"), I2.Loc.LocalizationManager.GetTermTranslation("Rank/Rank" + (data.rank - 1).ToString("00"))).ToUpper();

        //! Deactivate containers
        bool unlocksAreActive = false;
        bool rewardsAreActive = false;

        if (data.rankRewards.dm > 0)
        {
            rewardsAreActive = true;
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Diamonds, data.rankRewards.dm.ToString("N0") + " " + I2.Loc.LocalizationManager.GetTermTranslation("Diamond"));
        }
        if (data.rankRewards.mn > 0)
        {
            rewardsAreActive = true;
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Money, data.rankRewards.mn.ToString("N0") + " " + I2.Loc.LocalizationManager.GetTermTranslation("Cash"));
        }
        if (data.rankRewards.fl > 0)
        {
            rewardsAreActive = true;
            // The fuel and Vp rows show only the formatted number, with no localized unit
            // appended.
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Fuel, data.rankRewards.fl.ToString("N0"));
        }
        if (data.rankRewards.vp > 0)
        {
            rewardsAreActive = true;
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Vp, data.rankRewards.vp.ToString("N0"));
        }
        if (!string.IsNullOrEmpty(data.tech.id))
        {
            rewardsAreActive = true;
            // The first character is dropped and the rest parsed, so "x12" gives 12; a non-numeric
            // remainder makes int.Parse throw.
            int techId = int.Parse(data.tech.id.Remove(0, 1));
            InstantiateItem(itemPrefab, BonusType.Reward, RewardType.Tech, I2.Loc.LocalizationManager.GetTermTranslation("Tech/" + (Tech)techId), techId);
        }

        //! Unlocked items
        int[] u_vehicles = Catalog.Instance.GetUnlockedVehicles(data.rank);
        int[] u_decals = Catalog.Instance.GetUnlockedDecals(data.rank);
        int[] u_patterns = Catalog.Instance.GetUnlockedPatterns(data.rank);
        int[] u_techs = Catalog.Instance.GetUnlockedTech(data.rank);

        if (u_vehicles.Length > 0 || u_patterns.Length > 0 || u_decals.Length > 0 || u_techs.Length > 0)
        {
            for (int i = 0; i < u_vehicles.Length; i++)
            {
                unlocksAreActive = true;
                // The vehicle name is lowercased before InstantiateItem appends it to the
                // "Vehicle/" localization key.
                InstantiateItem(itemPrefab, BonusType.Unlock, RewardType.Vehicle, Catalog.Instance.GetVehicleName(u_vehicles[i]).ToLower());
            }
            for (int i = 0; i < u_decals.Length; i++)
            {
                unlocksAreActive = true;
                InstantiateItem(itemPrefab, BonusType.Unlock, RewardType.Decal, Catalog.Instance.GetDecalName(u_decals[i]), u_decals[i]);
            }
            for (int i = 0; i < u_patterns.Length; i++)
            {
                unlocksAreActive = true;
                InstantiateItem(itemPrefab, BonusType.Unlock, RewardType.Pattern, Catalog.Instance.GetPatternName(u_patterns[i]), u_patterns[i]);
            }
            for (int i = 0; i < u_techs.Length; i++)
            {
                unlocksAreActive = true;
                int techInx = u_techs[i];
                InstantiateItem(itemPrefab, BonusType.Unlock, RewardType.Tech, I2.Loc.LocalizationManager.GetTermTranslation("Tech/" + (Tech)techInx), techInx);
            }
        }

        //! Activate Containers
        containerUnlocks.SetActive(unlocksAreActive);
        // A rank-up with no rewards or unlocks hides both containers, leaving only the header and
        // subtitle.
        containerRewards.SetActive(rewardsAreActive);
    }
}

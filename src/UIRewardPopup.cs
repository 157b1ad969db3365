using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows queued rewards one at a time; the button shows the next and the popup hides when none
/// are left. Rewards can be queued while no popup exists (e.g. before the menu loads).
/// </summary>
public class UIRewardPopup : MonoBehaviour
{
    public struct Reward
    {
        public RewardType type;
        public string text;
        public int id;   // the tech index for RewardType.Tech
    }

    public static UIRewardPopup Instance;
    public static Queue<Reward> pending = new Queue<Reward>();

    [Header("Reward Popup")]
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text text;
    [SerializeField]
    private Button okButton;

    void Awake()
    {
        Instance = this;
        okButton.onClick.AddListener(() =>
        {
            SoundManager.Instance.Play(SoundName.button_click);
            ShowNext();
        });
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        ShowNext();
    }

    public static void Push(RewardType type, string text, int id = 0)
    {
        pending.Enqueue(new Reward { type = type, text = text, id = id });
    }

    void ShowNext()
    {
        if (pending.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        Reward r = pending.Dequeue();
        text.text = r.text;
        icon.sprite = Icon(r);
        SoundManager.Instance.Play(SoundName.animationReward);
    }

    static Sprite Icon(Reward r)
    {
        UISpriteLibrary s = UISpriteManager.Instance.sprites;
        switch (r.type)
        {
            case RewardType.Money: return s.mn;
            case RewardType.Diamonds: return s.dm;
            case RewardType.Fuel: return s.fl;
            case RewardType.Vp: return s.vp;
            case RewardType.Tech: return s.GetTech((Tech)r.id);
            default: return null;
        }
    }
}

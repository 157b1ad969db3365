/*
 * Builds the game's scenes from code whenever the engine loads one: Hook routes
 * SceneManager.LoadScene to Load, which builds the menu for "0", "1" and "2" and a battle map for
 * any other name. Every build first ensures the persistent managers exist, then creates objects
 * with Obj and Add. It wires serialised fields by name with Set and gives the remaining empty ones
 * blank children with Fill. MenuScene lays out the menu screens and popups. BattleScene lays out
 * ground, river and bridge colliders, spawn points, the HUD, end-of-match screens, strike camera
 * and tutorial canvas. ComponentFields.Get reads fields back by name, which both the builders and
 * Program use to reach built objects.
 */
using System;
using System.Collections.Generic;
using DravaRio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part of Unity's scene loading: builds the objects the game's scenes hold, with blank
/// placeholders for art. Scenes 0 to 2 are the menu; any other name is a battle map.
/// </summary>
public static class Scenes
{
    /// <summary>Makes SceneManager.LoadScene build these scenes.</summary>
    public static void Hook()
    {
        // After this, scene loads go to Load instead of any stored scene data.
        SceneManager.sceneBuilder = Load;
    }

    static void Load(string scene)
    {
        // All three menu names build the same menu scene.
        if (scene == "0" || scene == "1" || scene == "2") MenuScene.Build();
        else BattleScene.Build(scene);
    }

    // ---- the Inspector's part ----

    /// <summary>The objects kept across scenes (DontDestroyOnLoad), made once by whichever scene loads first.</summary>
    public static void Persistent()
    {
        // Each manager is created only when its singleton Instance is missing, so loading a second
        // scene adds no duplicates; a null parent makes each a root object.
        if (!MyProfile.Instance) Add<MyProfile>("MyProfile", null);
        if (!NetworkSetup.Instance) Add<NetworkSetup>("NetworkSetup", null);
        if (!ConnectionStatus.Instance) Add<ConnectionStatus>("ConnectionStatus", null);
        if (!LoaderScreen.Instance) Add<LoaderScreen>("LoaderScreen", null);
        if (!FlagsDictionary.Instance) Add<FlagsDictionary>("FlagsDictionary", null);
        if (!WeaponsData.Instance) Add<WeaponsData>("WeaponsData", null);
        // The configuration is assigned only when the component is first created.
        if (!DravaRioSDK.Instance) Add<DravaRioSDK>("DravaRioSDK", null).AppConfig = new DravaRioSDK.Configuration
            { AwsAppId = "aws-app-id", AwsIdentityPoolId = "aws-identity-pool-id", GCMSenderId = "gcm-sender-id", SwrveAppId = 1, SwrveApiKey = "swrve-api-key" };
        if (!FacebookMgr.Instance) Add<FacebookMgr>("FacebookMgr", null);
    }

    public static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        // Objects are created active; with active false they are switched off right after, before
        // any component is added.
        GameObject go = Prefab.Child(parent, name);
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    /// <summary>
    /// Returns the target itself so several Set and Fill calls can chain on one component.
    /// </summary>
    public static T Set<T>(this T target, string field, object value) where T : Component
    {
        return Prefab.Set(target, field, value);
    }

    /// <summary>
    /// The only field types Fill creates; a type must match exactly, so fields of subclasses or
    /// other types are left empty.
    /// </summary>
    static readonly Type[] placeholders =
    {
        typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(Text), typeof(Image), typeof(RawImage),
        typeof(Button), typeof(Camera), typeof(Canvas), typeof(AudioSource), typeof(ParticleSystem)
    };

    /// <summary>
    /// Gives every empty serialised field of an engine or UI type a blank child object of that type,
    /// named after the field (the art the Inspector would hold); runtimeFields stay empty.
    /// </summary>
    public static T Fill<T>(this T c, params string[] runtimeFields) where T : Component
    {
        // DeclaredOnly together with the walk over base types makes each field visit its declaring
        // class once, private fields of base classes included.
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        // Walks up only while the type belongs to the game's assembly (the one holding GamePool),
        // so Unity's own base classes are never filled.
        for (Type t = c.GetType(); t != null && t.Assembly == typeof(GamePool).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(flags))
            {
                // Skips fields Unity would not serialise (neither public nor marked
                // SerializeField), types outside the list, and names the caller asked to keep
                // empty.
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || Array.IndexOf(placeholders, f.FieldType) < 0
                    || Array.IndexOf(runtimeFields, f.Name) >= 0) continue;
                // Already assigned fields stay; the comparison uses Unity's null check, so a
                // destroyed object counts as empty and gets replaced.
                if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
                GameObject go = Obj(f.Name, c.transform);
                // A Button placeholder gets a Text child, so a label exists for code that looks
                // one up.
                if (f.FieldType == typeof(Button)) Add<Text>("Text", go.transform);
                // A GameObject field takes the child itself, a Transform field its transform, any
                // other type a new component of that type on the child; e.g. a Text field "title"
                // gets a child "title" holding a Text.
                f.SetValue(c, f.FieldType == typeof(GameObject) ? go : f.FieldType == typeof(Transform) ? go.transform : (object)go.AddComponent(f.FieldType));
            }
        return c;
    }

    /// <summary>A fill bar inside its background image.</summary>
    public static Image Bar(string name, Transform parent)
    {
        // Returns the inner Fill image; its parent, the background, carries the given name.
        return Add<Image>("Fill", Add<Image>(name, parent).transform);
    }

    /// <summary>
    /// Children are named with their index, e.g. "Unit0" to "Unit2" for a count of 3; setup runs on
    /// each right after it is created, and a count of 0 gives an empty array.
    /// </summary>
    public static T[] Many<T>(string name, Transform parent, int count, Action<T> setup = null) where T : Component
    {
        var items = new T[count];
        for (int i = 0; i < count; i++)
        {
            items[i] = Add<T>(name + i, parent);
            setup?.Invoke(items[i]);
        }
        return items;
    }

    public static GameObject WithChildren(GameObject go, params Type[] children)
    {
        // Children are named by type and position, e.g. (Text, Image, Text) makes Text0, Image1,
        // Text2, and are created in that order, which lets readers index them with GetChild.
        for (int i = 0; i < children.Length; i++) Obj(children[i].Name + i, go.transform).AddComponent(children[i]);
        return go;
    }

    /// <summary>Blank sprites (art placeholders).</summary>
    public static Sprite[] Sprites(int n)
    {
        var s = new Sprite[n];
        // Each sprite is created with no texture, an empty rect and a zero pivot.
        for (int i = 0; i < n; i++) s[i] = Sprite.Create(null, new Rect(), Vector2.zero);
        return s;
    }
}

/// <summary>The menu scene (scene 2) with the objects that live on across scenes.</summary>
public static class MenuScene
{
    public static void Build()
    {
        // Persistent comes first so the managers exist before any menu component needs them.
        Scenes.Persistent();
        // One sound per SoundName value, shared with the battle scene through BattleScene.Sounds.
        Scenes.Add<SoundManager>("SoundManager", null).Set("sounds", BattleScene.Sounds());
        Scenes.Add<EventSystem>("EventSystem", null);
        BattleScene.Music();
        Scenes.Add<UISpriteManager>("UISpriteManager", null).sprites = BattleScene.Icons();

        // Program finds this canvas by the name "Canvas" and the button by the path
        // MainMenu/QuickMatch.
        Transform canvas = Scenes.Add<Canvas>("Canvas", null).transform;
        Transform main = Scenes.Obj("MainMenu", canvas).transform;
        // The button only switches UIManager to the GameMode screen; the QuickMatchManager on that
        // screen takes it from there.
        Tap(main, "QuickMatch", () => UIManager.Instance.ShowScreen(ScreenType.GameMode));
        Tap(main, "FacebookLogin", () => FacebookMgr.Instance.Login());
        Scenes.Add<UIFacebookButtonInvite>("FacebookInvite", main).Fill().GetComponent<Button>().onClick.AddListener(() => FacebookMgr.Instance.OnAppInvite());
        Scenes.Add<FacebookProfilePicture>("ProfilePicture", main);
        Scenes.Add<Animator>("DailyBonus", main).gameObject.AddComponent<UIDailyBonusButton>().Fill();
        Scenes.Add<UITextDivisionNumber>("Division", main);
        // One text replacer per TextReplaceType value, each named after its value.
        foreach (TextReplaceType t in Enum.GetValues(typeof(TextReplaceType))) Scenes.Add<UITextReplace>(t.ToString(), main).Set("replaceType", t);
        Scenes.Add<ShineAnimation>("Shine", main).Set("frames", Scenes.Sprites(8));
        Scenes.Add<UITopBar>("TopBar", canvas).Fill();

        // The game-mode screen: showing it starts a quick match.
        GameObject quickMatch = Scenes.Add<QuickMatchManager>("GameMode", canvas, false).gameObject;
        GameObject facebook = Scenes.Obj("Facebook", canvas, false);
        // Six friend tiles, each filled with blank placeholders.
        Scenes.Many<UIFacebookGridItem>("Friend", Scenes.Add<UIFacebookGrid>("Grid", facebook.transform).transform, 6, f => f.Fill());
        GameObject vip = Scenes.Obj("Vip", canvas, false);
        // The arrow's "max" point sits one unit above it.
        Scenes.Add<UpDownPong>("Arrow", vip.transform).Fill().Get<Transform>("max").localPosition = Vector3.up;
        var store = Scenes.Add<UIStore>("Store", canvas, false);
        // The store's page list holds one page object, named after StorePage.IAP.
        store.Set("pages", new[] { Scenes.Obj(StorePage.IAP.ToString(), store.transform) });
        Tap(store.transform, "Back", () => UIManager.Instance.ShowScreen(ScreenType.MainMenu));
        // Local helper for one entry of UIManager's screen table.
        UIScreenInfo Screen(ScreenType type, GameObject go, bool full) => new UIScreenInfo { screenType = type, screenGO = go, isFullScreen = full };
        // Main menu, game mode and store are full-screen, the other two are not; the
        // waitingOverlay that Fill creates is hidden afterwards.
        Scenes.Add<UIManager>("UIManager", canvas).Fill().Set("screens", new[]
        {
            Screen(ScreenType.MainMenu, main.gameObject, true), Screen(ScreenType.GameMode, quickMatch, true), Screen(ScreenType.Facebook, facebook, false),
            Screen(ScreenType.Store, store.gameObject, true), Screen(ScreenType.Vip, vip, false)
        }).Get<GameObject>("waitingOverlay").SetActive(false);

        // The popups.
        Scenes.Add<UIRewardPopup>("RewardPopup", canvas).Fill();
        var link = Scenes.Add<UILinkAccount>("LinkAccount", canvas, false);
        // The input field is set before Fill; an InputField is not a type Fill creates anyway.
        link.Set("inputText", Scenes.Add<InputField>("inputText", link.transform)).Fill();
        Tap(main, "LinkAccount", () => link.gameObject.SetActive(true));
        var popups = Scenes.Add<UIPopupManager>("PopupManager", canvas);
        // The mini popup template is inactive and holds one Text.
        popups.Set("popupMini", Scenes.WithChildren(Scenes.Obj("PopupMini", popups.transform, false), typeof(Text)));

        var levelUp = Scenes.Add<UILevelUp>("LevelUp", canvas);
        GameObject item = Scenes.Add<UILevelUpItem>("Item", levelUp.transform, false).Fill().gameObject;
        // One inactive item object serves as both the item and the map template.
        levelUp.Set("itemPrefab", item).Set("mapPrefab", item);
        // Builds one section's container, scroll view with its Content and two arrow buttons,
        // stored in fields named after the section, e.g. "containerRewards", "scrollRewards",
        // "arrowsRewards".
        void Section(string s, UnityAction left, UnityAction right)
        {
            GameObject container = Scenes.Obj("container" + s, levelUp.transform);
            var scroll = Scenes.Add<ScrollRect>("scroll" + s, container.transform);
            scroll.content = Scenes.Add<RectTransform>("Content", scroll.transform);
            levelUp.Set("container" + s, container).Set("scroll" + s, scroll).Set("arrows" + s, new[] { Tap(container.transform, "Left", left).gameObject, Tap(container.transform, "Right", right).gameObject });
        }
        Section("Rewards", levelUp.OnClickArrowL_Rewards, levelUp.OnClickArrowR_Rewards);
        Section("Unlocks", levelUp.OnClickArrowL_Unlocks, levelUp.OnClickArrowR_Unlocks);
        // Fill comes after both sections are set, so it keeps those fields and blanks only the
        // rest.
        Tap(levelUp.Fill().transform, "Close", () => levelUp.gameObject.SetActive(false));
    }

    /// <summary>
    /// Adds a named button under parent that runs onClick when tapped.
    /// </summary>
    static Button Tap(Transform parent, string name, UnityAction onClick)
    {
        var button = Scenes.Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        return button;
    }
}

/// <summary>A battle map scene: the match's managers, the map and the HUD.</summary>
public class BattleScene
{
    /// <summary>
    /// Kept on the returned instance so the caller can reach the pickup spawn points.
    /// </summary>
    public PickupSpawnPoint[] pickupPoints;

    /// <summary>
    /// Side length of the square map; half of it (30) bounds the ground and sets the strike
    /// camera's orthographic size.
    /// </summary>
    const float MapSize = 60f;

    public static BattleScene Build(string mapName)
    {
        var s = new BattleScene();
        Scenes.Persistent();
        // The network manager and InRoomTime share one object.
        Scenes.Add<NetworkManager>("NetworkManager", null).gameObject.AddComponent<InRoomTime>();
        Scenes.Add<EventSystem>("EventSystem", null);
        Scenes.Add<SoundManager>("SoundManager", null).Set("sounds", Sounds());
        Music();

        // The main camera is a child of the follow rig and tagged MainCamera, the tag Camera.main
        // looks up.
        var follow = Scenes.Add<CameraSmoothFollow>("CameraRig", null);
        Camera camera = Scenes.Add<Camera>("Main Camera", follow.transform);
        camera.tag = "MainCamera";
        follow.cam = camera;

        MapSettings map = BuildMap(mapName);
        // Pickup spawn points offering the power-ups, and the rings that show their timers.
        s.pickupPoints = new PickupSpawnPoint[4];
        for (int i = 0; i < s.pickupPoints.Length; i++)
        {
            s.pickupPoints[i] = Scenes.Add<PickupSpawnPoint>("PickupSpawn" + i, map.transform);
            // The four points form a square: i = 0 at (-8, -8), 1 at (8, -8), 2 at (-8, 8), 3 at
            // (8, 8).
            s.pickupPoints[i].transform.position = new Vector3(i % 2 == 0 ? -8f : 8f, 0f, i < 2 ? -8f : 8f);
            s.pickupPoints[i].minMaxTime = new Vector2(10f, 20f);
            s.pickupPoints[i].pickups = new[] { PickUpList.bulletDelayMulti, PickUpList.damageMulti, PickUpList.shieldMulti, PickUpList.playerSpeedMulti, PickUpList.medkit };
        }
        var timers = Scenes.Add<PickupsTimers>("PickupsTimers", map.transform);
        // The ring template that PickupsTimers uses.
        timers.Set("prefab", Scenes.Add<Image>("Ring", timers.transform).gameObject);
        // The HUD comes after the map.
        BuildHud();
        // The squad of the map (TitleData switches it on), its units hidden until it spawns: tagged as the
        // weapons know them, their spheres reaching the height (0.8) that the vehicles' guns fire at.
        var squad = Scenes.Add<PhotonView>("Squad", null).gameObject.AddComponent<SquadController>();
        squad.Set("unit", Scenes.Many<SquadUnit>("Unit", squad.transform, 3, u =>
        {
            u.tag = "squadUnit";
            // Each of the three units is tagged "squadUnit" and gets a 0.7-radius sphere.
            u.Fill().gameObject.AddComponent<SphereCollider>().radius = 0.7f;
        }));

        var pool = Scenes.Add<GamePool>("GamePool", null);
        // Twelve life bars start inactive, each with a background and fill; "player" stays out of
        // Fill and is cleared again after it, while the bar's camera is the main camera.
        Scenes.Many<LifeBar>("LifeBar", pool.transform, 12, bar =>
        {
            bar.gameObject.SetActive(false);
            bar.Set("bar", Scenes.Bar("Back", bar.transform)).Fill("player").cam = camera;
            bar.player = null;
            // The flag image sits under the bar's name text.
            Scenes.Add<Image>("Flag", bar.Get<Text>("nameText").transform);
        });
        return s;
    }

    /// <summary>A clip for every sound name.</summary>
    public static SoundManager.Sound[] Sounds()
    {
        // One clip per SoundName, each 4410 samples at 44100 Hz, i.e. 0.1 s of mono.
        var names = (SoundName[])Enum.GetValues(typeof(SoundName));
        var sounds = new SoundManager.Sound[names.Length];
        for (int i = 0; i < names.Length; i++)
            sounds[i] = new SoundManager.Sound { name = names[i], clip = AudioClip.Create(names[i].ToString(), 4410, 1, 44100, false) };
        return sounds;
    }

    /// <summary>The music player with a clip for every track.</summary>
    public static void Music()
    {
        var clips = new AudioClip[Enum.GetValues(typeof(Track)).Length];
        // Clips are indexed by Track number, which holds when the enum's values run 0 to n-1; each
        // clip is 44100 samples, one second.
        for (int i = 0; i < clips.Length; i++) clips[i] = AudioClip.Create(((Track)i).ToString(), 44100, 1, 44100, false);
        Scenes.Add<MusicScript>("Music", null).Set("tracks", clips).gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// A square of ground (floor layer) crossed near its east side by a river, inside the ±25 that
    /// strikes land in, with ramps where land meets water and a bridge over it; spawn points for each
    /// vehicle type, barrel spots and three domination points.
    /// </summary>
    static MapSettings BuildMap(string mapName)
    {
        // The map object carries the scene's name; h is 30, so the ground spans -30 to 30 on x and
        // z.
        var map = Scenes.Add<MapSettings>(mapName, null);
        Transform root = map.transform;
        float h = MapSize / 2f;

        // Builds a box from its extents: size is max minus min and the centre their midpoint, e.g.
        // Ground from x -30 to 18, y -1 to 0, z -30 to 30 gives size (48, 1, 60) at (-6, -0.5, 0).
        BoxCollider Box(string name, Transform parent, string tag, int layer, float x0, float x1, float y0, float y1, float z0, float z1)
        {
            var box = Scenes.Add<BoxCollider>(name, parent);
            box.gameObject.layer = layer;
            box.tag = tag;
            box.size = new Vector3(x1 - x0, y1 - y0, z1 - z0);
            box.transform.position = new Vector3(x0 + x1, y0 + y1, z0 + z1) / 2f;
            return box;
        }
        // The river runs north-south between x = west and east. Its banks are ramp triggers (layer 25, their
        // tops level with the ground: in reach of an amphibian's snap probe, below a shot at a boat); the deck
        // is on the bridges' layer, the space under it a trigger.
        float west = 18f, east = 25f, river = (west + east) / 2f;
        // Ground and water tops are all at y = 0; the water box fills the gap between the two
        // ground boxes.
        Box("Ground", root, "floor", 17, -h, west, -1f, 0f, -h, h);
        Box("GroundEast", root, "floor", 17, east, h, -1f, 0f, -h, h);
        Box("Water", root, "water", 17, west, east, -1f, 0f, -h, h);
        // Each ramp is 4 wide and straddles its bank, e.g. x 16 to 20 on the west, overlapping
        // both ground and water.
        Box("RampWest", root, "rampl", 25, west - 2f, west + 2f, -1f, 0f, -h, h).isTrigger = true;
        Box("RampEast", root, "rampl", 25, east - 2f, east + 2f, -1f, 0f, -h, h).isTrigger = true;
        // The deck runs from x 17 to 26, one unit past each bank, with its underside at y = 1.
        Transform bridge = Box("Bridge", root, "Untagged", 18, west - 1f, east + 1f, 1f, 1.4f, -2f, 2f).transform;
        // The position set in Box is in world space, so the parent does not shift it; the trigger
        // fills the river under the deck from y -1 to 0.9.
        Box("UnderBridge", bridge, "underBridge", 2, west, east, -1f, 0.9f, -2f, 2f).isTrigger = true;
        // The layer matrix: shells (layers 8, 22 and 26) fly through that trigger, which vehicles feel, and
        // those fired under the bridge start below the water's top.
        foreach (int shells in new[] { 8, 22, 26 }) Physics.IgnoreLayerCollision(shells, 2);
        // Layer 22 alone also ignores layer 17, the layer of the ground and water boxes.
        Physics.IgnoreLayerCollision(22, 17);

        // Creates one named marker per position, e.g. "TankSpawn0" to "TankSpawn5".
        Transform[] Points(string name, params Vector3[] at)
        {
            var points = new Transform[at.Length];
            for (int i = 0; i < at.Length; i++) (points[i] = Scenes.Obj(name + i, root).transform).position = at[i];
            return points;
        }
        // q is 15, a quarter of the map's side.
        float q = h / 2f;
        // Four tank spawns at the corners (±15, ±15) and two on x = 0 at z = ±15.
        map.tankSpawn = Points("TankSpawn", new Vector3(-q, 0f, -q), new Vector3(q, 0f, q), new Vector3(-q, 0f, q), new Vector3(q, 0f, -q), new Vector3(0f, 0f, -q), new Vector3(0f, 0f, q));
        // Both boat spawns are on the river's centre line, x = 21.5, at z = ±15.
        map.boatSpawn = Points("BoatSpawn", new Vector3(river, 0f, -q), new Vector3(river, 0f, q));
        map.heliSpawn = Points("HeliSpawn", new Vector3(-q, 0f, 0f), new Vector3(q, 0f, 0f));
        // Four barrel spots, of which barrelAmount says 2.
        map.barrelSpawn = new[] { new Vector3(-5f, 0f, 5f), new Vector3(5f, 0f, -5f), new Vector3(10f, 0f, 10f), new Vector3(-10f, 0f, -10f) };
        map.barrelAmount = 2;
        map.dominationPoints = new DominationPoint[3];
        for (int i = 0; i < 3; i++)
        {
            map.dominationPoints[i] = Scenes.Add<DominationPoint>("DominationPoint" + i, root);
            // The three points sit at x = -15, 0 and 15 on the z = 0 line.
            map.dominationPoints[i].transform.position = new Vector3((i - 1) * q, 0f, 0f);
        }
        map.terrainTypeSky = TerrainType.grass;
        Scenes.Add<PropsManager>("Props", root);
        return map;
    }

    static void BuildHud()
    {
        var canvasC = Scenes.Add<Canvas>("Canvas", null);
        Transform c = canvasC.transform;
        // Fill creates the CanvasScript objects that the next lines configure and hide.
        var canvas = canvasC.gameObject.AddComponent<CanvasScript>().Fill();
        canvas.matchOverScreen = Scenes.Add<MatchOverScreen>("MatchOverScreen", c, false).Fill();
        canvas.airstrikeAlert.AddComponent<SoundPlayer>();
        canvas.airstrikeAlert.SetActive(false);
        canvas.finalCamera.SetActive(false);
        canvas.tapOnScreen.SetActive(false);
        canvas.hurryButton.AddComponent<HurryButton>();
        canvas.hurryButton.SetActive(false);

        BuildTopBar(c);
        BuildGameOver(c);
        BuildKillMessage(c);

        Scenes.Add<CashCounter>("Cash", c).Fill();
        Scenes.Add<DiamondCounter>("Diamonds", c).Fill();
        Scenes.Add<FuelCounter>("Fuel", c).Fill();
        Scenes.Add<VipCounter>("Vip", c).Fill();
        Scenes.Add<XPCounter>("XP", c).Fill();

        var weapons = Scenes.Add<WeaponButtons>("WeaponButtons", c);
        weapons.primaryCoolDownBar = Scenes.Add<CoolDownBar>("PrimaryCoolDown", weapons.transform);
        weapons.secondayCoolDownBar = Scenes.Add<CoolDownBar>("SecondaryCoolDown", weapons.transform);
        weapons.offensiveBtn = TechButton("OffensiveBtn", weapons.transform);
        weapons.defensiveBtn = TechButton("DefensiveBtn", weapons.transform);
        weapons.Fill();

        var joystick = Scenes.Add<TouchJoystick>("TouchJoystick", c).Fill();
        // The left centre matches Pilot's stick point (200, 200); the right mirrors it from the
        // screen's right edge.
        Vector2 left = new Vector2(200f, 200f), right = new Vector2(Screen.width - 200f, 200f);
        joystick.Get<Image>("centerLeftImage").transform.position = left;
        joystick.Get<Image>("centerRightImage").transform.position = right;

        var powerUps = Scenes.Add<PowerUpUI>("PowerUps", c);
        for (int i = 0; i < 4; i++)
        {
            // Four power-up slots, each with an Image and a Bar holding a Fill image.
            GameObject slot = Scenes.WithChildren(Scenes.Obj("Slot" + i, powerUps.transform), typeof(Image));
            Scenes.Add<Image>("Fill", Scenes.Obj("Bar", slot.transform).transform);
        }
        powerUps.Set("glitchText", Scenes.WithChildren(Scenes.Obj("Glitch", c), typeof(Text)).AddComponent<GlitchText>());
        int states = Enum.GetValues(typeof(PlayerState)).Length;
        // Both sprite sets have one entry per PlayerState.
        powerUps.Set("normal", Scenes.Sprites(states)).Set("inverted", Scenes.Sprites(states));

        BuildLeaderboard(c);
        BuildResult(c);

        var notes = Scenes.Add<MatchNotification>("MatchNotification", c);
        // The line template's two Texts around an Image are what Watch reads as a kill line; the
        // notification template has one Text.
        notes.Set("lineTemplate", Scenes.WithChildren(Scenes.Obj("Line", notes.transform, false), typeof(Text), typeof(Image), typeof(Text)));
        notes.Set("notificationTemplate", Scenes.WithChildren(Scenes.Obj("Notification", notes.transform, false), typeof(Text)));
        // Fill runs after the templates are set so it does not replace them.
        notes.Fill();

        var emojiButtons = Scenes.Add<EmojiButtons>("EmojiButtons", c);
        // Four emoji buttons.
        emojiButtons.Set("buttons", Scenes.Many<Button>("Emoji", emojiButtons.transform, 4));
        var emojis = Scenes.Add<EmojiManager>("EmojiManager", c);
        emojis.Set("emojiPrefab", Scenes.WithChildren(Scenes.Obj("Emoji", emojis.transform, false), typeof(Image)));
        emojis.Get<GameObject>("emojiPrefab").AddComponent<Image>();
        emojis.Set("emojis", Scenes.Sprites(4));

        Scenes.Add<UISpriteManager>("UISpriteManager", c).sprites = Icons();
        Scenes.Add<FlagsManager>("FlagsManager", c).Set("unknownFlag", Scenes.Sprites(1)[0]);
        Scenes.Add<HitSpark>("HitSpark", null).gameObject.AddComponent<ParticleSystem>();
        Scenes.Add<HitSparkVehicle>("HitSparkVehicle", null).gameObject.AddComponent<ParticleSystem>();

        var vfx = Scenes.Add<PlayerVFXPool>("PlayerVFXPool", null);
        var prefabs = new GameObject[Enum.GetValues(typeof(PlayerState)).Length];
        for (int i = 0; i < prefabs.Length; i++)
        {
            // One inactive prefab per PlayerState, named after it; its index in the array equals
            // the state's number.
            prefabs[i] = Scenes.Obj(((PlayerState)i).ToString(), vfx.transform, false);
            prefabs[i].AddComponent<ParticleSystem>();
        }
        vfx.Set("prefabs", prefabs);

        var air = Scenes.Add<AirStrikeCamera>("AirStrikeCamera", null);
        air.canvas = canvasC;
        air.Set("airTarget", Scenes.Add<AirstrikeTarget>("AirTarget", c, false).Fill());
        // Strike-view raycasts are limited to layer 17, the layer of the ground and water boxes.
        air.Set("raycastMask", (LayerMask)(1 << 17));
        air.Fill();
        // Looks straight down on the map from above.
        air.transform.SetPositionAndRotation(new Vector3(0f, 30f, 0f), Quaternion.Euler(90f, 0f, 0f));
        air.cam.orthographic = true;
        // An orthographic size is half the view's height, so 30 shows the full 60 of the map from
        // z -30 to 30.
        air.cam.orthographicSize = MapSize / 2f;
        // Camera and component stay off until a strike starts; Pilot's tutorial check tests both
        // enabled flags.
        air.cam.enabled = false;
        air.airStrikeCanvas.gameObject.AddComponent<RectTransform>();
        // A name label (with its flag) per vehicle over the strike view.
        var names = Scenes.Add<AirstrikePlayersName>("PlayersName", air.airStrikeCanvas.transform).Set("cam", air.cam);
        // Eight name labels, each with a Flag image under it.
        for (int i = 0; i < 8; i++) Scenes.Add<Image>("Flag", Scenes.Add<Text>("Name" + i, names.transform).transform);
        air.airStrikeCanvas.gameObject.SetActive(false);
        air.enabled = false;
        // The tutorial canvas gets the joystick, weapon buttons and strike view so its hands and
        // fades can reach those controls.
        BuildTutorialCanvas(joystick, weapons, air.airStrikeCanvas.transform);

        var flags = Scenes.Add<DominationFlags>("DominationFlags", c);
        // One flag object with an Image per domination point, three in all like BuildMap's.
        for (int i = 0; i < 3; i++) Scenes.WithChildren(Scenes.Obj("Flag" + i, flags.transform), typeof(Image));
        flags.Set("barBackGround", Scenes.Add<Image>("DominationBar", c)).Set("barFill", Scenes.Add<Image>("DominationFill", c));

        Scenes.Add<PlayersIndicators>("PlayersIndicators", c).Set("arrowPrefab", Scenes.Obj("Arrow", c, false).AddComponent<RectTransform>());
        Scenes.Add<MissileAim>("MissileAim", null).Fill().Set("mat", new Material((Shader)null));
        Scenes.Add<WeaponIndicator>("WeaponIndicator", null).Fill();
        Scenes.Add<AirDropScript>("AirDrop", null);
        // A flash (switching itself off) per weapon, at each upgrade level and with each power-up.
        var muzzle = Scenes.Add<MuzzleFireManager>("MuzzleFire", null);
        var flash = Scenes.Add<ParticleSystem>("Flash", muzzle.transform, false);
        ParticleSystem.MainModule main = flash.main;
        // A single 0.1-second, non-looping burst that disables its object when it stops.
        main.loop = false;
        main.duration = 0.1f;
        main.startLifetime = 0.1f;
        main.stopAction = ParticleSystemStopAction.Disable;
        var flashes = new List<MuzzleStruct>();
        // One entry per weapon and power-up: with no power-up, one per upgrade level up to the
        // catalog's maximum, else one level; e.g. with 4 power-up values including none and a
        // maximum of 5, each weapon gets 5 + 3 = 8 entries, all using the same flash.
        foreach (WeaponType w in Enum.GetValues(typeof(WeaponType)))
            foreach (CurrentPowerUp pu in Enum.GetValues(typeof(CurrentPowerUp)))
                for (int level = 0; level < (pu == CurrentPowerUp.none ? Catalog.Instance.GetVehicleMaxLevelUpgrade() : 1); level++)
                    flashes.Add(new MuzzleStruct { type = w, powerUp = pu, level = level, pSystem = flash.gameObject });
        muzzle.Set("muzzleFire", flashes.ToArray());
    }

    /// <summary>Blank icons: one per weapon type (by its number), rank, division and tech, and the currencies'.</summary>
    public static UISpriteLibrary Icons()
    {
        // The four currency icons go to mn, dm, fl and vp in that order.
        Sprite[] currencies = Scenes.Sprites(4);
        return new UISpriteLibrary { weapons = Scenes.Sprites((int)WeaponType.volcano + 1), ranks = Scenes.Sprites(8), divisions = Scenes.Sprites(6),
            techs = Scenes.Sprites(Enum.GetValues(typeof(Tech)).Length), mn = currencies[0], dm = currencies[1], fl = currencies[2], vp = currencies[3] };
    }

    /// <summary>The top bar: clock, ping, boss bar, end countdown, the (closed) leave menu and the scoreboard button.</summary>
    public static void BuildTopBar(Transform c)
    {
        // The boss life bar lives on the top bar's own object; its bar is a background image with
        // a fill.
        var top = Scenes.Add<TopBar>("TopBar", c);
        var boss = top.gameObject.AddComponent<BossLifeBar>().Set("bar", Scenes.Bar("BossBar", top.transform));
        Scenes.Add<Image>("Icon", boss.Fill().Get<Text>("bossName").transform);
        // The end countdown starts hidden.
        top.Set("matchEndCountDown", Scenes.Add<MatchEndCountDown>("MatchEndCountDown", top.transform, false).Fill());
        top.matchTypeTitle = Scenes.Add<GlitchText>("MatchType", top.transform);
        Scenes.Add<Text>("Text", top.matchTypeTitle.transform);
        // Fill runs after the set fields; the leave menu it creates starts hidden.
        top.Fill().Get<GameObject>("menu").SetActive(false);
        // The scoreboard button created by Fill gets its LeaderboardBtn behaviour.
        top.Get<Button>("leaderBtn").gameObject.AddComponent<LeaderboardBtn>();
    }

    /// <summary>The death screen (hidden), where the vehicle of the next life is picked.</summary>
    public static void BuildGameOver(Transform c)
    {
        var over = Scenes.Add<GameOverScript>("GameOver", c);
        // The respawn button carries Text, Image and Image children; the kill text has two Text
        // children.
        over.Set("respawnNowBtn", Scenes.WithChildren(Scenes.Obj("RespawnNow", over.transform), typeof(Text), typeof(Image), typeof(Image)).AddComponent<Button>());
        over.Set("killYouTxt", Scenes.WithChildren(Scenes.Obj("KillYou", over.transform), typeof(Text), typeof(Text)).AddComponent<Text>());
        over.Set("personalRanking", Scenes.Add<Text>("Ranking", Scenes.Obj("RankingPanel", over.transform).transform));
        // The switch vehicle button goes under the gameOverScreen that Fill created, and that
        // screen is then hidden.
        Scenes.Add<SwitchVehicleBtn>("SwitchVehicle", over.Fill().gameOverScreen.transform).Fill();
        over.gameOverScreen.SetActive(false);
    }

    /// <summary>The kill streak banner with a picture per strike and its first-blood row.</summary>
    public static void BuildKillMessage(Transform c)
    {
        // The banner is an Image with KillMessage on the same object; the first-blood row is
        // hidden, with Text, Image, Text children.
        var kill = Scenes.Add<Image>("KillMessage", c).gameObject.AddComponent<KillMessage>();
        Scenes.WithChildren(Scenes.Obj("FirstBlood", kill.transform, false), typeof(Text), typeof(Image), typeof(Text));
        // One sprite per Strikes value.
        kill.Set("img", Scenes.Sprites(Enum.GetValues(typeof(Strikes)).Length));
    }

    /// <summary>The scoreboard: ten rows and the continue button of the match end.</summary>
    public static void BuildLeaderboard(Transform c)
    {
        var board = Scenes.Add<GameLeaderboard>("Leaderboard", c);
        Transform table = Scenes.Obj("Table", board.transform).transform;
        for (int i = 0; i < 10; i++)
        {
            // Each slot holds one row; Watch.End reads the row as the slot's first child.
            GameObject row = Scenes.Obj("Row" + i, Scenes.Obj("Slot" + i, table).transform);
            row.AddComponent<Image>();
            // The row's children, by index: Image0, Text1, Image2, Image3, Text4, Text5, Text6,
            // Text7.
            Scenes.WithChildren(row, typeof(Image), typeof(Text), typeof(Image), typeof(Image), typeof(Text), typeof(Text), typeof(Text), typeof(Text));
        }
        // Fill creates the continueButton, which gets GameOverContinueBtn; both Pilot and Watch
        // look for it by that field name.
        board.Set("table", table).Fill().Get<GameObject>("continueButton").AddComponent<GameOverContinueBtn>();
    }

    /// <summary>The result screen: a row per result type, the reward cells, VIP offer, league and rank, and its buttons.</summary>
    public static void BuildResult(Transform c)
    {
        var result = Scenes.Add<ResultScreen>("ResultScreen", c);
        var rows = new List<ResultScreenRow>();
        foreach (ResultRowType type in Enum.GetValues(typeof(ResultRowType)))
            rows.Add(Scenes.Add<ResultScreenRow>(type + "Row", result.transform).Set("type", type).Fill());
        result.Set("rightGridRows", rows.ToArray())
            .Set("rewardsGrid", new[] { Scenes.Obj("RewardMoney", result.transform), Scenes.Obj("RewardDiamonds", result.transform), Scenes.Obj("RewardFuel", result.transform) })
            .Set("vipGos", new[] { Scenes.WithChildren(Scenes.Obj("Vip", result.transform), typeof(Text)) })
            .Set("divisionIcon", Scenes.Add<UIMedalItem>("Division", result.transform).Fill())
            .Set("rankIcon", Scenes.Add<UIRankIcon>("Rank", result.transform).Fill())
            .Set("addSpeed", 2f)
            .Fill();
        // The buttonPanel that Fill created; Watch treats its being active as the result screen
        // being shown, and Pilot finds "Continue" in it by name.
        Transform buttons = result.Get<GameObject>("buttonPanel").transform;
        Scenes.Add<Button>("Continue", buttons).onClick.AddListener(result.OnClickContinue);
        Scenes.Add<Button>("Share", buttons).onClick.AddListener(result.OnClickShare);
        Scenes.Add<Button>("VIP", buttons).onClick.AddListener(result.OnClickVIP);
    }

    /// <summary>A tech button: the Button itself, its count, icon, tint and cool-down bar.</summary>
    static TechBtn TechButton(string name, Transform parent)
    {
        var tech = Scenes.Add<TechBtn>(name, parent);
        // The Button sits on the tech object itself; Pilot taps offensiveBtn.btn as the nuke
        // button.
        tech.btn = tech.gameObject.AddComponent<Button>();
        tech.coolDown = Scenes.Add<CoolDownBar>("CoolDown", tech.transform);
        return tech.Fill();
    }

    /// <summary>
    /// The tutorial's canvas over the HUD controls (it switches itself off outside the tutorial): per
    /// stage the controls shown, and per HUD step its hint hand and the control it points at. The last
    /// hand ("tap the target") points into the strike view, so it sits on that view's canvas.
    /// </summary>
    static void BuildTutorialCanvas(TouchJoystick joystick, WeaponButtons weapons, Transform strikeView)
    {
        // The canvas is a root object, apart from the HUD canvas.
        Transform c = Scenes.Add<Canvas>("TutorialCanvas", null).transform;
        GameObject move = joystick.Get<Image>("centerLeftImage").gameObject, fire = joystick.Get<Image>("centerRightImage").gameObject;
        GameObject swap = weapons.Get<Button>("switchBtn").gameObject, nuke = weapons.offensiveBtn.gameObject;
        var hands = new GameObject[6];
        // Six hidden hands, named "Hand" plus the TutorialHudState value; the last goes under the
        // strike view, the others on this canvas.
        for (int i = 0; i < hands.Length; i++) hands[i] = Scenes.Obj("Hand" + (TutorialHudState)i, i == hands.Length - 1 ? strikeView : c, false);
        // Missing lists become empty arrays, so no state holds a null list.
        TutorialCanvasStates S(GameObject[] off = null, GameObject[] on = null, GameObject[] anim = null)
        {
            return new TutorialCanvasStates { turnOff = off ?? new GameObject[0], turnOn = on ?? new GameObject[0], animatedOn = anim ?? new GameObject[0] };
        }
        var tc = c.gameObject.AddComponent<TutorialCanvas>();
        // Four stages: the first hides fire, switch and nuke and animates the move stick in; each
        // later one animates in fire, switch and nuke in turn.
        tc.Set("states", new[] { S(new[] { fire, swap, nuke }, null, new[] { move }), S(null, null, new[] { fire }), S(null, null, new[] { swap }), S(null, null, new[] { nuke }) });
        // Six HUD steps, each showing its hand and animating its control; steps 1 and 2 also hide
        // the previous hand, and the last only shows the strike-view hand.
        tc.Set("tutorialHudStates", new[]
        {
            S(null, new[] { hands[0] }, new[] { move }), S(new[] { hands[0] }, new[] { hands[1] }, new[] { fire }), S(new[] { hands[1] }, new[] { hands[2] }, new[] { swap }),
            S(null, new[] { hands[3] }, new[] { fire }), S(null, new[] { hands[4] }, new[] { nuke }), S(null, new[] { hands[5] })
        });
        tc.Set("aniCenter", Scenes.Add<RectTransform>("AniCenter", Scenes.Add<RectTransform>("AniPivot", c).transform));
        GameObject msg = Scenes.Obj("Objective", c);
        msg.AddComponent<Animator>();
        var fade = Scenes.Add<FadeScript>("Fade", msg.transform);
        // The objective box holds a fade with two texts, reached through the field names
        // "centered" and "left", which Watch reads.
        tc.Set("objectiveCont", msg.AddComponent<TutorialMsg>().Set("toFade", fade).Set("nukeImage", Scenes.Obj("Nuke", msg.transform)).Set("ticketImage", Scenes.Obj("Ticket", msg.transform))
            .Set("centered", Scenes.Add<Text>("Centered", fade.transform)).Set("left", Scenes.Add<Text>("Left", fade.transform)));
        // A plain object; Pilot taps HUD buttons only while it is active.
        tc.eventSystem = Scenes.Obj("EventSystem", c);
        tc.buttonBg = Scenes.Add<Animator>("ButtonBg", c);
        Scenes.Add<Text>("Text", tc.buttonBg.transform);
        var graphics = new Image[4];
        GameObject[] controls = { move, fire, swap, nuke };
        // Each of the four controls gets its own Image, added when it has none, for the canvas to
        // fade.
        for (int i = 0; i < 4; i++) graphics[i] = controls[i].GetComponent<Image>() ?? controls[i].AddComponent<Image>();
        tc.Set("toFade", graphics);
        var npc = Scenes.Add<FadeScript>("Npc", c, false);
        tc.Set("npcAnimator", npc).Set("npcText", Scenes.Add<Text>("NpcText", npc.transform));
        // NpcText and GotIt share the hidden Npc parent, which is how Pilot finds the button from
        // the bubble.
        Scenes.Add<Button>("GotIt", npc.transform).onClick.AddListener(tc.OnClickGoIt);
    }
}

public static class ComponentFields
{
    /// <summary>Reads a serialised field (tests and the scene builder reach the built objects).</summary>
    public static T Get<T>(this Component c, string field)
    {
        // Walks from the runtime type up through every base class, so private fields declared in a
        // base class are found; the most derived declaration of the name wins.
        for (Type t = c.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            // The cast throws when the field's value is not a T; a null value comes back as null
            // for reference types.
            if (f != null) return (T)f.GetValue(c);
        }
        // No class in the chain declares the field: the exception carries the field's name.
        throw new ArgumentException(field);
    }
}

/*
 * Plays a new player's tutorial match through the real menu and HUD, checking scene setup, stage
 * order, HUD hints, objective texts and the forced win at the end. Start builds the menu and taps
 * Quick Match, and Intro dismisses the first NPC text. Drive, Aim and StepUntil then advance frame
 * by frame until a condition holds, each with a step cap, and ToSecondary chains them to skip the
 * primary stage. Scene objects are looked up fresh through static properties on every access.
 * Analytics events are cleared per test, so Ftue lists only the steps recorded by the current
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorial: a new player's first match, offline, on the example's battle map.</summary>
public class TutorialTests
{
    /// <summary>The HUD controls and the hint hands of the scene's tutorial canvas.</summary>
    static GameObject move { get { return UnityEngine.Object.FindObjectOfType<TouchJoystick>().Get<Image>("centerLeftImage").gameObject; } }
    /// <summary>
    /// These lookups run on every access, so they always find the objects of the scene that is
    /// currently loaded.
    /// </summary>
    static GameObject fire { get { return UnityEngine.Object.FindObjectOfType<TouchJoystick>().Get<Image>("centerRightImage").gameObject; } }
    static GameObject swap { get { return WeaponButtons.Instance.Get<Button>("switchBtn").gameObject; } }
    static GameObject nuke { get { return WeaponButtons.Instance.offensiveBtn.gameObject; } }
    /// <summary>
    /// Passing true includes inactive children, so the button is found even while the NPC panel is
    /// hidden.
    /// </summary>
    static Button gotIt { get { return Tc.Get<FadeScript>("npcAnimator").GetComponentInChildren<Button>(true); } }
    /// <summary>
    /// Each hint hand is the first object that a HUD state turns on, and tests index the hands in
    /// the order of that array.
    /// </summary>
    static GameObject[] hands { get { return Tc.Get<TutorialCanvasStates[]>("tutorialHudStates").Select(h => h.turnOn[0]).ToArray(); } }

    public TutorialTests()
    {
        Scene.Fresh();
        // Clearing the shared recorder means earlier tests' ftue events cannot show up in Ftue.
        Aws.RecordedEvents.Clear();
    }

    /// <summary>
    /// The same app id is used on every call, so all calls return one manager whose RecordedEvents
    /// the tests read.
    /// </summary>
    static MobileAnalyticsManager Aws { get { return MobileAnalyticsManager.GetOrCreateInstance("aws-app-id", null, null); } }
    static TutorialCanvas Tc { get { return TutorialCanvas.Instance; } }
    static TutorialManager Tm { get { return TutorialManager.Instance; } }
    static TankController Me { get { return NetworkManager.Instance.currentVehicle.GetComponent<TankController>(); } }
    /// <summary>
    /// First throws when no tank carries that npc id, which fails the test at that point.
    /// </summary>
    static NetworkTank Npc(int id) { return GamePool.Instance.networkTank.First(t => t.npcId == id); }
    static Text Objective(string field) { return Tc.Get<TutorialMsg>("objectiveCont").Get<Text>(field); }
    static GameObject ObjectiveBox { get { return Tc.Get<TutorialMsg>("objectiveCont").gameObject; } }
    /// <summary>
    /// A value of 0.2 marks a dimmed control and 1 a full one in the asserts below.
    /// </summary>
    static float Alpha(GameObject go) { return go.GetComponent<Image>().color.a; }

    static string[] Ftue()
    {
        // Only ftue.step events are kept, each written as id and name, for example "0:movement".
        return Aws.RecordedEvents.Cast<CustomEvent>().Where(e => e.EventType == "ftue.step")
            .Select(e => e.Attributes["step_id"] + ":" + e.Attributes["step_name"]).ToArray();
    }

    /// <summary>A new player (tutorial step 0) taps Quick Match and leaves the menu for the tutorial map.</summary>
    static void Start()
    {
        // The menu scene is built and given one frame before the tap. The 1.5 s run then covers
        // loading the tutorial map.
        Engine.BuildScene(MenuScene.Build);
        Engine.Step();
        Scene.Menu<Button>("MainMenu/QuickMatch").onClick.Invoke();
        Engine.Run(1.5f);
    }

    /// <summary>Waits for the intro camera and dismisses the first NPC text.</summary>
    static void Intro()
    {
        // Two seconds is the wait allowed for the intro camera before the first NPC text is
        // dismissed.
        Engine.Run(2f);
        gotIt.onClick.Invoke();
        Engine.Step();
    }

    /// <summary>Drives with the move axes towards a point until the condition holds.</summary>
    static void Drive(Vector3 to, Func<bool> until)
    {
        // The loop gives up after 1000 frames without failing, so callers check the result with
        // their own asserts.
        for (int i = 0; i < 1000 && !until(); i++)
        {
            Vector3 d = to - Me.transform.position;
            // y is zeroed before normalising so that height differences do not weaken the stick
            // input. If the point is already reached, Normalize leaves a zero vector and the
            // vehicle stops.
            d.y = 0f;
            d.Normalize();
            Input.SetAxis("Horizontal", d.x);
            Input.SetAxis("Vertical", d.z);
            Engine.Step();
        }
        // The axes are released afterwards, otherwise the vehicle would keep driving in later
        // steps.
        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
    }

    /// <summary>Aims the turret (the machine gun fires while aiming) until the condition holds.</summary>
    static void Aim(Transform at, Func<bool> until)
    {
        // The turret stick uses only the x and z of the direction. The loop is capped at 500
        // frames.
        for (int i = 0; i < 500 && !until(); i++)
        {
            Vector3 d = (at.position - Me.transform.position).normalized;
            Input.SetAxis("Horizontal2", d.x);
            Input.SetAxis("Vertical2", d.z);
            Engine.Step();
        }
        Input.SetAxis("Horizontal2", 0f);
        Input.SetAxis("Vertical2", 0f);
        // One more frame runs so the game processes the released stick before the caller asserts.
        Engine.Step();
    }

    static void StepUntil(Func<bool> until, int max = 1000)
    {
        for (int i = 0; i < max && !until(); i++) Engine.Step();
    }

    static void Kill(NetworkTank t, WeaponType weapon)
    {
        // Deals 100 damage credited to the local player with the given weapon. It reaches the
        // target like a network message, with no travel time.
        PhotonNetwork.ReceiveRpc(t.photonView, "AddDamage", (short)-100, (byte)PhotonNetwork.player.ID, (byte)weapon, (byte)0);
    }

    /// <summary>Primary stage up to its slide's end; then the heli is shot and the secondary stage's slide runs.</summary>
    static void ToSecondary()
    {
        // The steps must run in this order: enter the first trigger, wait for the DestroyProp
        // text, destroy the helicopter, then reach the second trigger and let its slide finish.
        Drive(Tm.triggers[0].position, () => Tc.current == TutorialState.primary);
        StepUntil(() => Tc.Get<TutorialText>("currentText") == TutorialText.DestroyProp);
        Aim(Tm.props[1].transform, () => Tm.props[1].currentState == PropState.dead);
        Drive(Tm.triggers[1].position, () => Tc.current == TutorialState.secondary);
        StepUntil(() => !Tc.animating);
    }

    [Fact]
    public void ANewPlayersFirstMatchIsTheOfflineTutorialWithPickupsBarrelsAndTheHudHidden()
    {
        Start();

        Assert.Equal("map_tutorial", SceneManager.GetActiveScene().name);
        Assert.True(NetworkManager.tutorial && PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.Equal(Tm.playerSpawnPoint.position, Me.transform.position);
        // The player's tank comes first in the pool, so the Skip(1) leaves the five tutorial NPCs,
        // ids 101 to 105.
        Assert.Equal(new[] { 101, 102, 103, 104, 105 }, GamePool.Instance.networkTank.Skip(1).Select(t => (int)t.npcId));
        Assert.Equal(Tm.npcSpawnPoint.Select(p => p.position), GamePool.Instance.networkTank.Skip(1).Select(t => t.transform.position));
        // All placed, whether or not a bot has driven over one since.
        var pickups = PickupsManager.Instance.Get<List<PickUpScript>>("pickups");
        // Each position is folded into one number, x + 100·z, and sorted so placement order does
        // not matter: (2, 0, 3) becomes 302.
        Assert.Equal(Tm.cashPoints.Select(p => p.position.x + 100 * p.position.z).OrderBy(v => v), pickups.Where(p => p.type == PickUpList.money).Select(p => p.transform.position.x + 100 * p.transform.position.z).OrderBy(v => v));
        Assert.Equal(Tm.diamondPoints.Select(p => p.position.x + 100 * p.position.z).OrderBy(v => v), pickups.Where(p => p.type == PickUpList.diamond).Select(p => p.transform.position.x + 100 * p.transform.position.z).OrderBy(v => v));
        Assert.Equal(Tm.barrels.Select(b => b.position), GamePool.Instance.barrels.Select(b => b.transform.position));
        // The barrels must be scene views, so they belong to the scene and not to a player.
        Assert.All(GamePool.Instance.barrels, b => Assert.True(b.GetPhotonView().isSceneView));
        Assert.All(Tm.props, p => Assert.True(p.tutorialObstacle));
        Assert.True(Tm.Get<Transform>("pathLine").gameObject.activeSelf);

        // Entering the map records only the first step.
        Assert.Equal(new[] { "0:movement" }, Ftue());
        Assert.False(Tc.GetComponent<Canvas>().enabled);
        // At start every hint hand and every HUD control is hidden, and the nuke button cannot be
        // pressed.
        Assert.False(hands.Any(h => h.activeSelf) || move.activeSelf || fire.activeSelf || swap.activeSelf || nuke.activeSelf);
        Assert.False(WeaponButtons.Instance.offensiveBtn.btn.interactable);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheIntroCameraHoldsThePlayerUntilTheFirstNpcTextIsDismissed()
    {
        Start();
        // The test steps until the intro camera switches off. The follow camera should then be
        // within half a unit of where the intro camera ended.
        StepUntil(() => !Tm.startCamera.gameObject.activeSelf);

        Assert.True(Vector3.Distance(Tm.startCamera.transform.position, CameraSmoothFollow.Instance.transform.position) < 0.5f);
        Assert.True(Tc.GetComponent<Canvas>().enabled && Me.freezed);
        Assert.Equal("Welcome, commander! Let's learn the basics.", Tc.Get<Text>("npcText").text);
        // Stick input during the frozen text must leave the tank on its spawn point.
        Input.SetAxis("Vertical", 1f);
        Engine.Run(1f);
        Assert.Equal(Tm.playerSpawnPoint.position, Me.transform.position);

        // Dismissing the text shows the first hand and the move control, and lets the held stick
        // move the tank forward more than a unit on z.
        gotIt.onClick.Invoke();
        Assert.True(hands[0].activeSelf && move.activeSelf);
        Engine.Run(1f);
        Assert.False(Me.freezed || Tc.Get<FadeScript>("npcAnimator").gameObject.activeSelf);
        Assert.True(Me.transform.position.z > Tm.playerSpawnPoint.position.z + 1f);
        Assert.Equal("Collect the pickups", Objective("centered").text);
        // Driving ends the movement hint.
        Assert.False(hands[0].activeSelf);
        // Once the tank is free, a second dismiss does not freeze it again.
        gotIt.onClick.Invoke();
        Assert.False(Me.freezed);
        Scene.NoExceptions();
    }

    [Fact]
    public void TriggersRunTheStagesWithTheControlSlideAndTheHudSteps()
    {
        Start();
        Intro();
        // The fire control's position and parent are saved so the test can check it is put back
        // after the slide moves it.
        Vector3 firePos = fire.transform.position;
        Transform fireParent = fire.transform.parent;
        Drive(Tm.triggers[0].position, () => Tc.current == TutorialState.primary);

        // The first trigger disables itself, hides the tutorial canvas and starts the heli crash
        // camera with the player frozen.
        Assert.False(Tm.triggers[0].gameObject.activeSelf || Tc.GetComponent<Canvas>().enabled);
        Assert.True(Me.freezed && Tm.heliCrashCamera.GetComponent<Animator>().enabled);
        // The player takes no damage in the primary stage.
        int hp = Me.GetComponent<NetworkTank>().hp;
        // A killing hit during the primary stage leaves the player's health unchanged.
        Kill(Me.GetComponent<NetworkTank>(), WeaponType.cannon);
        Assert.Equal(hp, (int)Me.GetComponent<NetworkTank>().hp);

        // During the slide the fire control is reparented to aniCenter, the event system is off so
        // taps are ignored, and the move control is dimmed to 0.2.
        StepUntil(() => Tc.animating);
        Assert.True(Tc.GetComponent<Canvas>().enabled && fire.activeSelf);
        Assert.Equal(Tc.Get<Transform>("aniCenter"), fire.transform.parent);
        Assert.False(Tc.eventSystem.activeSelf);
        Assert.Equal("Tap to fire your main gun", Tc.buttonBg.GetComponentInChildren<Text>().text);
        Assert.Equal(0.2f, Alpha(move));
        // After the slide the control is back in place and input returns, with the primary hand
        // shown and the tank still frozen.
        StepUntil(() => !Tc.animating);
        Assert.Equal(firePos, fire.transform.position);
        Assert.Equal(fireParent, fire.transform.parent);
        Assert.True(Tc.eventSystem.activeSelf && hands[1].activeSelf && Me.freezed);
        Assert.False(hands[0].activeSelf);
        Assert.Equal("new_input_bg_out", Tc.buttonBg.currentState);

        // Firing at the helicopter until it breaks completes the primary shoot step, which hides
        // its hand and restores full alpha on the move control.
        Aim(Tm.props[1].transform, () => Tm.props[1].currentState == PropState.dead);
        // Firing the primary ends its hint and the dimming.
        Assert.False(hands[1].activeSelf);
        Assert.Equal(1f, Alpha(move));
        Drive(Tm.triggers[1].position, () => Tc.current == TutorialState.secondary);
        Assert.True(Tc.animating);
        StepUntil(() => !Tc.animating);
        Assert.True(Me.freezed && hands[2].activeSelf);
        Assert.Equal(0.2f, Alpha(fire));
        Assert.Equal(1f, Alpha(swap));

        // The switch button ends the select step; a kill with the tutorial vehicle's secondary (or a barrel) the shoot step.
        Tc.StopStateHud(TutorialHudState.primaryShoot);
        // Stopping the primary shoot state by hand still leaves the fire control dimmed; only the
        // switch button restores it.
        Assert.Equal(0.2f, Alpha(fire));
        // Switching disables the button and moves the hint from hand 2 to hand 3.
        swap.GetComponent<Button>().onClick.Invoke();
        Assert.False(swap.GetComponent<Button>().interactable || hands[2].activeSelf);
        Assert.True(hands[3].activeSelf);
        Assert.Equal(1f, Alpha(fire));
        // A cannon kill does not finish the secondary stage. The step in between lets the game
        // settle before the kill with the active secondary weapon, which does finish it.
        Kill(Npc(105), WeaponType.cannon);
        Assert.False(Tc.secondaryFinish);
        Engine.Step();
        Kill(Npc(104), Me.weaponsController.activeWeapon.type);
        Assert.True(Tc.secondaryFinish && swap.GetComponent<Button>().interactable);
        Assert.False(hands[3].activeSelf);

        // The third trigger freezes the player and enables the nuke button. The ftue steps 0 to 3
        // are compared with the npc-text steps filtered out.
        Drive(Tm.triggers[2].position, () => Tc.current == TutorialState.superweapon);
        Assert.True(Me.freezed && WeaponButtons.Instance.offensiveBtn.btn.interactable);
        Assert.Equal(new[] { "0:movement", "1:primaryShoot", "2:secondarySelect", "3:secondaryShoot" }, Ftue().Where(s => !s.Contains("npc")));
        Scene.NoExceptions();
    }

    [Fact]
    public void ObjectiveTextsAdvanceWithTheKillsAndEachFinishesOnce()
    {
        Start();
        Intro();
        // A kill finishes the first objective without freezing the player: the complete text and
        // ticket are shown and the centred text is hidden.
        Kill(Npc(105), WeaponType.cannon);
        Assert.False(Me.freezed);
        Assert.Equal("Objective complete!", Objective("left").text);
        Assert.True(Tc.Get<TutorialMsg>("objectiveCont").Get<GameObject>("ticketImage").activeSelf);
        Assert.False(Objective("centered").gameObject.activeSelf);
        // After 1.2 s the box is playing its out animation.
        Engine.Run(1.2f);
        Assert.Equal("tutorial_text_out", ObjectiveBox.GetComponent<Animator>().currentState);
        // The next objective comes when the "done" box goes off, and stays.
        Engine.Run(1f);
        Assert.True(ObjectiveBox.activeSelf);
        Assert.Equal("Destroy the crates", Objective("centered").text);

        Kill(Npc(101), WeaponType.cannon);
        // The player is frozen by hand to check that TextDone here leaves the freeze in place.
        Me.freezed = true;
        Tc.TextDone();
        Assert.True(Me.freezed);
        Engine.Run(2.5f);
        // Each NextText call moves the objective on one text: the NPC target, then "Keep moving!",
        // then the nuke message with its image, then no box at all.
        Assert.Equal("Destroy " + GamePool.NpcName(5), Objective("centered").text);
        Tc.NextText();
        Tc.NextText();
        Assert.Equal("Keep moving!", Objective("centered").text);
        Tc.NextText();
        Assert.Equal("Launch the nuke!", Objective("left").text);
        Assert.True(Tc.Get<TutorialMsg>("objectiveCont").Get<GameObject>("nukeImage").activeSelf);
        Tc.NextText();
        Assert.False(ObjectiveBox.activeSelf);
        Assert.Equal(TutorialText.nuke, Tc.Get<TutorialText>("currentText"));
        // TextDone on the nuke text also leaves the player frozen.
        Tc.TextDone();
        Assert.True(Me.freezed);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheClockTheGuideArrowAndTheHeliCrashCamera()
    {
        Start();
        Intro();
        // Two seconds run at half time scale; the clock must then read 00:05.
        Time.timeScale = 0.5f;
        Engine.Run(2f);
        Time.timeScale = 1f;
        Assert.Equal("00:05", TopBar.Instance.matchTimer.text);

        // The arrow leads from the player to the nearest pickup, drawing its line behind it.
        Transform arrow = Tm.Get<Transform>("pathLine");
        var line = arrow.GetComponentInChildren<LineRenderer>();
        // The arrow's nearest pickup must also be the one nearest the player, to three decimals,
        // and must sit under the arrow at a height of 0.05.
        var pickups = UnityEngine.Object.FindObjectsOfType<PickUpScript>().Select(p => p.transform.position).ToArray();
        Vector3 cash = pickups.OrderBy(p => (p - arrow.position).sqrMagnitude).First();
        Assert.True(Vector3.Distance(new Vector3(cash.x, 0.05f, cash.z), arrow.position) < 1f);
        Assert.Equal(pickups.Min(p => (p - Me.transform.position).sqrMagnitude), (cash - Me.transform.position).sqrMagnitude, 3);
        // More than four points means the guide line has been drawn behind the arrow.
        Assert.True(line.positionCount > 4);
        // Driving until the arrow hides must end within about 2.1 units of the pickup, with the
        // line cleared. The arrow returns within 1.1 s for the next pickup.
        Drive(cash, () => !arrow.gameObject.activeSelf);
        Assert.True((Me.transform.position - cash).sqrMagnitude < 4.5f);
        Assert.Equal(0, line.positionCount);
        Engine.Run(1.1f);
        Assert.True(arrow.gameObject.activeSelf);

        Drive(Tm.triggers[0].position, () => Tc.current == TutorialState.primary);
        // The heli crash camera is found even while inactive. When it switches off, the follow
        // camera should be within 2 units of it.
        Camera heliCam = Tm.heliCrashCamera.GetComponentInChildren<Camera>(true);
        StepUntil(() => !heliCam.gameObject.activeSelf);
        Assert.True(Vector3.Distance(heliCam.transform.position, CameraSmoothFollow.Instance.transform.position) < 2f);
        DestructibleProp heli = Tm.props[1];
        // Single requires exactly one life bar for the helicopter. It is shown while the heli
        // stands and its player is cleared when the heli dies.
        LifeBar bar = GamePool.Instance.lifeBars.Single(b => b.player == heli.transform);
        Assert.True(bar.gameObject.activeSelf);
        // Aiming waits for the slide to end and the primary shoot HUD state, so the shots count
        // toward the stage.
        StepUntil(() => !Tc.animating && Tc.current == TutorialState.primary && Tc.Get<TutorialHudState>("currentHud") == TutorialHudState.primaryShoot);
        Aim(heli.transform, () => heli.currentState == PropState.dead);
        Assert.Null(bar.player);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheNukeEndsTheTutorialWithAForcedWinAndTheResultScreen()
    {
        Start();
        Intro();
        ToSecondary();
        // The barrel kill and the cannon kill finish the secondary objectives before the third
        // trigger is reached.
        Kill(Npc(105), WeaponType.explosiveBarrel);
        Kill(Npc(101), WeaponType.cannon);
        Drive(Tm.triggers[2].position, () => Tc.current == TutorialState.superweapon);
        // After 2.5 s the camera shows the third tank in the pool as the enemy to take down.
        Engine.Run(2.5f);
        Assert.Equal(GamePool.Instance.networkTank[2].transform, CameraSmoothFollow.Instance.killer);
        Assert.Equal("Enemy sighted! Take it down.", Tc.Get<Text>("npcText").text);
        gotIt.onClick.Invoke();
        // The nuke hint appears at the super weapon select state, and pressing the nuke button
        // moves the hint to hand 5.
        StepUntil(() => Tc.Get<TutorialHudState>("currentHud") == TutorialHudState.superWeaponSelect);
        Assert.Equal("Launch the nuke!", Objective("left").text);

        nuke.GetComponent<Button>().onClick.Invoke();
        Engine.Step();
        Assert.True(hands[5].activeInHierarchy && AirStrikeCamera.Instance.cam.enabled);
        Assert.False(hands[4].activeSelf);
        // The tap goes on the screen projection of the third vehicle, and StepUntil allows up to
        // 3000 frames for the strike and the closing text.
        Vector3 tap = AirStrikeCamera.Instance.cam.WorldToScreenPoint(GamePool.Instance.vehicles[2].transform.position);
        Input.mousePosition = new Vector3(tap.x, tap.y, 0f);
        Input.SetButtonDown("Fire1");
        StepUntil(() => Tc.Get<Text>("npcText").text.StartsWith("Well done"), 3000);
        Assert.False(hands[5].activeInHierarchy);
        // The profile's tutorial step and a won result in fourth place are recorded before the
        // match is marked over.
        Assert.Equal(1, (int)MyProfile.Instance.profile.tutorialStep);
        Assert.True(ResultScreen.data.matchEnded);
        Assert.Equal(MatchResult.win, ResultScreen.data.result);
        Assert.Equal(4, (int)ResultScreen.data.leaderboardPosition);
        Assert.False(MyProfile.Instance.inGameData.matchEnded);
        Assert.False(NetworkManager.matchOver);

        // Dismissing the final text ends the match, shows the match-over screen, hides the top bar
        // and joystick, and sets the player as winner.
        gotIt.onClick.Invoke();
        Engine.Step();
        Assert.True(NetworkManager.matchOver && CanvasScript.Instance.matchOverScreen.gameObject.activeSelf);
        Assert.False(TopBar.Instance.gameObject.activeSelf || TouchJoystick.Instance.gameObject.activeSelf);
        Assert.Equal(MyProfile.Instance.profile.name, NetworkRoomManager.winner.name);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<WinnerVehicle>());
        // After the overlay completes and 0.1 s more, the tutorial map's objects are gone.
        StepUntil(() => CanvasScript.Instance.matchOverScreen.overlayComplete);
        Engine.Run(0.1f);
        Assert.True(!PickupsManager.Instance && !NetworkManager.Instance.currentVehicle);
        Assert.Empty(GamePool.Instance.barrels);
        Assert.Empty(GamePool.Instance.vehicles);
        // The result screen must appear within 3000 frames. The tutorial flag is then cleared
        // while the first-match flag stays set, and steps 8 and 9 are recorded under the names
        // shown.
        StepUntil(() => ResultScreen.Instance.isActiveAndEnabled, 3000);
        Assert.False(NetworkManager.tutorial);
        Assert.True(MyProfile.Instance.firstMatch);
        Assert.Equal(new[] { "8:match_end_secuence_start", "9:match_end_secuence_stop" }, Ftue().Where(s => s.StartsWith("8") || s.StartsWith("9")));
        Scene.NoExceptions();
    }
}

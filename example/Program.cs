/*
 * Plays the game through from the main menu with no person at the controls: first the tutorial,
 * then one quick match, logging as it goes. Main seeds the random generator, hooks scene building
 * and builds the menu. Then, for each of two matches, it taps Quick Match and steps the engine in
 * fixed 0.05-second frames. Each frame, Pilot writes touches, aim axes and button presses into the
 * input layer before the step, and Watch reads the game's objects after it, printing only what
 * changed. Watch counts a match as ended when the menu scene "2" loads after a result screen was
 * shown. That count gates both loops and sets the exit code: 0 only with two ended matches and no
 * engine exceptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays as a new player as the host: builds the menu, taps its Quick Match button (whose game-mode screen
/// starts the tutorial, and once that is done the quick match), drives, aims and fires for the player, taps the
/// tutorial's buttons, presses the end-of-match buttons and prints what the game did, read from its
/// own objects each frame.
/// </summary>
static class Program
{
    /// <summary>
    /// The fixed step handed to every Engine.Step, so Time.time advances by exactly 0.05 per frame;
    /// with the 900-second cap in Main a match gets at most 18000 frames.
    /// </summary>
    const float Dt = 0.05f;

    /// <summary>
    /// Returns the process exit code: 0 when both the tutorial and the quick match ended and the
    /// engine caught no exception, else 1.
    /// </summary>
    static int Main(string[] args)
    {
        // The first argument, parsed with int.Parse (which throws on text that is not an integer),
        // seeds Unity's generator; with no arguments the seed is 8.
        UnityEngine.Random.InitState(args.Length > 0 ? int.Parse(args[0]) : 8);
        // The hook has to be in place before any scene is built or loaded, so that later LoadScene
        // calls made by the game itself reach Scenes.Load.
        Scenes.Hook();
        Engine.BuildScene(MenuScene.Build);
        // One frame of the freshly built menu runs before anything is looked up or tapped.
        Engine.Step(Dt);
        Say("menu scene built");

        // The first tap plays the tutorial, the second (back in the menu) the quick match.
        var watch = new Watch();
        // The loop also stops when the previous match never ended: if the tutorial times out,
        // MatchesEnded stays 0, so with match = 1 the test 0 == 1 fails and the quick match is not
        // started.
        for (int match = 0; match < 2 && watch.MatchesEnded == match; match++)
        {
            // The tutorial step enum is printed as its number.
            Say(MyProfile.Instance.profile.name + " (tutorial step " + (int)MyProfile.Instance.profile.tutorialStep + ") taps Quick Match");
            // The button is reached by object name and path, the layout MenuScene.Build creates;
            // invoking onClick directly skips touch input and the event system.
            GameObject.Find("Canvas").transform.Find("MainMenu/QuickMatch").GetComponent<Button>().onClick.Invoke();
            // A new Pilot per match starts with no finger down, the cannon ready, the first weapon
            // switch 20 s ahead and both end-screen buttons untapped.
            var pilot = new Pilot();
            // t counts simulated seconds; the loop ends as soon as Watch counts this match, or
            // after 900 s.
            for (float t = 0f; t < 900f && watch.MatchesEnded == match; t += Dt)
            {
                // Input is written before the step so that the frame it drives reads it; Poll
                // comes after the step so it sees that frame's results.
                pilot.Fly();
                Engine.Step(Dt);
                watch.Poll();
                // Called on every frame after the match is over; the Pilot's own flags keep each
                // end button to a single tap.
                if (NetworkManager.matchOver) pilot.PressEndButtons();
            }
        }

        foreach (Exception e in Engine.exceptions) Console.WriteLine("exception: " + e);
        // With MatchesEnded at 0 the tutorial is the one that stopped; with 1, the quick match.
        if (watch.MatchesEnded < 2) Console.WriteLine("the " + (watch.MatchesEnded == 0 ? "tutorial" : "match") + " did not finish");
        return Engine.exceptions.Count == 0 && watch.MatchesEnded == 2 ? 0 : 1;
    }

    /// <summary>
    /// Game time padded to three digits and one decimal, e.g. 7.26 s prints as "007.3s ".
    /// </summary>
    static string Clock { get { return Time.time.ToString("000.0") + "s "; } }

    public static void Say(string line) { Console.WriteLine(Clock + line); }

    /// <summary>
    /// Falls back to "#" and the id when the player's name is null or empty, e.g. "#3"; GetPlayer
    /// is expected to return a player for every id passed in.
    /// </summary>
    public static string NameOf(int id)
    {
        Player p = NetworkRoomManager.GetPlayer(id);
        return string.IsNullOrEmpty(p.name) ? "#" + id : p.name;
    }

    /// <summary>The player's input: the left stick (touches) drives, the aim axes aim, buttons fire and tap.</summary>
    class Pilot
    {
        /// <summary>
        /// The screen point where the simulated finger lands, the same (200, 200) that BuildHud
        /// gives the left joystick's centre image, so an unpushed finger sits at the stick's
        /// centre.
        /// </summary>
        static readonly Vector2 stick = new Vector2(200f, 200f);
        /// <summary>
        /// nextSwitch starts at 20, so the first weapon switch comes once Time.time reaches 20;
        /// nextCannon starts at 0, so the cannon may fire on the first frame an enemy is in range.
        /// </summary>
        float nextSwitch = 20f, nextCannon;
        /// <summary>
        /// touching makes the next touch Moved rather than Began; continued and resultLeft keep the
        /// leaderboard and result screen buttons to one tap each.
        /// </summary>
        bool touching, continued, resultLeft;

        /// <summary>
        /// Each frame: hold still when there is nothing to do, else drive towards a target, aim and
        /// fire at enemies, and outside the tutorial switch weapons every 20 s.
        /// </summary>
        public void Fly()
        {
            // Since && binds tighter than ||, Tutorial runs only in the tutorial and only after
            // every earlier check has passed; when it reports the frame handled, the vehicle is
            // held still.
            NetworkTank me = Mine();
            if (me == null || me.dead || NetworkManager.matchOver || !TouchJoystick.Instance || !TouchJoystick.Instance.isActiveAndEnabled
                || NetworkManager.tutorial && Tutorial(me))
            {
                Release();
                return;
            }
            bool enemy;
            // Both choices set enemy, which decides below whether the vehicle circles and shoots
            // or simply drives to the point.
            Vector3 target = NetworkManager.tutorial ? Guide(me, out enemy) : Target(me, out enemy);
            Vector3 to = target - me.transform.position;
            // The target is flattened to the ground plane so that height differences change
            // neither distance nor direction.
            to.y = 0f;
            float dist = to.magnitude;
            // Below 0.01 the direction is zero, so standing on the target pushes nothing and no
            // division by a near-zero length happens.
            Vector3 dir = dist > 0.01f ? to / dist : Vector3.zero;

            // Drive on the touch stick towards the target; at shooting range of an enemy circle it,
            // backing off when too close.
            Vector3 move = !enemy || dist > 14f ? dir : dist < 7f ? -dir : new Vector3(dir.z, 0f, -dir.x);
            // Move picks the direction: towards a non-enemy or an enemy beyond 14, away from one
            // nearer than 7, else sideways (dir.z, 0, -dir.x) to circle it; 110 pixels of stick
            // travel, e.g. dir (0.6, 0, 0.8) puts the finger at (266, 288).
            Vector2 push = new Vector2(move.x, move.z) * 110f;
            // The first touch of a press must be Began and later ones Moved, which the touching
            // flag tracks.
            Input.SetTouches(new Touch { fingerId = 0, phase = touching ? TouchPhase.Moved : TouchPhase.Began, position = stick + push });
            touching = true;

            // Aim at an enemy in range (the machine gun fires while aiming), fire the cannon by button.
            bool inRange = enemy && dist < 22f;
            // The aim axes go back to zero out of range, so the machine gun, which fires while
            // aiming, stops.
            Input.SetAxis("Horizontal2", inRange ? dir.x : 0f);
            Input.SetAxis("Vertical2", inRange ? dir.z : 0f);
            // The cannon fires at most once every 1.5 s of game time while an enemy is within 22.
            if (inRange && Time.time >= nextCannon)
            {
                Input.SetButtonDown("Fire3");
                nextCannon = Time.time + 1.5f;
            }
            // In the tutorial the switch button is tapped only when Tutorial asks for it, so the
            // timed switch is skipped there.
            if (!NetworkManager.tutorial && Time.time >= nextSwitch)
            {
                WeaponButtons.Instance.Get<UnityEngine.UI.Button>("switchBtn").onClick.Invoke();
                nextSwitch = Time.time + 20f;
            }
        }

        /// <summary>
        /// The tutorial's taps: "Got it" on a bubble, the switch and nuke buttons once the tutorial shows them, the
        /// target in the strike view. True while the player watches (a slide, a scripted camera) or has tapped.
        /// </summary>
        static bool Tutorial(NetworkTank me)
        {
            // Returns true whenever the tutorial owns the frame, so Fly releases the stick instead
            // of driving.
            TutorialCanvas tc = TutorialCanvas.Instance;
            // While the canvas animates or is switched off, the player waits.
            if (tc.animating || !tc.GetComponent<Canvas>().enabled) return true;
            Text bubble = tc.Get<Text>("npcText");
            if (bubble.gameObject.activeInHierarchy)
            {
                // The bubble is tapped only once its text is fully opaque, that is after it has
                // faded in.
                if (bubble.color.a < 1f) return true;
                Say("tutorial: \"" + bubble.text + "\" - you tap Got it");
                // Got it is found as the first Button under the bubble's parent;
                // BuildTutorialCanvas puts NpcText and GotIt side by side under the Npc object.
                bubble.transform.parent.GetComponentInChildren<Button>().onClick.Invoke();
                return true;
            }
            AirStrikeCamera strike = AirStrikeCamera.Instance;
            if (strike.enabled && strike.cam.enabled)
            {
                // Projects the third entry of GamePool's vehicles into the strike camera's screen;
                // setting the mouse there and pressing Fire1 stands in for the tap.
                Vector3 at = strike.cam.WorldToScreenPoint(GamePool.Instance.vehicles[2].transform.position);
                Input.mousePosition = new Vector3(at.x, at.y, 0f);
                Input.SetButtonDown("Fire1");
                Say("tutorial: you tap the target in the strike view");
                return true;
            }
            // The pick: no button while the tutorial's eventSystem object is inactive; else the
            // switch button when shown, interactable and the primary weapon is active; else the
            // nuke when shown and interactable.
            Button swap = WeaponButtons.Instance.Get<Button>("switchBtn"), nuke = WeaponButtons.Instance.offensiveBtn.btn;
            Button tap = !tc.eventSystem.activeSelf ? null : swap.gameObject.activeInHierarchy && swap.interactable
                && me.tankController.weaponsController.activeWeapon.primary ? swap : nuke.gameObject.activeInHierarchy && nuke.interactable ? nuke : null;
            // With nothing to tap, false hands the frame back to Fly so the player drives and
            // fires.
            if (tap == null) return false;
            Say("tutorial: you tap the " + (tap == swap ? "switch weapon" : "nuke") + " button");
            tap.onClick.Invoke();
            return true;
        }

        /// <summary>In the tutorial: along its guide arrow; where it holds the player still, the crates it asks
        /// to destroy, else the nearest enemy.</summary>
        static Vector3 Guide(NetworkTank me, out bool enemy)
        {
            // The guide arrow object that the tutorial moves along the path.
            Transform arrow = TutorialManager.Instance.Get<Transform>("pathLine");
            // A frozen vehicle means the tutorial holds the player in place; enemy then stays true
            // so Fly aims and fires rather than only driving.
            enemy = me.tankController.freezed;
            // Not frozen: follow the arrow while it is shown, otherwise aim at the vehicle's own
            // position, which gives a zero direction and so no movement.
            if (!enemy) return arrow.gameObject.activeSelf ? arrow.position : me.transform.position;
            // In the primary stage the first crate that is not yet dead is the target, and enemy
            // stays true so it gets shot.
            foreach (DestructibleProp p in TutorialManager.Instance.props)
                if (TutorialCanvas.Instance.current == TutorialState.primary && p.currentState != PropState.dead) return p.transform.position;
            // Target resets enemy to whether an enemy (rather than a pickup) was chosen.
            return Target(me, out enemy);
        }

        /// <summary>
        /// Lifts the finger and centres the aim axes, so neither the stick nor the machine gun
        /// keeps acting once Fly stops steering.
        /// </summary>
        void Release()
        {
            // SetTouches with no arguments leaves no touch down; it is sent only when a finger was
            // down.
            if (touching) Input.SetTouches();
            touching = false;
            Input.SetAxis("Horizontal2", 0f);
            Input.SetAxis("Vertical2", 0f);
        }

        /// <summary>
        /// Null when there is no network manager or no current vehicle yet, which makes Fly hold
        /// still.
        /// </summary>
        static NetworkTank Mine()
        {
            if (!NetworkManager.Instance || !NetworkManager.Instance.currentVehicle) return null;
            return NetworkManager.Instance.currentVehicle.GetComponent<NetworkTank>();
        }

        /// <summary>The nearest pickup when it is nearer than the nearest enemy, else that enemy.</summary>
        static Vector3 Target(NetworkTank me, out bool enemy)
        {
            // Squared distances are compared throughout, which keeps the same order as real
            // distances without square roots.
            Vector3 from = me.transform.position;
            Vector3 best = Vector3.zero;
            float bestDist = float.MaxValue;
            foreach (NetworkTank t in GamePool.Instance.networkTank)
            {
                // Skips empty slots, the player's own vehicle, dead vehicles and inactive ones.
                if (t == null || t == me || t.dead || !t.gameObject.activeInHierarchy) continue;
                float d = (t.transform.position - from).sqrMagnitude;
                if (d < bestDist) { bestDist = d; best = t.transform.position; }
            }
            // enemy is true when any enemy was found, before pickups get their chance.
            enemy = bestDist < float.MaxValue;
            foreach (PickUpScript p in UnityEngine.Object.FindObjectsOfType<PickUpScript>())
            {
                // Squared distance times 4 doubles a pickup's distance, so it wins only when
                // nearer than half the enemy's: enemy at 10 (100) against pickup at 4 (64) picks
                // the pickup, against pickup at 6 (144) the enemy.
                float d = (p.transform.position - from).sqrMagnitude * 4f;
                if (d < bestDist) { bestDist = d; best = p.transform.position; enemy = false; }
            }
            // With neither an enemy nor a pickup, the result is the origin, the map's centre, with
            // enemy false.
            return best;
        }

        /// <summary>After the match: the leaderboard's continue button, then the result screen's.</summary>
        public void PressEndButtons()
        {
            // Release first, so no touch or aim from the match carries into the end screens.
            Release();
            GameLeaderboard board = GameLeaderboard.Instance;
            // The leaderboard may not exist yet; board's bool test also covers a destroyed object.
            GameObject next = board ? board.Get<GameObject>("continueButton") : null;
            // The continue button is tapped once, on the first frame it is active.
            if (!continued && next && next.activeInHierarchy)
            {
                continued = true;
                next.GetComponent<Button>().onClick.Invoke();
            }
            ResultScreen result = ResultScreen.Instance;
            // The result screen counts as ready once its buttonPanel is active, the same test
            // Watch.End uses.
            if (!resultLeft && result && result.isActiveAndEnabled && result.Get<GameObject>("buttonPanel").activeSelf)
            {
                resultLeft = true;
                Say("result screen: you tap Continue");
                // Continue is found by name among the buttons BuildResult put into buttonPanel.
                result.Get<GameObject>("buttonPanel").transform.Find("Continue").GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>Reads the game's state each frame and prints what changed.</summary>
    class Watch
    {
        /// <summary>
        /// Last seen values; every check compares with them and prints only on a change.
        /// </summary>
        bool connected, inRoom, matchOver, overScreen, board, result, resultShown;
        /// <summary>
        /// scene starts empty so the first Poll always prints the active scene.
        /// </summary>
        string scene = "", timer = "", goal = "";
        TutorialState stage;
        /// <summary>
        /// rpcsSeen is the index of the next unread entry in PhotonNetwork.sentRpcs, so each RPC is
        /// printed once.
        /// </summary>
        int rpcsSeen, xp, cash, diamonds, fuel, vip;
        /// <summary>
        /// Vehicles already announced as spawned.
        /// </summary>
        readonly HashSet<NetworkTank> known = new HashSet<NetworkTank>();
        /// <summary>
        /// Vehicles currently dead, so a death and a respawn each print once.
        /// </summary>
        readonly HashSet<NetworkTank> down = new HashSet<NetworkTank>();
        /// <summary>
        /// Notification entries already printed; the set only grows.
        /// </summary>
        readonly HashSet<GameObject> notes = new HashSet<GameObject>();

        /// <summary>
        /// Raised only in Poll, when the menu scene loads after a result screen was shown; Main
        /// compares it with its match counter.
        /// </summary>
        public int MatchesEnded { get; private set; }

        /// <summary>
        /// Runs once per frame after the step; hit bursts are flushed in Rpcs and End.
        /// </summary>
        public void Poll()
        {
            string now = SceneManager.GetActiveScene().name;
            if (now != scene)
            {
                scene = now;
                Say("scene loaded: " + (now == "2" ? "menu" : now));
                // Only a return to "2" after a result screen counts; resultShown is cleared on
                // every scene change, so a menu load with no new result screen does not count
                // again.
                if (now == "2" && resultShown) MatchesEnded++;
                resultShown = false;
            }
            if (PhotonNetwork.connected != connected)
            {
                connected = PhotonNetwork.connected;
                Say(connected ? "connected to Photon (region " + NetworkManager.region + ")" : "disconnected");
            }
            if (PhotonNetwork.inRoom != inRoom)
            {
                inRoom = PhotonNetwork.inRoom;
                if (inRoom)
                {
                    Room r = PhotonNetwork.room;
                    // The mode room property is stored as a number and printed by its MatchType
                    // name; the tutorial room has no map or mode to print.
                    Say("joined room " + r.Name + (NetworkManager.tutorial ? ": the offline tutorial" : ": map " + r.CustomProperties[RoomProperties.map] + ", mode "
                        + (MatchType)(int)r.CustomProperties[RoomProperties.mode]) + ", " + r.PlayerCount + "/" + r.MaxPlayers
                        + " players" + (PhotonNetwork.isMasterClient ? ", master client" : ""));
                }
                else Say("left the room");
            }
            // Each reader is guarded by the singleton it needs, since the menu scene has none of
            // the battle's objects.
            if (GamePool.Instance) Vehicles();
            if (NetworkManager.tutorial && TutorialCanvas.Instance) Tutorial();
            Rpcs();
            if (MatchNotification.Instance) Notifications();
            Hud();
            End();
        }

        // The tutorial's stage and objective, as its canvas shows them (an offline match sends no RPCs).
        void Tutorial()
        {
            // Shows the objective from whichever text is active: centered when its object is
            // active, else left.
            TutorialMsg box = TutorialCanvas.Instance.Get<TutorialMsg>("objectiveCont");
            Text shown = box.Get<Text>(box.Get<Text>("centered").gameObject.activeSelf ? "centered" : "left");
            // goal is updated inside the message, so an objective prints once until its text
            // changes.
            if (box.gameObject.activeSelf && shown.text != goal) Say("tutorial objective: " + (goal = shown.text));
            if (TutorialCanvas.Instance.current != stage) Say("tutorial stage: " + (stage = TutorialCanvas.Instance.current));
        }

        void Vehicles()
        {
            // Vehicles still missing a controller or a player name are skipped and announced on a
            // later frame.
            foreach (NetworkTank t in GamePool.Instance.networkTank.ToArray())
            {
                if (t == null || !t.tankController || string.IsNullOrEmpty(t.playerName)) continue;
                // HashSet.Add returns true only the first time, which makes the spawn line print
                // once per vehicle.
                if (known.Add(t))
                {
                    bool npc = t.tankController.npc;
                    Say((npc ? "NPC bot " : t.photonView.isMine ? "your vehicle " : "vehicle ") + "spawned: " + t.playerName + " in "
                        + t.vehicleName + " (" + t.tankController.vehicleType + ", " + (int)t.hp + " hp, team " + t.team + ") at " + Flat(t.transform.position));
                }
                // down.Add succeeds only on the first dead frame, down.Remove only on the first
                // alive frame after it, giving one line per death and per respawn.
                if (t.dead && down.Add(t)) Say(t.playerName + " is destroyed");
                else if (!t.dead && down.Remove(t)) Say(t.playerName + " respawned at " + Flat(t.transform.position) + " with " + (int)t.hp + " hp");
            }
        }

        // The RPCs the game sent (this client is the master and runs the bots).
        void Rpcs()
        {
            // Before new hits are read, bursts idle for 2 s or more are printed.
            FlushHits(false);
            var sent = PhotonNetwork.sentRpcs;
            // rpcsSeen persists across frames, so each frame reads only the RPCs added since the
            // last Poll.
            for (; rpcsSeen < sent.Count; rpcsSeen++)
            {
                PhotonNetwork.SentRpc rpc = sent[rpcsSeen];
                PhotonView view = PhotonView.Find(rpc.viewID);
                NetworkTank tank = view ? view.GetComponent<NetworkTank>() : null;
                // The name comes from the vehicle's player, else from the view's object name, else
                // "view" and the id when the view is not found.
                string who = tank ? NameOf(tank.MyId()) : view ? view.name : "view " + rpc.viewID;
                object[] a = rpc.args;
                switch (rpc.methodName)
                {
                    case "CannonShoot":
                    case "GrenadeShoot":
                    case "HomingMissileShoot":
                    case "MachineGunShoot":
                        // The method name becomes the weapon: "MachineGunShoot" prints "machine
                        // gun", "HomingMissileShoot" prints "homingmissile".
                        if (Mine(tank)) Say("shot: you fire the " + rpc.methodName.Replace("Shoot", "").Replace("MachineGun", "machine gun").ToLower());
                        break;
                    case "AddDamage":
                        // Arguments as read here: a[0] the damage, a[1] the shooter's player id,
                        // a[2] the weapon type number.
                        Hit(NameOf(Convert.ToInt32(a[1])) + " hits " + who + " with " + (WeaponType)Convert.ToInt32(a[2]), Convert.ToInt32(a[0]), tank);
                        break;
                    case "PickUp":
                        Say("pickup: " + who + " takes " + (PickUpList)Convert.ToInt32(a[1]));
                        break;
                    case "AddPickupInternal":
                        // The spawn position arrives as a Vector2 and is printed rounded to whole
                        // units.
                        Vector2 at = (Vector2)a[2];
                        Say("pickup appears: " + (PickUpList)Convert.ToInt32(a[1]) + " at (" + at.x.ToString("0") + ", " + at.y.ToString("0") + ")");
                        break;
                    case "Explode":
                        Say("barrel explodes: " + who);
                        break;
                    case "Revive":
                    case "ChangeWeapon":
                        if (Mine(tank)) Say(rpc.methodName == "Revive" ? "you respawn" : "you switch weapon");
                        break;
                }
            }
        }

        // The hits of one shooter on one target with one weapon, less than two seconds apart, make one line.
        class Burst { public int count, damage; public NetworkTank target; public float last; }
        readonly Dictionary<string, Burst> bursts = new Dictionary<string, Burst>();

        /// <summary>
        /// The whole text is the key, so hits with the same shooter, target and weapon add up in
        /// one burst until it goes quiet.
        /// </summary>
        void Hit(string what, int damage, NetworkTank target)
        {
            if (!bursts.TryGetValue(what, out Burst b)) bursts[what] = b = new Burst();
            b.count++;
            b.damage += damage;
            b.target = target;
            b.last = Time.time;
        }

        /// <summary>
        /// Copies the pairs first so entries can be removed from the dictionary while looping.
        /// </summary>
        void FlushHits(bool all)
        {
            foreach (var pair in new List<KeyValuePair<string, Burst>>(bursts))
            {
                Burst b = pair.Value;
                // Unless all is set, a burst hit within the last 2 s is kept open to gather more
                // hits.
                if (!all && Time.time - b.last < 2f) continue;
                bursts.Remove(pair.Key);
                // Negative damage is printed as a share of max hp, e.g. three hits totalling -30
                // print " x3 for 30% of max hp"; the target's current hp follows when it still
                // exists.
                Say("hit: " + pair.Key + (b.count > 1 ? " x" + b.count : "") + " for " + (b.damage < 0 ? -b.damage + "% of max hp" : b.damage + " damage")
                    + (b.target ? " (" + (int)b.target.hp + " hp left)" : ""));
            }
        }

        // Kill lines and join/leave notices, read from the HUD's notification list.
        void Notifications()
        {
            // Each child of the notification container is one entry.
            foreach (Transform entry in MatchNotification.Instance.Get<Transform>("container"))
            {
                // Inactive entries and entries already printed are skipped.
                if (!entry.gameObject.activeSelf || !notes.Add(entry.gameObject)) continue;
                Text[] texts = entry.GetComponentsInChildren<Text>();
                // Two texts are a kill line (killer, victim), matching the Text, Image, Text line
                // template; one text is a notice.
                if (texts.Length == 2) Say("kill: " + texts[0].text + " destroyed " + texts[1].text);
                else if (texts.Length == 1) Say("notice: " + texts[0].text);
            }
        }

        void Hud()
        {
            // The clock is read only while the top bar is active, and its last text is kept even
            // when it is not printed.
            if (TopBar.Instance && TopBar.Instance.isActiveAndEnabled && TopBar.Instance.matchTimer.text != timer)
            {
                timer = TopBar.Instance.matchTimer.text;
                // Prints on each full and half minute and at ten seconds left, e.g. "02:30" prints
                // and "02:29" does not.
                if (timer.EndsWith(":00") || timer.EndsWith(":30") || timer == "00:10") Say("match clock " + timer);
            }
            // The counters and the own player's kills and deaths exist only in the battle scene.
            if (!NetworkRoomManager.Instance || !XPCounter.Instance) return;
            int x = (int)XPCounter.Instance.Get<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>("count");
            int c = CashCounter.cash, d = DiamondCounter.diamond;
            int f = (int)FuelCounter.Instance.Get<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>("count");
            int v = (int)VipCounter.Instance.Get<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>("count");
            // Any change in one counter prints all of them, with the player's kills and deaths.
            if (x != xp || c != cash || d != diamonds || f != fuel || v != vip)
            {
                xp = x; cash = c; diamonds = d; fuel = f; vip = v;
                Player me = NetworkRoomManager.GetPlayer(PhotonNetwork.player.ID);
                Say("score: xp " + xp + ", cash " + cash + ", diamonds " + diamonds + ", fuel " + fuel + ", vip " + vip
                    + " | kills " + (int)me.kills + ", deaths " + (int)me.deads);
            }
        }

        void End()
        {
            // On the change, all open hit bursts print first, so they come before the "match over"
            // line.
            if (NetworkManager.matchOver != matchOver)
            {
                FlushHits(true);
                matchOver = NetworkManager.matchOver;
                if (matchOver) Say("match over (clock " + timer + ")");
            }
            CanvasScript canvas = CanvasScript.Instance;
            bool over = canvas && canvas.matchOverScreen && canvas.matchOverScreen.gameObject.activeSelf;
            if (over != overScreen)
            {
                overScreen = over;
                Say(over ? "match over screen shows" : "match over screen done");
            }
            GameLeaderboard lb = GameLeaderboard.Instance;
            // The final leaderboard is the one shown after the match is over with its continue
            // button active.
            bool final = matchOver && lb && lb.isActiveAndEnabled && lb.Get<GameObject>("continueButton").activeSelf;
            // Printed once on the frame it turns final; board is updated after the check.
            if (final && !board)
            {
                Say("final leaderboard: " + lb.Get<Text>("title").text);
                foreach (Transform slot in lb.Get<Transform>("table"))
                {
                    // Each slot's first child is the row; inactive rows are empty places and are
                    // skipped.
                    Transform row = slot.GetChild(0);
                    if (!row.gameObject.activeSelf) continue;
                    // Columns are read by child order, which BuildLeaderboard makes Image0, Text1,
                    // Image2, Image3, Text4 to Text7, so columns 1 and 4 to 7 are all texts.
                    string Col(int i) => row.GetChild(i).GetComponent<Text>().text;
                    Say("  " + Col(1) + ". " + Col(4) + "  score " + Col(5) + ", kills " + Col(6) + ", deaths " + Col(7));
                }
            }
            board = final;
            ResultScreen rs = ResultScreen.Instance;
            bool shown = rs && rs.isActiveAndEnabled && rs.Get<GameObject>("buttonPanel").activeSelf;
            if (shown && !result)
            {
                // Marks that this scene showed a result, so the next menu load counts the match.
                resultShown = true;
                // Rich-text tags are stripped and line breaks turned into spaces, e.g.
                // "<b>Win</b>\nRank" prints as "Win Rank".
                Say("result screen: " + System.Text.RegularExpressions.Regex.Replace(rs.Get<Text>("resultTitle").text, "<[^>]+>", "").Replace("\n", " "));
                foreach (ResultScreenRow row in rs.Get<ResultScreenRow[]>("rightGridRows"))
                    Say("  " + row.type + ": " + row.resultRaw.text + " -> xp " + row.resultXp.text);
                Say("  rewards: money " + rs.Get<Text>("rewardMoney").text + ", diamonds " + rs.Get<Text>("rewardDiamonds").text
                    + ", fuel " + rs.Get<Text>("rewardFuel").text + ", league " + rs.Get<Text>("rewardDivision").text);
                Say("  profile: xp " + (ulong)MyProfile.Instance.profile.xp + ", money " + (ulong)MyProfile.Instance.profile.money
                    + ", battles " + (ulong)MyProfile.Instance.profile.battles);
            }
            result = shown;
        }

        /// <summary>
        /// A vehicle counts as the player's own when its view is local and it is not an NPC bot,
        /// which this master client also controls.
        /// </summary>
        static bool Mine(NetworkTank tank) { return tank && tank.photonView.isMine && !tank.tankController.npc; }

        /// <summary>
        /// Ground position as rounded x and z, e.g. (12.6, 0.4, -3.2) prints "(13, -3)".
        /// </summary>
        static string Flat(Vector3 v) { return "(" + v.x.ToString("0") + ", " + v.z.ToString("0") + ")"; }
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Super weapons in a match: air strikes, the defense turret, the monsters, drones and squads.</summary>
public class TechTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Scene.Fresh runs before each one.
    /// </summary>
    public TechTests() { Scene.Fresh(); }

    /// <summary>
    /// Network-instantiates the prefab with identity rotation and group 0, passing data on as
    /// instantiation data, then returns its T component. The tests always pass a player id byte
    /// first, either 1 or a vehicle's MyId().
    /// </summary>
    static T Spawn<T>(string prefab, Vector3 at, params object[] data) where T : Component
    {
        return PhotonNetwork.Instantiate(prefab, at, Quaternion.identity, 0, data).GetComponent<T>();
    }

    /// <summary>
    /// Both values are cast to int before the float division, so the ratio uses whole health
    /// points: hp 10 of playerHp 100 gives 0.1.
    /// </summary>
    static float HpPercent(NetworkTank t) { return (int)t.hp / (float)(int)t.playerHp; }

    [Fact]
    public void AirStrikeViewTargetsByTapOrAfterThirtySecondsAndBotsFireAtOnce()
    {
        NpcMatch.Start(2, 1);
        AirStrikeCamera air = AirStrikeCamera.Instance;
        // With id 101 the strike object appears at once and the strike camera stays off, which is
        // the bot path named in the test.
        air.Activate(101, Tech.abaddon);
        Assert.Equal("Strike_Abaddon(Clone)", Object.FindObjectOfType<AirStrike>().name);
        Assert.False(air.cam.enabled);

        // With id 1 the targeting view opens instead: the strike camera turns on and the HUD
        // canvas is hidden until a target is chosen.
        air.Activate(1, Tech.nuke);
        Assert.True(air.cam.enabled);
        Assert.False(air.canvas.enabled);
        // Each vehicle's name over it in the strike view.
        Text[] names = air.airStrikeCanvas.GetComponentsInChildren<AirstrikePlayersName>()[0].GetComponentsInChildren<Text>();
        Assert.Equal(GamePool.Instance.networkTank.Select(t => t.playerName), names.Select(n => n.text));
        // A tap at the screen centre puts the nuke at the strike camera rig's x position, to two
        // decimals.
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Input.SetButtonDown("Fire1");
        Engine.Step(0.05f);
        AirStrike nuke = Object.FindObjectsOfType<AirStrike>().Single(a => a.name == "Strike_Nuke(Clone)");
        Assert.Equal(air.transform.position.x, nuke.transform.position.x, 2);
        // About a second after the tap the view closes and the HUD canvas comes back.
        Engine.Run(1f, 0.05f);
        Assert.False(air.cam.enabled);
        Assert.True(air.canvas.enabled);

        air.Activate(1, Tech.ignis);
        // Ignis is launched with no tap. It is still absent at 29 s and present by 30.5 s, so the
        // strike fires on its own around the thirty-second mark.
        Engine.Run(29f, 0.05f);
        Assert.DoesNotContain(Object.FindObjectsOfType<AirStrike>(), a => a.name == "Strike_Ignis(Clone)");
        Engine.Run(1.5f, 0.05f);
        Assert.Contains(Object.FindObjectsOfType<AirStrike>(), a => a.name == "Strike_Ignis(Clone)");

        Scene.NoExceptions();
    }

    [Fact]
    public void NukeDropsFromThePlaneHitsHarderAtTheCentreAndIsRemovedAfter()
    {
        NpcMatch.Start(2, 3);
        Vector3 p = new Vector3(10f, 0f, 10f);
        // The bots sit at the blast point, 8 units to its right and 14 units to its right, in the
        // same order that Bot(0..2) reads them back.
        NpcMatch.Park(p, p + Vector3.right * 8f, p + Vector3.right * 14f);
        NetworkTank centre = NpcMatch.Bot(0), edge = NpcMatch.Bot(1), outside = NpcMatch.Bot(2);

        // The nuke is spawned 0.2 above the centre bot with player id 1 as its data.
        AirStrike nuke = Spawn<AirStrike>("Tech/Strike_Nuke", p + Vector3.up * 0.2f, (byte)1);
        // For the first 2 s the alert is shown and nobody is hurt yet; the hit then has up to 6
        // more seconds to land.
        Engine.Run(2f, 0.05f);
        Assert.True(CanvasScript.Instance.airstrikeAlert.activeSelf);
        Assert.Equal(1f, HpPercent(centre));
        Scene.RunUntil(() => HpPercent(centre) < 1f, 6f);

        // Damage falls off with distance: 90% is lost at the centre, half at 8 units, and nothing
        // at 14. The alert is gone once the hit has landed.
        Assert.Equal(0.1f, HpPercent(centre), 2);
        Assert.Equal(0.5f, HpPercent(edge), 2);
        Assert.Equal(1f, HpPercent(outside));
        Assert.False(CanvasScript.Instance.airstrikeAlert.activeSelf);
        // Unity's overloaded == reports a destroyed object as null, which is how removal is
        // checked here and below.
        Engine.Run(11f, 0.05f);
        Assert.True(nuke == null);
        Scene.NoExceptions();
    }

    [Fact]
    public void DefenseTurretDeploysShootsShowsDamageAndPaysItsKiller()
    {
        NpcMatch.Start(2, 1);
        NpcMatch.Park(new Vector3(6f, 0f, 0f));
        NetworkTank bot = NpcMatch.Bot(0);
        DefenseTurret turret = Spawn<DefenseTurret>("Tech/Strike_DefenseTurret", Vector3.zero, (byte)1);
        // A second turret placed far from the bot is only checked for removal after the first one,
        // 28 s into the run.
        DefenseTurret old = Spawn<DefenseTurret>("Tech/Strike_DefenseTurret", new Vector3(-20f, 0f, 20f), (byte)1);
        // The test walks the states array in order: 0 while deploying, 1 while shooting, 2 and 3
        // as damage builds, and 4 once dead.
        GameObject[] states = turret.Get<GameObject[]>("states");
        // This is the life bar attached to the turret; its fill follows the turret's remaining
        // health.
        Image bar = GamePool.Instance.lifeBars.First(l => l.player == turret.transform).Get<Image>("bar");
        SuperWeaponMachineGun gun = turret.GetComponent<SuperWeaponMachineGun>();

        Engine.Run(1f, 0.05f);
        Assert.True(states[0].activeSelf);
        Scene.RunUntil(() => gun.shooting, 5f);
        Assert.True(states[1].activeSelf);
        Assert.True(gun.shooting);
        Scene.RunUntil(() => bot.hp < bot.playerHp, 5f);
        Assert.True(bot.hp < bot.playerHp);

        // The bar reads damage as a fraction of 100 points: -40 leaves 0.6 and a further -30
        // leaves 0.3. The last -40 brings the total to 110 and kills the turret.
        turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)-40, (byte)bot.MyId(), (byte)WeaponType.cannon);
        Assert.True(states[2].activeSelf);
        Assert.Equal(0.6f, bar.fillAmount, 3);
        turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)-30, (byte)bot.MyId(), (byte)WeaponType.cannon);
        Assert.True(states[3].activeSelf);
        // Cash is read just before the killing blow, so the +100 checked below is only the kill
        // reward credited to id 1.
        int cash = CashCounter.cash;
        turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)-40, (byte)1, (byte)WeaponType.cannon);
        Assert.True(turret.dead);
        Assert.True(states[4].activeSelf);
        Assert.Equal(cash + 100, (int)CashCounter.cash);

        Engine.Run(8f, 0.05f);
        Assert.True(turret == null);
        Engine.Run(20f, 0.05f);
        Assert.True(old == null);
        Scene.NoExceptions();
    }

    [Fact]
    public void KaijuJoinsTheBossMatchAndItsDeathDropsDiamondsAndEndsTheMatch()
    {
        NpcMatch.Start(3, 1);
        // The match runs for 8 s before the monster is looked up; by then it belongs to
        // Const.KaijuId and has its own matchInfo entry.
        Engine.Run(8f, 0.05f);
        NpcMatch.Park();
        Scene.Me.transform.position = new Vector3(25f, 0f, -25f);
        NPCMonster kaiju = Object.FindObjectOfType<NPCMonster>();
        Assert.Equal(Const.KaijuId, kaiju.owner);
        Assert.True(NetworkRoomManager.matchInfo.ContainsKey(Const.KaijuId));
        // This is the top bar's boss bar. It starts between 0.9 and 1 rather than exactly full.
        Image bossBar = TopBar.Instance.bossLifeBar.Get<Image>("bar");
        float full = bossBar.fillAmount;
        Assert.InRange(full, 0.9f, 1f);

        // A -50 hit drops the bar by 0.25, so the asserts assume 200 health points. The two -100
        // hits that follow bring the total to 250 and kill the monster.
        kaiju.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)-50, (byte)1, (byte)WeaponType.cannon);
        Assert.Equal(full - 0.25f, bossBar.fillAmount, 2);
        int cash = CashCounter.cash;
        kaiju.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)-100, (byte)1, (byte)WeaponType.cannon);
        kaiju.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)-100, (byte)1, (byte)WeaponType.cannon);
        Assert.True(kaiju.dead);
        Assert.Equal(cash + 100, (int)CashCounter.cash);

        Engine.Run(3f, 0.05f);
        Assert.True(kaiju == null);
        // The number of diamond pickups left behind must equal TitleData.kaijuGoldDrop exactly.
        Assert.Equal(TitleData.kaijuGoldDrop, Object.FindObjectsOfType<PickUpScript>().Count(p => p.type == PickUpList.diamond));
        Scene.RunUntil(() => NetworkManager.matchOver, 25f);
        Assert.True(NetworkManager.matchOver);
        Scene.NoExceptions();
    }

    [Fact]
    public void MonsterChasesATargetThatSlipsOutOfRangeInsteadOfDroppingIt()
    {
        NpcMatch.Start(3, 1);
        NpcMatch.Park();
        NPCMonster kaiju = Object.FindObjectOfType<NPCMonster>();
        NetworkTank me = Scene.Me;
        // The test first waits, up to 10 s, until the monster holds no target, so any target seen
        // afterwards comes from SetFavEnemy.
        Scene.RunUntil(() => kaiju.targetPlayer == null, 10f);
        // The player is placed 6 units along the monster's forward axis.
        me.transform.position = kaiju.transform.position + kaiju.transform.forward * 6f;
        kaiju.SetFavEnemy(me.MyId());
        Engine.Run(1.5f, 0.05f);
        Assert.Equal(me.transform, kaiju.targetPlayer);
        Scene.NoExceptions();
    }

    [Theory]
    [InlineData(0f, 6f)]
    [InlineData(3f, 0f)]
    public void AMonsterTargetsAndHitsAnEnemyAheadOrBesideItAndIsRemovedAfterItsDeathEvenIfBumped(float x, float z)
    {
        NpcMatch.Start(2, 1);
        NpcMatch.Park(new Vector3(10f + x, 0f, 10f + z));
        NetworkTank bot = NpcMatch.Bot(0);
        NPCMonster godzilla = Spawn<NPCMonster>("Tech/Strike_Godzilla", new Vector3(10f, 0f, 10f), (byte)Scene.Me.MyId());
        Scene.RunUntil(() => godzilla.targetPlayer == bot.transform && bot.hp < bot.playerHp, 10f);
        Assert.Same(bot.transform, godzilla.targetPlayer);
        Assert.True(bot.hp < bot.playerHp);

        // The kill is credited to the bot. Then the local player is pushed 1.5 units in front of
        // the dying monster, and it must still be removed within 3 s.
        godzilla.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)-100, (byte)bot.MyId(), (byte)WeaponType.cannon);
        Scene.Me.transform.position = godzilla.transform.position + godzilla.transform.forward * 1.5f;
        Engine.Run(3f, 0.05f);
        Assert.True(godzilla == null);
        Scene.NoExceptions();
    }

    [Fact]
    public void AGodzillaLaunchedOntoTheRiverSwimsUnderTheBridgeAndWalksUpTheRampWhileOneOnLandWalks()
    {
        NpcMatch.Start(2, 1);
        NpcMatch.Park();
        AirStrikeCamera air = AirStrikeCamera.Instance;
        // Opens the strike view for the local player, taps the screen projection of a world point
        // and returns the monster nearest that point. Scale zeroes the depth so only the screen x
        // and y go into the mouse position.
        NPCMonster Launch(Vector3 at)
        {
            air.Activate(PhotonNetwork.player.ID, Tech.godzilla);
            Input.mousePosition = Vector3.Scale(air.cam.WorldToScreenPoint(at), new Vector3(1f, 1f, 0f));
            Input.SetButtonDown("Fire1");
            Engine.Run(0.5f, 0.05f);
            // Two monsters exist after the second launch, so taking the nearest one picks the
            // monster that was just dropped.
            return Object.FindObjectsOfType<NPCMonster>().OrderBy(m => (m.transform.position - at).sqrMagnitude).First();
        }
        NPCMonster land = Launch(new Vector3(-10f, 0f, -10f)), water = Launch(new Vector3(21.5f, 0f, 0f));
        // The tuples compare vehicle type, height and layer in one assert; the layer numbers are
        // kept as written.
        Assert.Equal((VehicleType.ground, 0f, 9), (land.vehicleType, land.transform.position.y, land.gameObject.layer));
        Assert.Equal((VehicleType.water, -0.5f, 15), (water.vehicleType, water.transform.position.y, water.gameObject.layer));
        Assert.True(water.Get<bool>("underBridge"));

        NetworkTank me = Scene.Me;
        // With the player at x 13, the monster launched on the river at x 21.5 is drawn toward
        // land. The test waits until it has switched to ground.
        me.transform.position = new Vector3(13f, 0f, 0f);
        water.SetFavEnemy(me.MyId());
        Scene.RunUntil(() => water.vehicleType == VehicleType.ground, 10f);
        Assert.Equal((VehicleType.ground, 0f, 9), (water.vehicleType, water.transform.position.y, water.gameObject.layer));
        Assert.False(water.Get<bool>("underBridge"));
        Scene.NoExceptions();
    }

    [Fact]
    public void DefensiveButtonLaunchesAMedicDroneThatHealsItsOwnerAndSuicideDroneBlowsUpHisKiller()
    {
        // The profile callback sets the defensive tech before the match starts, so the defensive
        // button launches a medic drone.
        NpcMatch.Start(2, 1, p => p.activeDefensive = (int)Tech.droneMedic);
        NetworkTank me = Scene.Me, killer = NpcMatch.Bot(0);
        NpcMatch.Park(me.transform.position + new Vector3(6f, 0f, 0f));
        Button launch = WeaponButtons.Instance.defensiveBtn.btn;
        launch.onClick.Invoke();
        DroneScript medic = Object.FindObjectOfType<DroneScript>();
        // The suicide drone's data is player id 1 plus the current network time.
        DroneScript suicide = Spawn<DroneScript>("Tech/Strike_droneSuicide", me.transform.position, (byte)1, PhotonNetwork.time);
        Engine.Run(1f, 0.05f);
        Vector3 orbit = medic.transform.position - me.transform.position;
        // Only the horizontal distance is checked, so the drone must orbit between 1 and 1.6 units
        // from the player.
        Assert.InRange(new Vector2(orbit.x, orbit.z).magnitude, 1f, 1.6f);

        // The bot's id on the hit makes it the recorded killer. A -50 hit followed by 1.6 s of
        // healing is expected to end at 70%.
        NpcMatch.Hit(me, -50, killer.MyId());
        Engine.Run(1.6f, 0.05f);
        Assert.Equal(0.7f, HpPercent(me), 2);
        // Past its cool-down the button stays blocked while the drone lives.
        Engine.Run(45f, 0.05f);
        Assert.True(launch.interactable);
        launch.onClick.Invoke();
        // The two drones are the medic and the spawned suicide drone, so the click launched
        // nothing new.
        Assert.Equal(2, Object.FindObjectsOfType<DroneScript>().Length);

        // This -100 hit kills the player, which sends the suicide drone after the bot that scored
        // the kill.
        NpcMatch.Hit(me, -100, killer.MyId());
        Scene.RunUntil(() => killer.hp < killer.playerHp, 5f);
        Assert.Equal(0.6f, HpPercent(killer), 2);
        Assert.True(medic.dead && suicide.dead);
        // The spent drone, touched again before it goes, does not blow up again.
        Vector3 at = killer.transform.position;
        // The killer is moved out of range and back in again within two steps, which re-touches
        // the spent drone.
        killer.transform.position = at + new Vector3(5f, 0f, 0f);
        Engine.Step(0.05f);
        killer.transform.position = at;
        Engine.Step(0.05f);
        Assert.Equal(0.6f, HpPercent(killer), 2);
        // Once the drone is dead, the defensive button is no longer blocked.
        Assert.False(WeaponButtons.Instance.defensiveBlock);
        Engine.Run(3.5f, 0.05f);
        Assert.True(medic == null && suicide == null);
        Scene.NoExceptions();
    }

    [Fact]
    public void AnotherPlayersSuicideDroneChasesHisKillerOnTheKillersScreenTooAndBlowsUpWhenItsOwnerSaysSo()
    {
        NpcMatch.Start(2, 1);
        NpcMatch.Park();
        NetworkTank me = Scene.Me;
        PhotonPlayer ann = PhotonNetwork.AddRemotePlayer("Ann");
        // The tank's instantiation data is passed exactly as given.
        object[] data = { "US", false, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 };
        Vector3 at = me.transform.position + new Vector3(8f, 0f, 0f);
        NetworkTank annTank = PhotonNetwork.InstantiateRemote(ann, Catalog.Instance.GetVehicleType(0).ToString(), at, Quaternion.identity, data).GetComponent<NetworkTank>();
        // A step runs before Revive so the newly instantiated remote tank has had a frame.
        Engine.Step();
        PhotonNetwork.ReceiveRpc(annTank.photonView, "Revive", at, false);
        // The drone is owned by the remote player, so its orders only arrive as DroneAction RPCs.
        DroneScript drone = PhotonNetwork.InstantiateRemote(ann, "Tech/Strike_droneSuicide", at, Quaternion.identity, new object[] { (byte)1, PhotonNetwork.time }).GetComponent<DroneScript>();
        Engine.Run(1f, 0.05f);

        // I kill Ann, and her client sends her drone after me.
        PhotonNetwork.ReceiveRpc(annTank.photonView, "AddDamage", (short)-100, (byte)me.MyId(), (byte)WeaponType.cannon, (byte)0);
        // Action 0 carries the target's id; it stands for the owner's client ordering the chase
        // after its tank was killed.
        PhotonNetwork.ReceiveRpc(drone.photonView, "DroneAction", (byte)0, (byte)me.MyId());
        Engine.Run(1.5f, 0.05f);
        Assert.False(drone.dead);
        Assert.InRange((drone.transform.position - me.transform.position).magnitude, 0f, 1.5f);
        // Action 1 detonates the drone inside the RPC call itself, with no step needed before
        // checking dead.
        PhotonNetwork.ReceiveRpc(drone.photonView, "DroneAction", (byte)1, byte.MinValue);
        Assert.True(drone.dead);
        Scene.NoExceptions();
    }

    /// <summary>A free-for-all with one parked bot, once the map's squad has spawned.</summary>
    static SquadController SquadMatch(System.Action<PlayerProfile> profile = null)
    {
        // A null profile callback is passed on as-is. The helper waits up to 4 s for the squad's
        // first unit to come alive.
        NpcMatch.Start(2, 1, profile);
        NpcMatch.Park();
        SquadController squad = SquadController.Instance;
        Scene.RunUntil(() => squad.unit[0].alive, 4f);
        return squad;
    }

    [Fact]
    public void SquadSpawnsFromItsSeedHuntsThePlayerExplodesOnContactOrInAStrikeAndSyncsJoiners()
    {
        SquadController squad = SquadMatch();
        NetworkTank me = Scene.Me;
        Vector3[] first = squad.unit.Select(u => u.transform.position).ToArray();
        // The same centre and seed (77) sent twice give identical unit positions, and those differ
        // from the first spawn. Every client that rebuilds from this RPC therefore places the
        // squad the same way.
        PhotonNetwork.ReceiveRpc(squad.photonView, "SpawnSquad", new Vector2(3f, 4f), (short)77);
        Vector3[] seeded = squad.unit.Select(u => u.transform.position).ToArray();
        PhotonNetwork.ReceiveRpc(squad.photonView, "SpawnSquad", new Vector2(3f, 4f), (short)77);
        Assert.Equal(seeded, squad.unit.Select(u => u.transform.position).ToArray());
        Assert.NotEqual(first, seeded);

        // One contact explosion is expected to cost the player 5%. At least one unit must be dead
        // afterwards.
        Scene.RunUntil(() => me.hp < me.playerHp, 40f);
        Assert.Equal(me.transform, squad.target);
        Assert.Equal(0.95f, HpPercent(me), 2);
        Assert.Contains(squad.unit, u => !u.alive);

        PhotonPlayer joiner = PhotonNetwork.AddRemotePlayer("Joiner");
        Engine.Step(0.05f);
        // After the joiner arrives, the newest SyncAllUnits RPC is addressed only to it. Its
        // second argument holds the alive flags in unit order.
        var sync = PhotonNetwork.sentRpcs.Last(r => r.methodName == "SyncAllUnits");
        Assert.Equal(joiner, sync.targetPlayer);
        Assert.Equal(squad.unit.Select(u => u.alive).ToArray(), (bool[])sync.args[1]);

        SquadUnit last = squad.unit.First(u => u.alive);
        // The nuke is dropped on the first unit still alive, and it must destroy that unit within
        // 2.5 s.
        Spawn<AirStrike>("Tech/Strike_Nuke", last.transform.position, (byte)1);
        Engine.Run(2.5f, 0.05f);
        Assert.False(last.alive);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheMachineGunShootsDownASquadUnitBeforeItComesClose()
    {
        SquadController squad = SquadMatch();
        NetworkTank me = Scene.Me;
        SquadUnit unit = squad.unit[0];
        // Scale flattens the unit's position to y 0, and the player is placed 2.5 units behind it
        // on z. A Vertical2 axis of 1 then aims the turret along +z straight at the unit.
        me.transform.position = Vector3.Scale(unit.transform.position, new Vector3(1f, 0f, 1f)) + new Vector3(0f, 0f, -2.5f);
        Input.SetAxis("Vertical2", 1f);
        Scene.RunUntil(() => !unit.alive, 3f);
        Assert.False(unit.alive);
        // Full health shows the unit was shot down before it could reach the player.
        Assert.Equal(me.playerHp, me.hp);
        Scene.NoExceptions();
    }

    [Fact]
    public void AGrenadeThatHitsASquadUnitBlowsItUpAndExplodesThere()
    {
        // The profile selects vehicle 3. The switch button then changes weapons, and Fire3 throws
        // the grenade.
        SquadController squad = SquadMatch(p => p.activeVehicle = 3);
        NetworkTank me = Scene.Me;
        SquadUnit unit = squad.unit[0];
        me.transform.position = Vector3.Scale(unit.transform.position, new Vector3(1f, 0f, 1f)) + new Vector3(0f, 0f, -2f);
        WeaponButtons.Instance.Get<Button>("switchBtn").onClick.Invoke();
        Engine.Step(0.05f);
        Input.SetButtonDown("Fire3");
        Scene.RunUntil(() => !unit.alive, 1f);
        Assert.False(unit.alive);
        // Every grenade in the scene must have exploded within 1 unit of the destroyed unit.
        Assert.All(Object.FindObjectsOfType<GrenadeScript>(), g =>
            Assert.True(g.exploded && (g.transform.position - unit.transform.position).magnitude < 1f));
        Scene.NoExceptions();
    }
}

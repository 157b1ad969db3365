/*
 * Pickup tests in the harbor battle. Each one sets the static vehicle if it needs to, builds the
 * map through Battle, moves the engine clock forward and checks what the manager holds: its pickup
 * list, counters, spawn points, timer rings and the RPCs it sent. Static state outlives a test, so
 * the constructor resets vehicle, and tests that change TitleData.dropChance or PickUps.pickups
 * put the saved value back in finally. Drop relies on the local player being master and on one
 * short run so physics can register the touch.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Pickups in the example's battle scene on the Photon loopback.</summary>
public class PickupTests
{
    /// <summary>
    /// Passed to both Scene.Fresh and BattleScene.Build, so each test starts from and builds the
    /// same map.
    /// </summary>
    const string Map = "map_harbor";
    /// <summary>The player's catalogue vehicle in the next Battle.</summary>
    static uint vehicle;

    public PickupTests()
    {
        Scene.Fresh(Map);
        // xUnit runs the constructor once per test; without this reset, a test that sets vehicle =
        // 2 would leave later battles with the helicopter.
        vehicle = 0;
    }

    /// <summary>
    /// The battle map with its pickup spawn points moved along z = 10 (x = -10, 0, 10 ...), each offering
    /// the given pickups after 5 s (the map's other points off); only the given number of bots join,
    /// parked in a corner.
    /// </summary>
    static PickupSpawnPoint[] Battle(int bots, params PickUpList[][] points)
    {
        // Slots stay null if more points are requested than the map has.
        var spawn = new PickupSpawnPoint[points.Length];
        Engine.BuildScene(() =>
        {
            PickupSpawnPoint[] map = BattleScene.Build(Map).pickupPoints;
            for (int i = 0; i < map.Length; i++)
            {
                // Points past the requested ones are switched off, so Battle(0) leaves the map
                // with no spawn points at all.
                if (i >= points.Length)
                {
                    map[i].gameObject.SetActive(false);
                    continue;
                }
                spawn[i] = map[i];
                // Point 0 goes to (-10, 0, 10), point 1 to (0, 0, 10) and point 2 to (10, 0, 10);
                // pickups then sit 0.5 higher, as the asserts below expect.
                spawn[i].transform.position = new Vector3(-10f + 10f * i, 0f, 10f);
                // Equal min and max fix the spawn delay at 5 s, so ring fill and enable times are
                // the same on every run.
                spawn[i].minMaxTime = new Vector2(5f, 5f);
                spawn[i].pickups = points[i];
            }
        });
        // Must be set before the scene runs for the match to use it.
        MyProfile.Instance.profile.activeVehicle = vehicle;
        Engine.Run(1.5f);
        NetworkRoomManager.Instance.Set("maxNpcCount", 1 + bots);
        // Park with no positions disables every bot and moves it to (-25, 0, 25), away from the
        // pickups.
        Scene.RunUntil(() => GamePool.Instance.npcs.Count >= bots, 30f);
        NpcMatch.Park();
        return spawn;
    }

    static PickupsManager Manager { get { return PickupsManager.Instance; } }
    /// <summary>
    /// Read by name from the manager; the list also holds inactive pickups whose ids can be reused.
    /// </summary>
    static List<PickUpScript> Pickups { get { return Manager.Get<List<PickUpScript>>("pickups"); } }
    static PickUpScript Pickup(short id) { return Pickups.Single(p => p.id == id); }
    static float RoomTime { get { return NetworkManager.Instance.roomTime.RoomTime; } }
    static float Ring(int i) { return Object.FindObjectOfType<PickupsTimers>().Get<Image[]>("img")[i].fillAmount; }
    /// <summary>
    /// An active pickup whose enable time has not come hides the model for its type, so this tells
    /// "spawned" apart from "ready".
    /// </summary>
    static bool Shown(PickUpScript p) { return p.Get<GameObject[]>("models")[(int)p.type].activeSelf; }

    /// <summary>The master drops a ready pickup under the vehicle, which takes it on the next physics step.</summary>
    static PickUpScript Drop(PickUpList type, NetworkTank at)
    {
        Manager.AddPickup(type, at.transform.position);
        // Last active of the type is the one just added, even when an earlier freed object was
        // reused.
        PickUpScript p = Pickups.Last(x => x.gameObject.activeSelf && x.type == type);
        // 0.1 s gives physics time to register the vehicle's overlap.
        Engine.Run(0.1f);
        return p;
    }

    [Fact]
    public void TheMasterSpawnsPickupsAtFreePointsUpToTheMaxAndReusesATakenOne()
    {
        PickupSpawnPoint[] points = Battle(0, new[] { PickUpList.medkit }, new[] { PickUpList.medkit }, new[] { PickUpList.medkit });
        // With 5 s points and the time already run in Battle, both pickups exist but are not ready
        // yet.
        Engine.Run(2.5f);

        // Two medkits at most: the third point stays free.
        Assert.Equal(new short[] { 0, 1 }, Pickups.Select(p => p.id));
        Assert.Equal(new Vector3(-10f, 0.5f, 10f), Pickup(0).transform.position);
        Assert.Equal(new Vector3(0f, 0.5f, 10f), Pickup(1).transform.position);
        Assert.Equal(2, (int)Manager.currentPickupsCount.medkit);
        // False once the two medkits reach the limit for their type.
        Assert.False(Manager.IsPickUpAvailable(PickUpList.medkit));
        Assert.True(points[2].available);
        // A free point shows an empty ring.
        Assert.Equal(0f, Ring(2));

        // Not there yet: the ring under it fills toward its enable time.
        PickUpScript first = Pickup(0);
        Assert.False(Shown(first));
        Assert.False(points[0].available);
        Assert.InRange(Ring(0), 0.3f, 0.9f);
        // Runs until 0.1 s past the enable time, counting from the current room time.
        Engine.Run(first.enableTime - RoomTime + 0.1f);
        Assert.True(Shown(first));
        Assert.Equal(1f, Ring(0));

        // True means the id was found; the next step sends RemovePickupInternal.
        Assert.True(Manager.RemovePickup(0, true));
        Engine.Step();
        Assert.Contains(PhotonNetwork.sentRpcs, r => r.methodName == "RemovePickupInternal");
        Assert.False(first.gameObject.activeSelf);
        Assert.Equal(1, (int)Manager.currentPickupsCount.medkit);
        // Within 3 s the freed id respawns, and the list count staying at 2 shows that the same
        // object was reused.
        Engine.Run(3f);
        // The freed id comes back at a free point, on the same object.
        Assert.Equal(2, Pickups.Count);
        Assert.True(first.gameObject.activeSelf);
        Assert.Equal(2, (int)Manager.currentPickupsCount.medkit);
        Scene.NoExceptions();
    }

    [Fact]
    public void DrivingOntoADamagePickupBoostsTheWeaponsAndShowsThePowerUp()
    {
        Battle(0);
        NetworkTank me = Scene.Me;
        // Identity rotation faces +z, so driving forward reaches the pickup placed at z = 5.
        me.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        Manager.AddPickup(PickUpList.damageMulti, new Vector3(0f, 0f, 5f));
        PickUpScript p = Pickups.Single();
        Input.SetAxis("Vertical", 1f);
        Scene.RunUntil(() => !p.gameObject.activeSelf, 3f);
        // Released so the tank stops driving in later steps.
        Input.SetAxis("Vertical", 0f);

        Assert.False(p.gameObject.activeSelf);
        Assert.Contains(PhotonNetwork.sentRpcs, r => r.methodName == "PickUp" && (short)r.args[0] == p.id);
        // With the default table, damage pickups multiply the player's base damage by 1.5.
        Assert.Equal(1.5f * me.playerDamageMulti, me.tankController.weaponsController.damageMultiMod, 4);
        Assert.Equal(CurrentPowerUp.damage, me.tankController.weaponsController.PowerUpState());
        // Taking it drops the live damage count back to zero.
        Assert.Equal(0, (int)Manager.currentPickupsCount.damage);
        Assert.True(PowerUpUI.Instance.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal("Damage up", PowerUpUI.Instance.Get<GlitchText>("glitchText").GetComponentInChildren<Text>().text);
        // 15 s is longer than the power-up lasts, so both the state and its UI reset.
        Engine.Run(15f);
        Assert.Equal(CurrentPowerUp.none, me.tankController.weaponsController.PowerUpState());
        Assert.False(PowerUpUI.Instance.transform.GetChild(0).gameObject.activeSelf);
        Scene.NoExceptions();
    }

    [Fact]
    public void AHelicopterTakesThePickupBelowIt()
    {
        // Catalogue vehicle 2 is a sky type, as the next assert checks; the drop lands below it
        // and is still taken.
        vehicle = 2;
        Battle(0);
        Assert.Equal(VehicleType.sky, Scene.Me.tankController.vehicleType);
        Assert.False(Drop(PickUpList.money, Scene.Me).gameObject.activeSelf);
        Scene.NoExceptions();
    }

    [Fact]
    public void EachPickupGivesItsEffectOnceAndOnlyTheOwnPlayerCountsCurrencies()
    {
        Battle(1);
        NetworkTank me = Scene.Me;
        NetworkTank bot = NpcMatch.Bot(0);
        // CashCounter.cash is static, so gains are measured from this snapshot.
        int cash = CashCounter.cash;

        Drop(PickUpList.money, me);
        Drop(PickUpList.diamond, me);
        Drop(PickUpList.fuel, me);
        Drop(PickUpList.vip, me);
        // One money pickup is worth 100.
        Assert.Equal(cash + 100, (int)CashCounter.cash);
        Assert.Equal(1, (int)DiamondCounter.diamond);
        Assert.Equal(1, (int)FuelCounter.Instance.Get<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>("count"));
        Assert.Equal(1, (int)VipCounter.Instance.Get<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>("count"));
        Assert.Equal((1, 1, 1), ((int)PickupsManager.diamondCount, (int)PickupsManager.fuelCount, (int)PickupsManager.vipCount));

        // A bot's diamond counts for the drop limit but not on this player's counter.
        Drop(PickUpList.diamond, bot);
        // diamondCount rises for any vehicle, while DiamondCounter counts only the own player's.
        Assert.Equal(2, (int)PickupsManager.diamondCount);
        Assert.Equal(1, (int)DiamondCounter.diamond);

        // -50 takes half of max hp, with the bot as shooter.
        NpcMatch.Hit(me, -50, bot.MyId());
        Engine.Step();
        int hp = me.hp;
        Drop(PickUpList.medkit, me);
        // A medkit heals 250, capped at max hp: with playerHp 400 and hp 200 the result is
        // min(450, 400) = 400.
        Assert.Equal(Mathf.Min(hp + 250, me.playerHp), (int)me.hp);
        Drop(PickUpList.shieldMulti, me);
        Drop(PickUpList.playerSpeedMulti, me);
        // Shield pickups scale by 2.5 and speed pickups by 1.5 over the player's base values.
        Assert.Equal(2.5f * me.playerShieldMulti, me.tankController.shieldMulti, 4);
        Assert.Equal(1.5f * me.playerSpeedMulti, me.tankController.Get<float>("speedMulti"), 4);

        // A late report of a taken pickup gives nothing, at once or after its id went to a new pickup
        // of its type at its place, not yet due; a dead vehicle takes nothing.
        object[] report = PhotonNetwork.sentRpcs.First(r => r.methodName == "PickUp" && (byte)r.args[1] == (byte)PickUpList.money).args;
        // Replays the first money report; its args are id, type and position, and the pickup is
        // already gone, so it pays nothing.
        PhotonNetwork.ReceiveRpc(me.photonView, "PickUp", report);
        // Re-adding money at the reported place, 5 s ahead, reuses the same id, as the next line
        // asserts.
        Manager.AddPickup(PickUpList.money, (Vector3)report[2], RoomTime + 5f);
        Assert.Equal(report[0], Pickups.Single(x => x.gameObject.activeSelf).id);
        // A replay now hits a pickup that is not due yet, so it stays active and cash does not
        // change.
        PhotonNetwork.ReceiveRpc(me.photonView, "PickUp", report);
        Assert.True(Pickups.Single(x => x.id == (short)report[0]).gameObject.activeSelf);
        Assert.Equal(cash + 100, (int)CashCounter.cash);
        // -300 is three times max hp, enough to kill.
        NpcMatch.Hit(me, -300, bot.MyId());
        Engine.Step();
        Assert.True(me.dead);
        // A dead vehicle never reports the pickup it touches.
        Assert.False(Drop(PickUpList.money, me).Get<bool>("reported"));
        Assert.Equal(cash + 100, (int)CashCounter.cash);
        Scene.NoExceptions();
    }

    [Fact]
    public void ALateJoinerGetsThePickupsAndTheirPointsAndHandsThemOnAsMaster()
    {
        // Two empty points exist but spawn nothing, so every pickup here comes from the RPC.
        PickupSpawnPoint[] points = Battle(0, new PickUpList[0], new PickUpList[0]);
        PhotonPlayer host = PhotonNetwork.AddRemotePlayer("Host");
        // A remote master makes this client a late joiner that only receives state.
        PhotonNetwork.SetMasterClient(host);
        Engine.Step();
        Assert.Empty(Pickups);

        // The data holds ids, active flags, types, x, z and enable times, then diamond, vip and
        // fuel counts; id 0 is ready at (-10, 10), id 1 waits 30 s at (0, 10), and id 2 is
        // inactive.
        float later = RoomTime + 30f;
        var data = new object[]
        {
            new short[] { 0, 1, 2 }, new[] { true, true, false }, new[] { (byte)PickUpList.damageMulti, (byte)PickUpList.diamond, (byte)PickUpList.money },
            new[] { -10f, 0f, 4f }, new[] { 10f, 10f, 4f }, new[] { 0f, later, 0f }, (byte)2, (byte)1, (byte)0
        };
        // Sent on the manager's own photonView.
        PhotonNetwork.ReceiveRpc(Manager.photonView, "GetPickupsData", data);
        Engine.Step();

        Assert.Equal(3, Pickups.Count);
        Assert.True(Shown(Pickup(0)));
        // The y of 0.5 is added on receipt.
        Assert.Equal(new Vector3(0f, 0.5f, 10f), Pickup(1).transform.position);
        Assert.False(Shown(Pickup(1)));
        Assert.False(Pickup(2).gameObject.activeSelf);
        Assert.Equal(1, (int)Manager.currentPickupsCount.damage);
        Assert.Equal((2, 1, 0), ((int)PickupsManager.diamondCount, (int)PickupsManager.vipCount, (int)PickupsManager.fuelCount));
        // Both points hold a pickup, the timed one with its ring.
        Assert.False(points[0].available);
        Assert.False(points[1].available);
        // With 30 s still to go, the ring has barely begun to fill.
        Assert.InRange(Ring(1), 0.0001f, 0.1f);

        // Mismatched arrays are dropped.
        PhotonNetwork.ReceiveRpc(Manager.photonView, "GetPickupsData", new short[] { 5 }, new bool[0], new byte[1], new float[1], new float[1], new float[1], (byte)0, (byte)0, (byte)0);
        // Five ids with no flags do not match in length, so nothing is added.
        Assert.Equal(3, Pickups.Count);

        // As master it sends the same state to the next joiner (but not to one without a name), and
        // spawns no second pickup on a held point.
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        // A joiner with an empty name is skipped when state is sent.
        PhotonNetwork.AddRemotePlayer("");
        PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob");
        Engine.Run(3f);
        var sent = PhotonNetwork.sentRpcs.Where(r => r.methodName == "GetPickupsData").ToList();
        Assert.Single(sent);
        Assert.Same(bob, sent[0].targetPlayer);
        Assert.Equal(data.Take(2), sent[0].args.Take(2));
        // Only the first two types are compared.
        Assert.Equal(new[] { (byte)PickUpList.damageMulti, (byte)PickUpList.diamond }, ((byte[])sent[0].args[2]).Take(2));
        // The three trailing counts are sent unchanged.
        Assert.Equal(data.Skip(6), sent[0].args.Skip(6));
        Assert.Equal(3, Pickups.Count);
        // Both points are held, so the 5 s spawn timers add nothing.
        Assert.DoesNotContain(PhotonNetwork.sentRpcs, r => r.methodName == "AddPickupInternal");
        Scene.NoExceptions();
    }

    [Fact]
    public void AKilledBotDropsACurrencyThatIsFoundWithinVisionRange()
    {
        // dropChance is static; it is restored in finally so other tests see the original.
        TitleData.DropChance chance = TitleData.dropChance;
        try
        {
            Battle(1);
            // Fuel chance 1 and the others 0 make any drop a fuel drop.
            TitleData.dropChance = new TitleData.DropChance { money = 0f, fuel = 1f, diamond = 0f, maxFuel = 1, maxDiamond = 1, maxVip = 1 };
            NetworkTank bot = NpcMatch.Bot(0), me = Scene.Me;
            // The bot is placed 10 units from the player along x.
            bot.transform.position = new Vector3(-20f, 0f, 20f);
            me.transform.position = new Vector3(-10f, 0f, 20f);
            NpcMatch.Hit(bot, -100, me.MyId());
            Engine.Step();

            PickUpScript drop = Pickups.Single();
            Assert.Equal(PickUpList.fuel, drop.type);
            Assert.Equal(new Vector3(-20f, 0.5f, 20f), drop.transform.position);
            // The drop is 10 away, inside 15, so its position comes back.
            Assert.Equal(drop.transform.position, Manager.GetNearestPickup(me.tankController, 15f, true));
            // Vector3.zero stands for "none found", here because 9 is less than the distance of
            // 10.
            Assert.Equal(Vector3.zero, Manager.GetNearestPickup(me.tankController, 9f));
            Scene.NoExceptions();
        }
        finally
        {
            TitleData.dropChance = chance;
        }
    }

    [Fact]
    public void CurrencyDropsFallToTheNextCurrencyWhenOneIsAtItsLimit()
    {
        TitleData.DropChance chance = TitleData.dropChance;
        try
        {
            TitleData.dropChance = new TitleData.DropChance { money = 0f, fuel = 1f, diamond = 0f, maxFuel = 1, maxDiamond = 1, maxVip = 1 };
            // Chained assignment clears all three static counts before the fallback checks.
            PickupsManager.fuelCount = PickupsManager.diamondCount = PickupsManager.vipCount = 0;
            // With every limit at 1, the order runs fuel, then diamond, then vip, and finally
            // money once all three are full.
            Assert.Equal(PickUpList.fuel, PickupsManager.CurrencyDrop);
            PickupsManager.fuelCount = 1;
            Assert.Equal(PickUpList.diamond, PickupsManager.CurrencyDrop);
            PickupsManager.diamondCount = 1;
            Assert.Equal(PickUpList.vip, PickupsManager.CurrencyDrop);
            PickupsManager.vipCount = 1;
            Assert.Equal(PickUpList.money, PickupsManager.CurrencyDrop);
        }
        finally
        {
            TitleData.dropChance = chance;
        }
    }

    [Fact]
    public void BotsSeeThePickupsTheirVehicleCanReachAndTheSpawnPointRightUnderAPosition()
    {
        PickupSpawnPoint[] points = Battle(0, new PickUpList[0], new PickUpList[0]);
        TankController tank = Scene.Me.tankController;
        // From x = 16 the medkit at 21.5 is 5.5 away and the money at 10 is 6 away, yet a land
        // vehicle gets the money.
        tank.transform.position = new Vector3(16f, 0f, 0f);
        Manager.AddPickup(PickUpList.medkit, new Vector3(21.5f, 0f, 0f));
        Manager.AddPickup(PickUpList.money, new Vector3(10f, 0f, 0f));
        Vector3 water = new Vector3(21.5f, 0.5f, 0f), land = new Vector3(10f, 0.5f, 0f);

        Assert.Equal(land, Manager.GetNearestPickup(tank, 30f));
        tank.vehicleType = VehicleType.water;
        Assert.Equal(water, Manager.GetNearestPickup(tank, 30f));
        // With the third argument true, the water vehicle finds nothing.
        Assert.Equal(Vector3.zero, Manager.GetNearestPickup(tank, 30f, true));
        tank.vehicleType = VehicleType.sky;
        Assert.Equal(water, Manager.GetNearestPickup(tank, 30f));
        // One money pickup already reaches the money limit.
        Assert.False(Manager.IsPickUpAvailable(PickUpList.money));

        // Height is ignored: (0.2, 7, 10.2) is about 0.28 from point 1 horizontally and matches,
        // while (0.3, 0, 10.3) at about 0.42 gets nothing.
        Assert.Same(points[1], Manager.GetClosestSpawnPoint(new Vector3(0.2f, 7f, 10.2f)));
        Assert.Null(Manager.GetClosestSpawnPoint(new Vector3(0.3f, 0f, 10.3f)));
        Scene.NoExceptions();
    }

    [Fact]
    public void TheModifierTableTakesEachEntryByNameAndAPickupUsesIt()
    {
        // A copy of the static table; finally clears and refills the same dictionary instance.
        var saved = new Dictionary<PickUpList, PickUpData>(PickUps.pickups);
        try
        {
            // Entries are keyed by enum name, each with a mod and a time in seconds.
            PickUps.Set("{\"medkit\":{\"mod\":100,\"time\":0},\"damageMulti\":{\"mod\":2,\"time\":8},\"shieldMulti\":{\"mod\":3,\"time\":9}," +
                        "\"playerSpeedMulti\":{\"mod\":1.25,\"time\":10},\"bulletDelayMulti\":{\"mod\":0.25,\"time\":11}}");
            Assert.Equal(5, PickUps.pickups.Count);
            Assert.Equal((100f, 0f), (PickUps.pickups[PickUpList.medkit].mod, PickUps.pickups[PickUpList.medkit].time));
            Assert.Equal((2f, 8f), (PickUps.pickups[PickUpList.damageMulti].mod, PickUps.pickups[PickUpList.damageMulti].time));
            Assert.Equal((3f, 9f), (PickUps.pickups[PickUpList.shieldMulti].mod, PickUps.pickups[PickUpList.shieldMulti].time));
            Assert.Equal((1.25f, 10f), (PickUps.pickups[PickUpList.playerSpeedMulti].mod, PickUps.pickups[PickUpList.playerSpeedMulti].time));
            Assert.Equal((0.25f, 11f), (PickUps.pickups[PickUpList.bulletDelayMulti].mod, PickUps.pickups[PickUpList.bulletDelayMulti].time));

            Battle(0);
            NetworkTank me = Scene.Me;
            Drop(PickUpList.bulletDelayMulti, me);
            // bulletDelayMulti scales the base delay by its mod of 0.25.
            Assert.Equal(0.25f * me.playerDelayMulti, me.tankController.weaponsController.bulletDelayMod, 4);
            // After its 11 s time, the delay returns to the player's base.
            Engine.Run(11f);
            Assert.Equal(me.playerDelayMulti, me.tankController.weaponsController.bulletDelayMod, 4);
            Scene.NoExceptions();
        }
        finally
        {
            PickUps.pickups.Clear();
            foreach (var e in saved) PickUps.pickups.Add(e.Key, e.Value);
        }
    }
}

/*
 * Plays the harbor battle scene over the Photon loopback with simulated touches, axes and buttons.
 * It checks driving, vehicle-type changes, trails, the touch joystick, loadouts and stats,
 * auto-aim, each weapon's shots and damage, power-ups, death, revive and bridge shoot layers. Each
 * test builds the match with Me, which spawns the player's catalogue vehicle, and adds opponents
 * with Enemy as remote players. Input is set first, frames are advanced with Engine.Step or
 * Engine.Run, and only then are results asserted. Every test ends with Scene.NoExceptions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Driving and the weapons, in the example's battle scene on the Photon loopback.</summary>
public class WeaponTests
{
    /// <summary>
    /// Runs before every test, since xUnit builds a new instance for each one.
    /// </summary>
    public WeaponTests()
    {
        Scene.Fresh("map_harbor");
    }

    /// <summary>The match with the player in catalogue vehicle <paramref name="vehicle"/>, placed at pos facing +z.</summary>
    static NetworkTank Me(int vehicle, Vector3 pos = default(Vector3))
    {
        // The profile's vehicle is set after the scene is built and before the 1.5 seconds of
        // frames that bring the match up. Scene.Me is read only after those frames.
        Engine.BuildScene(() => BattleScene.Build("map_harbor"));
        MyProfile.Instance.profile.activeVehicle = (uint)vehicle;
        Engine.Run(1.5f);
        NetworkTank me = Scene.Me;
        // Position and rotation are forced after the spawn, and one Step lets the frame see them.
        // With the default pos the tank stands at the origin facing +z, which the driving and aim
        // tests measure from.
        me.transform.position = pos;
        me.transform.rotation = Quaternion.identity;
        Engine.Step();
        return me;
    }

    /// <summary>
    /// The controller holds the active weapon and the shoot layers that the tests read.
    /// </summary>
    static WeaponsController Weapons(NetworkTank t) { return t.tankController.weaponsController; }

    /// <summary>A remote player's vehicle standing at pos (revived there, as its owner does).</summary>
    static NetworkTank Enemy(Vector3 pos, int vehicle = 0)
    {
        // Each call adds another remote player, named with the current player count as a suffix,
        // so a test can call Enemy several times.
        PhotonPlayer p = PhotonNetwork.AddRemotePlayer("Enemy" + PhotonNetwork.playerList.Length);
        // Uses the same spawn-data layout as the player's, with the catalogue index in the sixth
        // slot. The prefab name is that vehicle's type.
        object[] data = { "US", false, (byte)0, (byte)0, (byte)0, (byte)vehicle, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 };
        string prefab = Catalog.Instance.GetVehicleType(vehicle).ToString();
        NetworkTank t = PhotonNetwork.InstantiateRemote(p, prefab, pos, Quaternion.identity, data).GetComponent<NetworkTank>();
        // One frame passes before the Revive RPC arrives, which places the vehicle at pos as its
        // owner would.
        Engine.Step();
        PhotonNetwork.ReceiveRpc(t.photonView, "Revive", pos, false);
        return t;
    }

    static void Switch()
    {
        // Invokes the button's onClick directly, then steps once so the switch shows in the
        // asserts.
        WeaponButtons.Instance.Get<UnityEngine.UI.Button>("switchBtn").onClick.Invoke();
        Engine.Step();
    }

    static void Touch(int finger, TouchPhase phase, float x, float y)
    {
        // Replaces the whole touch set with this one finger. A later Input.SetTouches() with no
        // arguments leaves no touches at all.
        Input.SetTouches(new Touch { fingerId = finger, phase = phase, position = new Vector2(x, y) });
        Engine.Step();
    }

    // ---- driving and input ----

    [Fact]
    public void LeftStickAndKeyboardDriveTheTankWhichLeavesItsTerrainTrailAndDipsWhenItFires()
    {
        // Finger 0 starts at (200, 200) and drags 111 pixels up. Over one second the tank should
        // go more than 2 units along +z while x stays 0 to two decimals.
        NetworkTank me = Me(0);
        Touch(0, TouchPhase.Began, 200f, 200f);
        Touch(0, TouchPhase.Moved, 200f, 311f);
        Engine.Run(1f);
        Assert.True(me.transform.position.z > 2f);
        Assert.Equal(0f, me.transform.position.x, 2);
        // Touches are cleared before the keyboard takes over. One second of Horizontal at 1 should
        // turn the tank to 90 degrees and carry it past x = 1.
        Input.SetTouches();
        Input.SetAxis("Horizontal", 1f);
        Engine.Run(1f);
        Input.SetAxis("Horizontal", 0f);
        Assert.Equal(90f, me.transform.eulerAngles.y, 1);
        Assert.True(me.transform.position.x > 1f);

        TrailsList trails = me.GetComponentInChildren<TrailsList>();
        // The private trails array is read through Get. On grass only the grass entry's trail
        // object is live, and every other entry's m_trail should be null.
        Trails[] list = trails.Get<Trails[]>("trails");
        Assert.True(list.Single(t => t.type == TerrainType.grass).m_trail.activeSelf);
        Assert.All(list.Where(t => t.type != TerrainType.grass), t => Assert.Null(t.m_trail));

        Transform front = me.transform.Find("SnapFront"), rear = me.transform.Find("SnapLeft");
        // After switching and firing, two frames in, the point held in rear should be below -0.5
        // while front stays above -0.1. Half a second later rear should be back within 0.06 of
        // zero.
        Switch();
        Input.SetButtonDown("Fire3");
        Engine.Step();
        Engine.Step();
        Assert.True(rear.localPosition.y < -0.5f);
        Assert.True(front.localPosition.y > -0.1f);
        Engine.Run(0.5f);
        Assert.True(Mathf.Abs(rear.localPosition.y) <= 0.06f);
        Scene.NoExceptions();
    }

    [Fact]
    public void AmphibianEnteringWaterBecomesABoatWithWaterTrailAndShootLayers()
    {
        // Vehicle 3 is placed at (21.5, 0, -10), the water spot the shield test also uses. Within
        // half a second it should be a water vehicle on layer 15, with the water shoot mask and
        // the water trail's first emitter on.
        NetworkTank me = Me(3, new Vector3(21.5f, 0f, -10f));
        Engine.Run(0.5f);
        Assert.Equal(VehicleType.water, me.tankController.vehicleType);
        Assert.Equal(15, me.gameObject.layer);
        Assert.Equal(GameParams.Instance.waterShootMask.value, Weapons(me).weaponShootLayers.value);
        Trails[] list = me.GetComponentInChildren<TrailsList>().Get<Trails[]>("trails");
        Assert.True(list.Single(t => t.type == TerrainType.water).pe[0].enabled);
        // Exactly one ChangeVehicleType goes out over the half second, even though the vehicle
        // stays in the water the whole time.
        Assert.Equal(1, Scene.Sent("ChangeVehicleType"));
        Scene.NoExceptions();
    }

    [Fact]
    public void AHelicopterLeavesTheMapsSkyTrailOverLandAndTheWaterTrailOverWater()
    {
        NetworkTank me = Me(2);
        Trails[] list = me.GetComponentInChildren<TrailsList>().Get<Trails[]>("trails");
        // Over land, the trail for the map's sky terrain type is the one emitting.
        Assert.True(list.Single(t => t.type == MapSettings.Instance.terrainTypeSky).pe[0].enabled);
        // From its spawn by the river out over the water.
        me.transform.position = MapSettings.Instance.heliSpawn[1].position + new Vector3(6.5f, 0f, 8f);
        Engine.Run(1f);
        // After a second over water, the water trail emits and the sky trail's first emitter is
        // off.
        Assert.True(list.Single(t => t.type == TerrainType.water).pe[0].enabled);
        Assert.False(list.Single(t => t.type == MapSettings.Instance.terrainTypeSky).pe[0].enabled);
        Scene.NoExceptions();
    }

    [Fact]
    public void RightStickAimsAndFiresOnReleaseWhileATapGivesItsPositionForOneFrameUnlessOverUI()
    {
        Me(0);
        // The right stick is touched 200 pixels in from the right edge. A 50-pixel drag to the
        // right should read as 0.45 on rightAxis.x.
        float rx = Screen.width - 200f;
        Touch(1, TouchPhase.Began, rx, 200f);
        Touch(1, TouchPhase.Moved, rx + 50f, 200f);
        Assert.Equal(0.45f, TouchJoystick.rightAxis.x, 3);
        // Release sets fire and zeroes the axis in the same frame. Fire lasts only that frame and
        // is false once the touches are cleared and a frame passes.
        Touch(1, TouchPhase.Ended, rx + 50f, 200f);
        Assert.True(TouchJoystick.fire);
        Assert.Equal(Vector3.zero, TouchJoystick.rightAxis);
        Input.SetTouches();
        Engine.Step();
        Assert.False(TouchJoystick.fire);

        // A tap with a new finger at (700, 500) gives touchPos at once. On release it gives
        // touchFire and a touchDelta of (60, 0, 140), and touchPos is zero again one frame later.
        Touch(2, TouchPhase.Began, 700f, 500f);
        Assert.Equal(new Vector2(700f, 500f), TouchJoystick.touchPos);
        Touch(2, TouchPhase.Ended, 700f, 500f);
        Assert.True(TouchJoystick.touchFire);
        Assert.Equal(new Vector3(60f, 0f, 140f), TouchJoystick.touchDelta);
        Input.SetTouches();
        Engine.Step();
        Assert.Equal(Vector2.zero, TouchJoystick.touchPos);

        // With the pointer reported over a UI object, the same tap gives neither touchFire nor a
        // touchPos.
        EventSystem.pointerOverGameObject = true;
        Touch(3, TouchPhase.Began, 700f, 500f);
        Touch(3, TouchPhase.Ended, 700f, 500f);
        Assert.False(TouchJoystick.touchFire);
        Assert.Equal(Vector2.zero, TouchJoystick.touchPos);
        Scene.NoExceptions();
    }

    // ---- loadout, switch, stats, aim ----

    [Fact]
    public void LoadoutComesFromTheCatalogAndTheSwitchButtonTogglesTheWeaponsOnEveryClient()
    {
        // Catalogue vehicle 4 carries exactly two WeaponBase components: the flak cannon as a
        // MachineGunWeapon first and the missile second. The first one is active on spawn.
        NetworkTank me = Me(4);
        WeaponsController wc = Weapons(me);
        WeaponBase[] w = me.GetComponents<WeaponBase>();
        Assert.Equal(2, w.Length);
        MachineGunWeapon flak = Assert.IsType<MachineGunWeapon>(w[0]);
        MissileWeapon missile = Assert.IsType<MissileWeapon>(w[1]);
        Assert.Equal((WeaponType.flakCannon, WeaponType.missile), (flak.type, missile.type));
        Assert.Same(flak, wc.activeWeapon);
        InGameVehicleData ig = me.GetComponentInChildren<InGameVehicleData>();
        // The weapons take their turret and spawn points from the InGameVehicleData child. The
        // machine-gun collision object hangs under the flak turret.
        Assert.Same(ig.primaryWeapon.turret, flak.turret);
        Assert.Same(ig.secondaryWeapon.bulletSpawnPoint, missile.bulletSpawnPoint);
        Assert.Same(flak.turret, flak.GetComponentInChildren<MachineGunCollision>().transform.parent);
        Assert.Equal(GameParams.Instance.groundShootMask.value, wc.weaponShootLayers.value);
        Assert.Same(wc, WeaponIndicator.Instance.weaponController);
        Assert.Equal((4, 6), (MyProfile.epValues.primary_weapon, MyProfile.epValues.secondary_weapon));
        Assert.True(MissileAim.Instance.Get<GameObject>("normal").activeSelf);
        // The missile's burst must equal WeaponsData's missile setting for this tank's stats.
        Assert.Equal(WeaponsData.Instance.GetSetting(WeaponType.missile, me.tankController.stats).burst, missile.weapon.burst);

        // Switching to the missile deactivates the flak and shows the tap-on-screen hint.
        // Switching back hides the hint again.
        Switch();
        Assert.Same(missile, wc.activeWeapon);
        Assert.False(flak.active);
        Assert.True(CanvasScript.Instance.tapOnScreen.activeSelf);
        Switch();
        Assert.Same(flak, wc.activeWeapon);
        Assert.False(CanvasScript.Instance.tapOnScreen.activeSelf);

        // A remote vehicle 5 starts with a ShieldWeapon and the water mask. A ChangeWeapon RPC
        // from its owner moves it to a light cannon, so switches reach other clients by RPC.
        NetworkTank enemy = Enemy(new Vector3(0f, 0f, 20f), 5);
        Assert.IsType<ShieldWeapon>(Weapons(enemy).activeWeapon);
        Assert.Equal(GameParams.Instance.waterShootMask.value, Weapons(enemy).weaponShootLayers.value);
        PhotonNetwork.ReceiveRpc(enemy.photonView, "ChangeWeapon");
        Assert.Equal(WeaponType.lightCannon, Weapons(enemy).activeWeapon.type);
        Scene.NoExceptions();
    }

    [Fact]
    public void WeaponStatsScaleDamageByAttackAndReadCurvesAtFireSpeedOverItsMaximum()
    {
        Me(0);
        // With attack 10 and fire speed 15, the MMG should give damage 3.5, burst 25, delay 0.095,
        // wait 1.45 and speed 45. These are fixed expected values and are not recomputed here.
        UIStats stats = new UIStats { attack = 10f, fireSpeed = 15f };
        WeaponSettings mmg = WeaponsData.Instance.GetSetting(WeaponType.MMG, stats);
        Assert.Equal(3.5f, (float)mmg.damage, 3);
        Assert.Equal(25, (int)mmg.burst);
        Assert.Equal(0.095f, (float)mmg.delay, 3);
        Assert.Equal(1.45f, (float)mmg.wait, 3);
        Assert.Equal(45f, (float)mmg.speed);

        // For (WeaponType)50, damage, burst and wait come back as zero and no exception is raised.
        WeaponSettings unknown = WeaponsData.Instance.GetSetting((WeaponType)50, stats);
        Assert.Equal((0f, 0, 0f), ((float)unknown.damage, (int)unknown.burst, (float)unknown.wait));
        Scene.NoExceptions();
    }

    [Fact]
    public void RightStickTurnsTheTurretAndAutoAimTakesTheNearestVisibleEnemyInItsCone()
    {
        NetworkTank me = Me(0);
        WeaponBase mg = Weapons(me).activeWeapon;
        // Horizontal2 at 1 for 0.2 seconds turns the machine-gun turret to 90 degrees and sets
        // aiming. Aiming drops one frame after the axis returns to zero.
        Input.SetAxis("Horizontal2", 1f);
        Engine.Run(0.2f);
        Input.SetAxis("Horizontal2", 0f);
        Assert.Equal(90f, mg.turret.eulerAngles.y, 1);
        Assert.True(mg.aiming);
        Engine.Step();
        Assert.False(mg.aiming);

        Switch();
        WeaponBase cannon = Weapons(me).activeWeapon;
        cannon.turret.rotation = Quaternion.identity;
        // Of enemies at (2, 0, 20), (-1, 0, 10), (6, 0, 6) and (0, 0, -5), auto-aim must pick (-1,
        // 0, 10), about 10 away. It must pass over (6, 0, 6), about 8.5 away, and the one behind,
        // so those two count as outside the cone.
        Enemy(new Vector3(2f, 0f, 20f));
        Enemy(new Vector3(-1f, 0f, 10f));
        Enemy(new Vector3(6f, 0f, 6f));
        Enemy(new Vector3(0f, 0f, -5f));
        Vector3 t = cannon.turret.position;
        Assert.Equal(Quaternion.LookRotation(new Vector3(-1f - t.x, 0f, 10f - t.z)).eulerAngles.y, cannon.AutoAimAngle(), 1);

        // With the turret near the origin, a unit box at (-0.5, 0.5, 5) spans x from -1 to 0. It
        // blocks the line to (-1, 10), which is near x -0.5 at z 5, but not the line to (2, 20),
        // which is near x 0.5 there.
        BoxCollider wall = Scene.Add<BoxCollider>("Wall");
        wall.transform.position = new Vector3(-0.5f, 0.5f, 5f);
        Engine.Step();
        Assert.Equal(Quaternion.LookRotation(new Vector3(2f - t.x, 0f, 20f - t.z)).eulerAngles.y, cannon.AutoAimAngle(), 1);
        // Widened to 10 across at x = 0, the wall covers both lines, and with no visible enemy
        // AutoAimAngle gives 0.
        wall.transform.position = new Vector3(0f, 0.5f, 5f);
        wall.size = new Vector3(10f, 1f, 1f);
        Engine.Step();
        Assert.Equal(0f, cannon.AutoAimAngle(), 1);
        Scene.NoExceptions();
    }

    // ---- the weapons ----

    [Fact]
    public void CannonShellFlysToTheEnemyDamagesItAndGoesBackToThePool()
    {
        NetworkTank me = Me(0);
        NetworkTank enemy = Enemy(new Vector3(0f, 0f, 8f));
        Switch();
        Assert.IsType<CannonWeapon>(Weapons(me).activeWeapon);

        // One shot at an enemy 8 units ahead. Within half a second one CannonShoot is sent, the
        // enemy loses 2 * 20 = 40 hp, the shot counter reads 1 and the secondary bar is cooling
        // down.
        Input.SetButtonDown("Fire3");
        Engine.Run(0.5f);
        Assert.Equal(1, Scene.Sent("CannonShoot"));
        Assert.Equal(enemy.playerHp - 2 * 20, (int)enemy.hp);
        Assert.Equal(1, (int)MyProfile.Instance.inGameData.shot);
        Assert.True(WeaponButtons.Instance.secondayCoolDownBar.coolingDown);
        Assert.False(Weapons(me).activeWeapon.canShoot);
        Engine.Run(3f);
        // FindObjectsOfType returns only active objects, so an empty result means every shell was
        // switched off. The cannon can also shoot again.
        Assert.Empty(Object.FindObjectsOfType<BulletScript>());
        Assert.True(Weapons(me).activeWeapon.canShoot);
        Scene.NoExceptions();
    }

    [Fact]
    public void MachineGunParticlesDamageTheEnemyInPowerUpColourAndTheBurstEmptiesTheBar()
    {
        NetworkTank me = Me(0);
        NetworkTank enemy = Enemy(new Vector3(0f, 0f, 8f));
        // DamageBoostPicked is called directly, with no pickup, and the particles are then
        // expected in the bulletDamage colour.
        Weapons(me).DamageBoostPicked();
        // Holding Vertical2 fires for a second with a single MachineGunShoot send. After release,
        // two frames pass before one StopMachineGun send and emission turning off.
        Input.SetAxis("Vertical2", 1f);
        Engine.Run(1f);
        Assert.Equal(1, Scene.Sent("MachineGunShoot"));
        Assert.True(enemy.hp < enemy.playerHp);
        Assert.Equal(ColorManager.Instance.bulletDamage, me.GetComponentInChildren<MachineGunCollision>().pSystem.main.startColor.color);
        Assert.True(WeaponButtons.Instance.primaryCoolDownBar.GetComponent<UnityEngine.UI.Image>().fillAmount < 1f);
        Input.SetAxis("Vertical2", 0f);
        Engine.Step();
        Engine.Step();
        Assert.Equal(1, Scene.Sent("StopMachineGun"));
        Assert.False(me.GetComponentInChildren<MachineGunCollision>().pSystemEmission.enabled);
        Scene.NoExceptions();
    }

    [Fact]
    public void MissileTapShowsTheMarkerAndTheBarrageLandsAroundTheAimPoint()
    {
        NetworkTank me = Me(4);
        Switch();
        // The tap lands 40 pixels above the screen centre, and the MissileAim marker shows while
        // it is held. Two frames after release one MissileShoot is sent and the hint hides.
        Touch(5, TouchPhase.Began, Screen.width / 2f, Screen.height / 2f + 40f);
        Assert.True(MissileAim.Instance.gameObject.activeSelf);
        Touch(5, TouchPhase.Ended, Screen.width / 2f, Screen.height / 2f + 40f);
        Input.SetTouches();
        Engine.Step();
        Engine.Step();
        Assert.Equal(1, Scene.Sent("MissileShoot"));
        Assert.False(CanvasScript.Instance.tapOnScreen.activeSelf);
        // The aim is read from the RPC's first argument as a Vector2 of x and z. The enemy is
        // placed there after the shot.
        Vector2 aim = (Vector2)PhotonNetwork.sentRpcs.First(r => r.methodName == "MissileShoot").args[0];
        NetworkTank enemy = Enemy(new Vector3(aim.x, 0f, aim.y));
        Engine.Run(1f);
        Vector3[] targets = Object.FindObjectsOfType<MissileScript>().Select(m => m.target).ToArray();
        Assert.Equal((int)Weapons(me).activeWeapon.weapon.burst, targets.Length);
        // Each target lies within 3 units of the aim on both axes.
        Assert.All(targets, t => Assert.True(Mathf.Abs(t.x - aim.x) <= 3f && Mathf.Abs(t.z - aim.y) <= 3f));
        // Each lands up to maxError off the aim, not all at one distance from it.
        float[] off = targets.Select(t => (new Vector2(t.x, t.z) - aim).magnitude).ToArray();
        Assert.True(off.Max() - off.Min() > 0.5f);
        Engine.Run(2f);
        Assert.True(enemy.hp < enemy.playerHp);
        Scene.NoExceptions();
    }

    [Fact]
    public void HomingMissileSteersOntoTheEnemyInItsConeOrExpiresAfterFiveSeconds()
    {
        NetworkTank me = Me(2);
        Switch();
        NetworkTank enemy = Enemy(new Vector3(3f, 0f, 12f));
        // minError is set to 6 before firing, and the spawned missile's private steering should
        // then read 6.
        Weapons(me).activeWeapon.weapon.minError = 6f;
        Input.SetButtonDown("Fire3");
        Engine.Step();
        Engine.Step();
        HomingMissile m = Object.FindObjectsOfType<HomingMissile>().Single();
        // The enemy at (3, 0, 12) is ahead, so the missile locks onto it and takes 38 hp within
        // 1.5 seconds.
        Assert.Same(enemy.transform, m.target);
        Assert.Equal(6f, m.Get<float>("steering"), 1);
        Engine.Run(1.5f);
        Assert.Equal(enemy.playerHp - 38, (int)enemy.hp);

        // Facing -z with no enemy ahead, the next missile fired after 3 seconds has no target. It
        // is still enabled at 4.8 seconds and disabled by 5.1.
        me.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Engine.Run(3f);
        Input.SetButtonDown("Fire3");
        Engine.Step();
        Engine.Step();
        // Filtering on enabled picks the new missile out of any earlier ones that are found.
        m = Object.FindObjectsOfType<HomingMissile>().Single(h => h.enabled);
        Assert.Null(m.target);
        Engine.Run(4.8f);
        Assert.True(m.enabled);
        Engine.Run(0.3f);
        Assert.False(m.enabled);
        Scene.NoExceptions();
    }

    [Theory]
    [InlineData(0, 32)]
    [InlineData(2, 60)]
    public void ATankShellAndAHelicoptersHomingMissileReachABoatOnTheWater(int vehicle, int damage)
    {
        // From (12, 0, 8) facing +x, the boat at (21.5, 0, 8) is straight ahead on the water.
        // Vehicle 0 should take 32 hp off it and vehicle 2 should take 60, each within a second.
        NetworkTank me = Me(vehicle, new Vector3(12f, 0f, 8f));
        me.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        NetworkTank boat = Enemy(new Vector3(21.5f, 0f, 8f), 1);
        Switch();
        Input.SetButtonDown("Fire3");
        Engine.Run(1f);
        Assert.Equal(boat.playerHp - damage, (int)boat.hp);
        Scene.NoExceptions();
    }

    [Fact]
    public void AShellFiredUnderTheBridgeFliesOnToABoatBeyondIt()
    {
        // Vehicle 5 at (21.5, 0, 0) counts as under the bridge, yet its shot still reaches the
        // boat at z 12 and takes 2 * 28 = 56 hp.
        NetworkTank me = Me(5, new Vector3(21.5f, 0f, 0f));
        NetworkTank boat = Enemy(new Vector3(21.5f, 0f, 12f), 1);
        Assert.True(me.tankController.underBridge);
        Switch();
        Input.SetButtonDown("Fire3");
        Engine.Run(1f);
        Assert.Equal(boat.playerHp - 2 * 28, (int)boat.hp);
        Scene.NoExceptions();
    }

    [Fact]
    public void GrenadeBurstArcsIntoTheEnemyEachHittingDirectlyThenBlasting()
    {
        NetworkTank me = Me(3);
        Switch();
        NetworkTank enemy = Enemy(new Vector3(0f, 0f, 6f));
        Input.SetButtonDown("Fire3");
        // The whole burst spawns on the first frame. After 0.2 seconds the first grenade is above
        // 1 unit, and by 0.7 seconds all of them have exploded.
        Engine.Step();
        GrenadeScript[] g = Object.FindObjectsOfType<GrenadeScript>();
        Assert.Equal((int)Weapons(me).activeWeapon.weapon.burst, g.Length);
        Engine.Run(0.2f);
        Assert.True(g[0].transform.position.y > 1f);
        Engine.Run(0.5f);
        Assert.All(g, x => Assert.True(x.exploded));
        // Each grenade takes 31 plus 26, which is 57 hp, so a burst of 3 would take 171.
        Assert.Equal(enemy.playerHp - (31 + 26) * g.Length, (int)enemy.hp);
        Assert.Equal(1, Scene.Sent("GrenadeShoot"));
        Scene.NoExceptions();
    }

    [Fact]
    public void AnotherPlayersGrenadeShowsItsBlastHereWhereItHitsABarrel()
    {
        Me(0, new Vector3(-20f, 0f, -20f));
        Transform barrel = GamePool.Instance.barrels[0].transform;
        NetworkTank enemy = Enemy(barrel.position + new Vector3(0f, 0f, -3f), 3);
        // The RPC from the remote vehicle 3 makes a grenade that is not isMine. It must still
        // explode within a second and land within 1.5 units of the barrel 3 units in front of the
        // enemy.
        PhotonNetwork.ReceiveRpc(enemy.photonView, "GrenadeShoot", 0f, (byte)enemy.MyId());
        GrenadeScript g = Object.FindObjectsOfType<GrenadeScript>().First();
        Assert.False(g.isMine);
        Scene.RunUntil(() => g.exploded, 1f);
        Assert.True(g.exploded);
        Assert.InRange((g.transform.position - barrel.position).magnitude, 0f, 1.5f);
        Scene.NoExceptions();
    }

    [Fact]
    public void ShieldDashCarriesTheBoatAndHitsEachTankOncePerDash()
    {
        // Both vehicles are type 5 on the water, 5 units apart along z. One dash carries the
        // player past z = -4, takes 28 hp once, and leaves the controller enabled.
        NetworkTank me = Me(5, new Vector3(21.5f, 0f, -10f));
        NetworkTank enemy = Enemy(new Vector3(21.5f, 0f, -5f), 5);
        Input.SetButtonDown("Fire3");
        Engine.Run(1f);
        Assert.Equal(1, Scene.Sent("ShieldDash"));
        Assert.True(me.transform.position.z > -4f);
        Assert.Equal(enemy.playerHp - 28, (int)enemy.hp);
        Assert.True(me.tankController.enabled);
        Assert.True(WeaponButtons.Instance.primaryCoolDownBar.coolingDown);
        // The effect is found by its ShieldHit name prefix among the active particle systems.
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("ShieldHit"));
        // The hit effect switches itself off, back to its pool.
        Engine.Run(2f);
        Assert.DoesNotContain(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("ShieldHit"));
        Scene.NoExceptions();
    }

    // ---- power-ups, HUD effects, death and bridges ----

    [Fact]
    public void DamageAndHastePickupsRaiseTheWeaponsShowTheirSlotsAndWearOff()
    {
        NetworkTank me = Me(0);
        WeaponsController wc = Weapons(me);
        // Pickups are dropped on the tank itself. Haste sets bulletDelayMod to 0.5, and the damage
        // pickup that follows makes damage the current state with damageMultiMod at 1.5.
        PickupsManager.Instance.AddPickup(PickUpList.bulletDelayMulti, me.transform.position);
        Engine.Run(0.2f);
        Assert.Equal(CurrentPowerUp.haste, wc.PowerUpState());
        Assert.Equal(0.5f, (float)wc.bulletDelayMod);
        PickupsManager.Instance.AddPickup(PickUpList.damageMulti, me.transform.position);
        Engine.Run(0.2f);
        Assert.Equal(CurrentPowerUp.damage, wc.PowerUpState());
        Assert.Equal(1.5f, (float)wc.damageMultiMod);
        Transform slots = PowerUpUI.Instance.transform;
        // Slots 0 and 2 are shown and slot 2's icon has a sprite. The damage effect is found by
        // its clone name.
        Assert.True(slots.GetChild(0).gameObject.activeSelf && slots.GetChild(2).gameObject.activeSelf);
        Assert.NotNull(slots.GetChild(2).GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite);
        GameObject vfx = GameObject.Find(PlayerState.damageMulti + "(Clone)");
        Assert.True(vfx.activeSelf);

        // Fifteen seconds later both have worn off: the state is none, slot 0 is hidden and the
        // effect is inactive.
        Engine.Run(15f);
        Assert.Equal(CurrentPowerUp.none, wc.PowerUpState());
        Assert.False(slots.GetChild(0).gameObject.activeSelf);
        Assert.False(vfx.activeSelf);
        Scene.NoExceptions();
    }

    [Fact]
    public void CannonShotFlashesItsMuzzleAndTheAimLineShowsOnlyForTheOwner()
    {
        NetworkTank me = Me(0);
        Switch();
        Input.SetButtonDown("Fire3");
        Engine.Step();
        WeaponBase cannon = Weapons(me).activeWeapon;
        // Firing makes the Flash prefab the muzzle point's first child.
        Assert.Equal("Flash(Clone)", cannon.muzzleFire.GetChild(0).name);

        NetworkTank enemy = Enemy(new Vector3(0f, 0f, 10f));
        AimLine mine = me.GetComponentInChildren<AimLine>(), theirs = enemy.GetComponentInChildren<AimLine>();
        LineRenderer line = mine.GetComponent<LineRenderer>();
        // The owner's line ends 20 units along world +z from its machineGun transform, since the
        // tank faces +z. The remote tank's AimLine and its LineRenderer are both disabled.
        Assert.Equal(mine.Get<Transform>("machineGun").position + Vector3.forward * 20f, line.GetPosition(1));
        Assert.False(theirs.enabled || theirs.GetComponent<LineRenderer>().enabled);
        Scene.NoExceptions();
    }

    [Fact]
    public void DeathResetsWeaponsAndBoostsReviveReenablesThemAndBridgesLimitTheShootLayers()
    {
        NetworkTank me = Me(0);
        WeaponsController wc = Weapons(me);
        NetworkTank enemy = Enemy(new Vector3(0f, 0f, 20f));
        Switch();
        // A boost and a cannon shot just before death give the reset something to undo.
        wc.DamageBoostPicked();
        Input.SetButtonDown("Fire3");
        Engine.Step();
        // 10000 damage kills outright. The controller and all weapons are disabled, the machine
        // gun is reselected, the boost is cleared and the cannon cooldown is reset.
        PhotonNetwork.ReceiveRpc(me.photonView, "AddDamage", (short)10000, (byte)enemy.MyId(), (byte)WeaponType.cannon, (byte)0);
        Assert.True((bool)me.dead);
        Assert.False(wc.enabled);
        Assert.All(me.GetComponents<WeaponBase>(), w => Assert.False(w.enabled));
        Assert.IsType<MachineGunWeapon>(wc.activeWeapon);
        Assert.Equal(CurrentPowerUp.none, wc.PowerUpState());
        Assert.False(WeaponButtons.Instance.secondayCoolDownBar.coolingDown);
        Assert.True(me.GetComponent<CannonWeapon>().canShoot);

        // PhotonTargets.All includes the local view, so Revive takes effect at once and re-enables
        // the controller and every weapon.
        me.photonView.RPC("Revive", PhotonTargets.All, Vector3.zero, false);
        Assert.True(wc.enabled);
        Assert.All(me.GetComponents<WeaponBase>(), w => Assert.True(w.enabled));

        Vector3 open = me.transform.position;
        // Each move takes one frame to register. Under the bridge the mask is waterUnderBridge,
        // and back at the open spot it returns to the ground mask.
        me.transform.position = GameObject.Find("UnderBridge").transform.position;
        Engine.Step();
        Assert.True(me.tankController.underBridge);
        Assert.Equal(GameParams.Instance.waterUnderBridge.value, wc.weaponShootLayers.value);
        me.transform.position = open;
        Engine.Step();
        Assert.False(me.tankController.underBridge);
        Assert.Equal(GameParams.Instance.groundShootMask.value, wc.weaponShootLayers.value);
        Scene.NoExceptions();
    }

    // ---- rules the jobs rest on ----

    [Fact]
    public void ABotFiringMissilesLeavesThePlayersTapHintWhichThePlayersDeathTakesDown()
    {
        NetworkTank me = Me(4);
        Switch();
        Assert.True(CanvasScript.Instance.tapOnScreen.activeSelf);
        // With npcForceId set to 4, the bot added as the last NetworkTank in the pool should carry
        // a MissileWeapon.
        NetworkManager.Instance.Set("npcForceId", 4);
        NetworkManager.Instance.AddNpc();
        Engine.Step();
        NetworkTank bot = GamePool.Instance.networkTank.Last();
        MissileWeapon botMissile = bot.GetComponent<MissileWeapon>();
        // The bot's missile is activated and fired by hand, straight down from 10 units up. It
        // goes on cooldown, but the player's tap hint stays up.
        botMissile.active = true;
        botMissile.Shoot(0f, new Ray(new Vector3(0f, 10f, 5f), Vector3.down), true);
        Assert.False(botMissile.canShoot);
        Assert.True(CanvasScript.Instance.tapOnScreen.activeSelf);

        // The player's own death with the missile selected takes the hint down, for the respawn too.
        PhotonNetwork.ReceiveRpc(me.photonView, "AddDamage", (short)10000, (byte)bot.MyId(), (byte)WeaponType.cannon, (byte)0);
        // The hint stays hidden across the revive, which reselects the machine gun.
        Assert.False(CanvasScript.Instance.tapOnScreen.activeSelf);
        me.photonView.RPC("Revive", PhotonTargets.All, Vector3.zero, false);
        Assert.IsType<MachineGunWeapon>(Weapons(me).activeWeapon);
        Assert.False(CanvasScript.Instance.tapOnScreen.activeSelf);
        Scene.NoExceptions();
    }
}

/*
 * Spawns each vehicle kind through PhotonNetwork.Instantiate in the harbor map's room and checks
 * that the prefab set itself up from its spawn data: its catalogue name, type and weapon level,
 * matching hp, primary weapon and a shared pool index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The vehicle prefabs, instantiated through Photon in a room as the game spawns them.</summary>
public class VehiclePrefabTests
{
    public VehiclePrefabTests()
    {
        Scene.Fresh("map_harbor");
    }

    [Theory]
    [InlineData(VehicleType.ground)]
    [InlineData(VehicleType.water)]
    [InlineData(VehicleType.sky)]
    public void EachVehiclePrefabSetsItselfUpFromTheSpawnData(VehicleType type)
    {
        SceneManager.LoadScene(NetworkManager.mapName);
        Engine.Run(1f);
        Assert.True(PhotonNetwork.inRoom);

        // Walks catalogue ids up from 0 to the first one of the wanted type.
        int id = 0;
        while (Catalog.Instance.GetVehicleType(id) != type) id++;
        // The catalogue id sits in the sixth slot as a byte, the same place WeaponTests.Enemy puts
        // it.
        var data = new object[] { "DE", false, (byte)Team.none, (byte)0, (byte)0, (byte)id, (byte)0, (byte)1, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 };
        GameObject go = PhotonNetwork.Instantiate(type.ToString(), new Vector3(5f, 0f, 5f), Quaternion.identity, 0, data);
        Engine.Run(3f);

        var tank = go.GetComponent<NetworkTank>();
        VehicleData vehicle = Catalog.Instance.GetVehicle(id);
        Assert.True(tank.assetLoaded);
        Assert.Equal(vehicle.name, (string)tank.vehicleName);
        Assert.NotNull(tank.inGameData);
        Assert.Equal(type, tank.tankController.vehicleType);
        Assert.Equal(1, tank.tankController.weaponLevel);
        Assert.True((int)tank.hp > 0 && (int)tank.hp == (int)tank.playerHp);
        WeaponsController weapons = go.GetComponent<WeaponsController>();
        Assert.Equal(vehicle.primaryWeapon, weapons.activeWeapon.type);
        Assert.Contains(go, GamePool.Instance.vehicles);
        // The GameObject and its NetworkTank must share one index across the pool's two lists.
        Assert.Equal(GamePool.Instance.vehicles.IndexOf(go), GamePool.Instance.networkTank.IndexOf(tank));
        Scene.NoExceptions();
    }
}

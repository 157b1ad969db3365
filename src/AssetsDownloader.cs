using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's downloadable assets, which this build ships with it: the maps of TitleData (scenes
/// by name, screenshots "Maps/&lt;name&gt;"), the vehicle models "Vehicles/&lt;name&gt;" and their
/// screenshots "Screenshots/&lt;name&gt;" from Resources.
/// </summary>
public class AssetsDownloader
{
    static AssetsDownloader instance;

    public static AssetsDownloader Instance
    {
        get { return instance ?? (instance = new AssetsDownloader()); }
    }

    public MapData[] mapsData;

    AssetsDownloader()
    {
        TitleDataMap[] maps = TitleData.titleDataMaps;
        mapsData = new MapData[maps.Length];
        for (int i = 0; i < maps.Length; i++)
        {
            mapsData[i] = new MapData
            {
                name = maps[i].name,
                tier = maps[i].tier,
                chance = maps[i].chance,
                loaded = true,
                screenshot = Resources.Load<Texture>("Maps/" + maps[i].name)
            };
        }
    }

    /// <summary>The map of that name; an unknown map gives a blank entry.</summary>
    public MapData GetMapData(string mapName)
    {
        for (int i = 0; i < mapsData.Length; i++)
        {
            if (mapsData[i].name == mapName) return mapsData[i];
        }
        return new MapData { name = mapName };
    }

    /// <summary>
    /// Puts the vehicle's model under the tank, once. Nothing happens while the model is not
    /// available (NetworkTank asks again). A model arriving after the tank woke up is handed to it.
    /// </summary>
    public void LoadGameVehicle(string vehicleName, Transform parent)
    {
        if (parent == null) return;
        NetworkTank tank = parent.GetComponent<NetworkTank>();
        if (tank != null && tank.assetLoaded) return;
        GameObject prefab = Resources.Load<GameObject>("Vehicles/" + vehicleName);
        if (prefab == null) return;
        GameObject model = Object.Instantiate(prefab, parent);
        model.name = vehicleName;
        if (tank == null) return;
        tank.assetLoaded = true;
        tank.vehicleName = vehicleName;
        if (tank.tankController != null && tank.inGameData == null)
        {
            InGameVehicleData data = model.GetComponentInChildren<InGameVehicleData>(true);
            if (data != null) tank.SetData(data);
        }
    }

    public void LoadVehicleScreenshot(string vehicleName, RawImage target)
    {
        Texture shot = Resources.Load<Texture>("Screenshots/" + vehicleName);
        if (shot != null && target != null) target.texture = shot;
    }
}

using UnityEngine;

public static class Const
{
    /// <summary>Photon game version: only clients with the same version meet.</summary>
    public const string VERSION = "1.0";

    /// <summary>
    /// Player id of the boss monster. Ids below 100 are humans, 100 up to KaijuId are NPCs.
    /// </summary>
    public const byte KaijuId = 200;

    /// <summary>Attacker id of environment damage (squads); no player has it.</summary>
    public const byte EnviromentPhotonId = 255;

    public static readonly int ID_Color = Shader.PropertyToID("_Color");
}

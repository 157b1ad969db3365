/// <summary>
/// Room custom property keys. Photon SQL lobbies filter only on "C0".."C9", so the nine keys
/// exposed to the lobby are C0..C8.
/// </summary>
public static class RoomProperties
{
    public const string map = "C0";
    public const string mode = "C1";
    public const string skillLevel = "C2";
    public const string legion = "C3";
    public const string TeamRed = "C4";
    public const string TeamBlue = "C5";
    public const string type = "C6";
    public const string eventId = "C7";
    public const string strength = "C8";
    public const string npcNamesSeed = "seed";
}

using UnityEngine;

namespace DravaRio
{
    /// <summary>Device and build facts sent with every app start. The advertising and Android ids stay empty where the platform gives none.</summary>
    public static class TPDeviceInfo
    {
        public static string Gaid = string.Empty;
        public static string AndroidId = string.Empty;
        public static string GameBuildNumber = "1";

        public static string GameVersion { get { return Application.version; } }
    }
}

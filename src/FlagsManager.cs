using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Country flags by code, from the sprites under Resources/flags that FlagsDictionary loads
/// (each sprite is named by its country code).
/// </summary>
public class FlagsManager : MonoBehaviour
{
    public static FlagsManager Instance;

    [Header("Flags Manager")]
    [SerializeField]
    private Sprite unknownFlag;

    void Awake()
    {
        Instance = this;
    }

    public Sprite GetFlag(string countryCode)
    {
        Dictionary<string, Sprite> flags = FlagsDictionary.Instance.flags;
        Sprite flag;
        if (!string.IsNullOrEmpty(countryCode) &&
            (flags.TryGetValue(countryCode, out flag) || flags.TryGetValue(countryCode.ToUpperInvariant(), out flag)))
            return flag;
        return unknownFlag;
    }

    /// <summary>
    /// One of the codes that have a flag; "US" when no flag is known.
    /// </summary>
    public static string GetRandomCountryCode()
    {
        Dictionary<string, Sprite> flags = FlagsDictionary.Instance.flags;
        if (flags.Count == 0)
            return "US";
        return new List<string>(flags.Keys)[Random.Range(0, flags.Count)];
    }
}

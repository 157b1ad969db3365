/*
 * Keeps one persistent component that loads every sprite under the Resources folder "flags" into a
 * dictionary keyed by sprite name.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagsDictionary : MonoBehaviour
{
    private static FlagsDictionary _instance;

    public Dictionary<string, Sprite> flags;
    /// <summary>
    /// Lazily finds an existing component or creates one on a new GameObject. AddComponent runs
    /// Awake, which fills flags before the instance is returned.
    /// </summary>
    public static FlagsDictionary Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FlagsDictionary>();
                if (_instance == null)
                {
                    _instance = new GameObject("FlagDictionary").AddComponent<FlagsDictionary>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            // An extra copy (its scene loaded again) goes, so only the kept instance holds the flags.
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);

        flags = new Dictionary<string, Sprite>();

        var tmpFlags = Resources.LoadAll<Sprite>("flags");

        foreach (var f in tmpFlags)
        {
            // Dictionary.Add throws if two sprites share a name, which stops the remaining sprites
            // from loading.
            flags.Add(f.name, f);
        }
    }
}

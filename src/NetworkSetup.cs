using UnityEngine;

/// <summary>Keeps why the last match was left, for the menu to show.</summary>
public class NetworkSetup : MonoBehaviour
{
    public static NetworkSetup Instance;

    public DisconectReason disconnectReason;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Restarts the game's connection from the first scene after a long pause.</summary>
public class ConnectionStatus : MonoBehaviour
{
    public static ConnectionStatus Instance;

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

    public void Restart()
    {
        if (PhotonNetwork.connected) PhotonNetwork.Disconnect();
        SceneManager.LoadScene(0);
    }
}

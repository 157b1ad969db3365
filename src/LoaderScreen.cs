using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The loading screen: shown while a scene loads, hidden once the new scene runs.</summary>
public class LoaderScreen : MonoBehaviour
{
    public static LoaderScreen Instance;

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

    public void LoadScene(int buildIndex)
    {
        gameObject.SetActive(true);
        SceneManager.LoadScene(buildIndex);
        StartCoroutine(HideWhenLoaded());
    }

    /// <summary>Loads a scene by name; a battle map also clears the joined state and the team of the last match.</summary>
    public void LoadScene(string sceneName, bool battle)
    {
        if (battle) { NetworkManager.joined = false; NetworkManager.team = Team.none; }
        gameObject.SetActive(true);
        SceneManager.LoadScene(sceneName);
        StartCoroutine(HideWhenLoaded());
    }

    IEnumerator HideWhenLoaded()
    {
        // The scene loads at the end of this frame; its objects start on the next.
        yield return null;
        yield return null;
        gameObject.SetActive(false);
    }
}

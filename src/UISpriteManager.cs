using UnityEngine;

/// <summary>
/// Holds the UI sprite library for the scene.
/// </summary>
public class UISpriteManager : MonoBehaviour
{
    public static UISpriteManager Instance;

    public UISpriteLibrary sprites = new UISpriteLibrary();

    void Awake()
    {
        Instance = this;
    }
}

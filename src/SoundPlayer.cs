using UnityEngine;

/// <summary>
/// Plays its sound each time its object is shown (the airstrike alert sets the siren first).
/// </summary>
public class SoundPlayer : MonoBehaviour
{
    public SoundName sound;

    void OnEnable()
    {
        SoundManager.Instance.Play(sound);
    }
}

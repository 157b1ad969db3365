using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The big countdown of the last seconds of a match, with a tick sound for each new second.
/// </summary>
public class MatchEndCountDown : MonoBehaviour
{
    [Header("Match End Count Down")]
    [SerializeField]
    private Text countText;

    private int shownSeconds = -1;

    public void SetTime(int seconds)
    {
        if (seconds == shownSeconds)
            return;
        shownSeconds = seconds;
        countText.text = seconds.ToString();
        if (seconds > 0)
            SoundManager.Instance.Play(SoundName.countDown);
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "match over" overlay. Shown at match end, it fades in over the battle; once it covers the
/// screen, overlayComplete lets the caller clear the battle behind it, then it holds, fades out and
/// deactivates itself, which the match-end sequence waits for.
/// </summary>
public class MatchOverScreen : MonoBehaviour
{
    [Header("Match Over Screen")]
    [SerializeField]
    private Image overlay;
    [SerializeField]
    private float fadeTime = 0.5f;
    [SerializeField]
    private float holdTime = 2f;

    [HideInInspector]
    public bool overlayComplete;

    void OnEnable()
    {
        overlayComplete = false;
        StartCoroutine(Sequence());
    }

    IEnumerator Sequence()
    {
        SoundManager.Instance.Play(SoundName.tallyScreen);
        yield return StartCoroutine(Fade(0f, 1f));
        overlayComplete = true;
        // The battle is cleared behind the overlay; the final camera shows the winner instead.
        if (CanvasScript.Instance.finalCamera)
            CanvasScript.Instance.finalCamera.SetActive(true);
        yield return new WaitForSeconds(holdTime);
        yield return StartCoroutine(Fade(1f, 0f));
        gameObject.SetActive(false);
    }

    IEnumerator Fade(float from, float to)
    {
        for (float t = 0f; t < fadeTime; t += Time.deltaTime)
        {
            SetAlpha(Mathf.Lerp(from, to, t / fadeTime));
            yield return null;
        }
        SetAlpha(to);
    }

    void SetAlpha(float a)
    {
        Color c = overlay.color;
        c.a = a;
        overlay.color = c;
    }
}

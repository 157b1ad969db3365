using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades every child Graphic between zero and its alpha as captured in Awake.
/// </summary>
public class FadeScript : MonoBehaviour
{
    UnityEngine.UI.Graphic[] graphics;
    float[] originalAlphas;

    [Header("Fade Script")]
    public bool disableOnOut = true; //we desactivate the ganeobject if is fadeOut to save drawcalls

    protected virtual void Awake()
    {
        // Includes inactive children, so the alphas are saved even for graphics that start hidden.
        graphics = GetComponentsInChildren<Graphic>(true);
        originalAlphas = new float[graphics.Length];
        for (int i = 0; i < graphics.Length; i++)
        {
            originalAlphas[i] = graphics[i].color.a;
        }
    }

    /// <summary>
    /// Progress reaches 1 after 1/speed seconds; at the default speed of 4 that takes a quarter of
    /// a second.
    /// </summary>
    IEnumerator FadeRoutine(bool fadeIn, float speed)
    {
        float startTime = Time.time;
        float start = 0f;
        float end = 1f;
        float progress = 0f;

        if (!fadeIn)
        {
            start = 1f;
            end = 0f;
        }

        Color c;
        for (int i = 0; i < graphics.Length; i++)
        {
            c = graphics[i].color;
            if (!fadeIn)
            {
                c.a = originalAlphas[i]; //we need to set to originalAlphas in out because if object is disabled we need to init with originalAlphas opacity
            }
            else { c.a = start; }
            graphics[i].color = c;
        }

        while (true)
        {
            // Uses Time.time, so the fade stalls while timeScale is zero.
            progress = (Time.time - startTime) * speed;
            for (int i = 0; i < graphics.Length; i++)
            {
                c = graphics[i].color;
                if (fadeIn)
                {
                    // Each graphic fades to or from its own saved alpha, not to full opacity.
                    end = originalAlphas[i];
                }
                else { start = originalAlphas[i]; }
                c.a = Mathf.Lerp(start, end, progress);
                graphics[i].color = c;
            }

            if (progress >= 1f)
            {
                if (!fadeIn && disableOnOut)
                    gameObject.SetActive(false);
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Does nothing on an inactive object because coroutines cannot start there; callers must
    /// activate it first to fade in.
    /// </summary>
    public void Fade(bool fadeIn, float speed = 4f)
    {
        if (gameObject.activeSelf)
        {
            // Stops any running fade so two fades never fight over the same alphas.
            StopAllCoroutines();
            StartCoroutine(FadeRoutine(fadeIn, speed));
        }
    }

    /// <summary>
    /// Shows the force except when fadeIn is off, it keeps the instance alpha
    /// </summary>
    /// <param name="fadeIn">If set to <c>true</c> fade in.</param>
    public void ShowForce(bool fadeIn)
    {
        // Cancels a running fade, so it cannot overwrite the alphas set here.
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
        }

        Color c;
        for (int i = 0; i < graphics.Length; i++)
        {
            c = graphics[i].color;
            if (fadeIn)
            {
                c.a = originalAlphas[i];
            }
            else
            {
                c.a = 0f;
            }
            graphics[i].color = c;
        }
    }
}

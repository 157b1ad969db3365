/*
 * Keeps a score and shows each addition as a pop-up at a center point that later shrinks away,
 * after which the total text counts up to the new score. Add restarts the pop-up and a 1.5 s
 * timer. When the timer fires, Update shrinks the pop-up, then runs the count-up and disables the
 * component once the shown total matches the score.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ScoreCounterBase : MonoBehaviour
{
	[Header("ScoreCounter - Base")]
    protected ObscuredInt count = 0;

    [SerializeField]
    private Text totalTxt;
    [SerializeField]
    private Text addedTxt;
    [SerializeField]
    private Transform center;

    protected bool useExtra;
    /// <summary>
    /// When useExtra is set, the total text shows this value followed by the counted total in
    /// brackets.
    /// </summary>
    protected long extraCount = -1;

    //Cache
    private int lastAdded = 0;
    private float totalShowed = 0;
    private bool lerp = false;
    private bool lerpFinished = false;

    void Update()
    {
        if (lerpFinished && totalTxt)
        {
            if (totalShowed < count)
            {
                // Counts up at 400 points per second; the else branch snaps to the exact score and
                // stops all animation.
                totalShowed += Time.deltaTime * 400;
                ShowTotal();
            }
            else {
                totalShowed = count;
                ShowTotal();
                lerp = false;
                lerpFinished = false;
                this.enabled = false;
            }
        }
        if (lerp)
        {
            addedTxt.transform.localPosition = Vector3.Slerp(addedTxt.transform.localPosition, Vector3.zero, Time.deltaTime * 4f);
            addedTxt.transform.localScale = Vector3.Lerp(addedTxt.transform.localScale, Vector3.one * 0.2f, Time.deltaTime * 4f);
            // The pop-up is done once its scale is small: a uniform scale s gives 3s² under 0.2,
            // so s below about 0.26.
            if (addedTxt.transform.localScale.sqrMagnitude < 0.2f)
            {
                addedTxt.gameObject.SetActive(false);
                lerp = false;
                if (totalTxt) lerpFinished = true;
                lastAdded = 0;
            }
        }
    }

    protected virtual void Awake()
    {
        count = 0;
        totalShowed = count;
        ShowTotal();
    }

    internal virtual void Add(ObscuredInt c, bool onlyVisual = false)
    {
        // With onlyVisual the pop-up shows c without changing the score or merging with the value
        // already shown.
        if (!onlyVisual)
        {
            count += c;
            // A pop-up still on screen is merged, e.g. +10 and then +5 before it shrinks shows
            // +15.
            if (lastAdded != 0)
            {
                c += lastAdded;
            }
        }

        addedTxt.text = c.ToString("+0;-#");

        addedTxt.gameObject.SetActive(true);
        addedTxt.transform.position = center.position;
        addedTxt.transform.localScale = Vector3.one;

        // Each call restarts the 1.5 s wait before the pop-up starts shrinking.
        if (IsInvoking("Lerp")) CancelInvoke("Lerp");
        Invoke("Lerp", 1.5f);

        lastAdded = c;
        lerp = false;
        lerpFinished = false;
        this.enabled = true;
    }

    private void Lerp()
    {
        lerp = true;
    }

    private void ShowTotal()
    {
        if (!totalTxt) return;
        if (useExtra)
        {
            totalTxt.text = extraCount.ToString("N0") + "(+" + totalShowed.ToString("N0") + ")";
        }
        else {
            totalTxt.text = totalShowed.ToString("N0");
        }
    }
}

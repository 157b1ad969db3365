/*
 * Each frame sets the element's x and y scale to one plus a tenth of a fast sine of game time, so
 * it pulses between 0.9 and 1.1.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class AimReleaseText : MonoBehaviour {

    private RectTransform trans;

    void Awake()
    {
        trans = GetComponent<RectTransform>();
    }
    void Update()
    {
        trans.localScale = (Vector2.one * Mathf.Sin(Time.time * 10f) / 10f) + Vector2.one;
    }
}

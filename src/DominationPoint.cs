using UnityEngine;

/// <summary>
/// A capture point of a domination map. scoring runs from -captureTime (red) to +captureTime
/// (blue); DominationManager moves it and sets currentState when a side holds it fully.
/// </summary>
public class DominationPoint : MonoBehaviour
{
    public float captureRadius = 5f;
    [HideInInspector] public float captureRadiusSqr;
    [HideInInspector] public float scoring;
    [HideInInspector] public Team currentState = Team.none;

    void Awake()
    {
        captureRadiusSqr = captureRadius * captureRadius;
    }
}

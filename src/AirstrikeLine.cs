using UnityEngine;

/// <summary>
/// One edge line of the airstrike reticle; AirstrikeTarget slides it in from the side named by pos
/// back to originPos and marks it onPosition.
/// </summary>
public class AirstrikeLine : MonoBehaviour
{
    public Pos pos;
    [HideInInspector] public bool onPosition;
    [HideInInspector] public Vector3 originPos;
}

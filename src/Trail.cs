using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial's guide line: it records the path arrow's positions as it travels (it is a child of
/// the arrow) and draws them; the part the player has reached is erased.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Trail : MonoBehaviour
{
    [SerializeField] private float minStep = 0.25f;
    [SerializeField] private float eraseRadius = 2f;

    private LineRenderer line;
    private readonly List<Vector3> points = new List<Vector3>();

    void Awake()
    {
        line = GetComponent<LineRenderer>();
        line.useWorldSpace = true;
        Apply();
    }

    void LateUpdate()
    {
        Vector3 p = transform.position;
        if (points.Count == 0 || (points[points.Count - 1] - p).sqrMagnitude >= minStep * minStep)
        {
            points.Add(p);
            Apply();
        }
    }

    public void RemoveLine()
    {
        points.Clear();
        Apply();
    }

    /// <summary>Erases the points from the start of the line up to the last one near pos.</summary>
    public void DeleteClose(Vector3 pos)
    {
        int last = -1;
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 d = points[i] - pos;
            d.y = 0f;
            if (d.sqrMagnitude < eraseRadius * eraseRadius) last = i;
        }
        if (last < 0) return;
        points.RemoveRange(0, last + 1);
        Apply();
    }

    void Apply()
    {
        if (!line) return;
        line.positionCount = points.Count;
        line.SetPositions(points.ToArray());
    }
}

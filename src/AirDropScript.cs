using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The airstrike plane fly-over: a plane crosses the map so that it passes over the drop point
/// after the wait time, raising its drop flag there.
/// </summary>
public class AirDropScript : MonoBehaviour
{
    public static AirDropScript Instance;

    [SerializeField] private GameObject planePrefab;
    [SerializeField] private float height = 8f;
    [SerializeField] private float approachDistance = 60f;

    public List<PlaneData> planes = new List<PlaneData>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>Returns the index into planes of the plane that flies this drop.</summary>
    public int StartDrop(Vector2 pos, float waitTime)
    {
        int index = planes.FindIndex(p => p.plane && !p.plane.gameObject.activeSelf);
        if (index < 0)
        {
            GameObject go = planePrefab ? Instantiate(planePrefab, transform) : new GameObject("Plane");
            planes.Add(new PlaneData { plane = go.transform });
            index = planes.Count - 1;
        }
        PlaneData data = planes[index];
        Vector2 d = Random.insideUnitCircle;
        Vector3 dir = d.sqrMagnitude > 0.0001f ? new Vector3(d.x, 0f, d.y).normalized : Vector3.forward;
        data.dropPoint = new Vector3(pos.x, height, pos.y);
        data.speed = approachDistance / Mathf.Max(waitTime, 0.1f);
        data.drop = false;
        data.plane.position = data.dropPoint - dir * approachDistance;
        data.plane.rotation = Quaternion.LookRotation(dir);
        data.plane.gameObject.SetActive(true);
        return index;
    }

    void Update()
    {
        for (int i = 0; i < planes.Count; i++)
        {
            PlaneData p = planes[i];
            if (!p.plane || !p.plane.gameObject.activeSelf) continue;
            p.plane.position += p.plane.forward * p.speed * Time.deltaTime;
            Vector3 toDrop = p.dropPoint - p.plane.position;
            if (!p.drop && Vector3.Dot(toDrop, p.plane.forward) <= 0f) p.drop = true;
            // Once past the drop point the plane flies on out of sight and is then parked.
            if (p.drop && toDrop.sqrMagnitude > approachDistance * approachDistance) p.plane.gameObject.SetActive(false);
        }
    }
}

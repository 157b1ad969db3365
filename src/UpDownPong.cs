/*
 * Bobs the object vertically in local space between originalY - range and originalY + range at
 * speed units per second, where range is how far the max marker sits above the start and the
 * starting direction is random. Example: start 0, marker 0.5 and speed 3 move between -0.5 and
 * 0.5, a third of a second per sweep.
 */
using UnityEngine;

public class UpDownPong : MonoBehaviour
{
    [Header("UpDown Pong")]
    [SerializeField]
    private Transform max;

    private float originalY;
    [SerializeField]
    private float speed = 3;
    private float range = 1;
    private float direction = 1;

    private void Awake()
    {
        originalY = transform.localPosition.y;
        range = max.localPosition.y - originalY;
        direction = Random.value > 0.5f ? 1 : -1;
    }

    private void Update()
    {

        Vector3 vv = transform.localPosition;
        vv += Vector3.up * direction * speed * Time.deltaTime;
        if (vv.y >= originalY + range)
        {
            vv.y = originalY + range;
            direction = -1;
        }
        if (vv.y <= originalY - range)
        {
            vv.y = originalY - range;
            direction = 1;
        }

        transform.localPosition = vv;
    }
}

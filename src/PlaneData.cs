using UnityEngine;

#if UNITY_ANDROID
[System.Serializable]
public class PlaneData
{
    public Transform plane;
    public bool drop;
    public Vector3 dropPoint;
    public float speed;
}
#endif

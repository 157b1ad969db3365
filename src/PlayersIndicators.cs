/*
 * Each frame, draws arrows on the screen edge pointing from the local player toward enemies that
 * are alive and off screen. Arrow objects are created on demand and reused from frame to frame,
 * and any that go unused in a frame are hidden.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Edge-of-screen arrows pointing from the local player toward living enemies that are off screen.
/// </summary>
public class PlayersIndicators : MonoBehaviour
{
    public static PlayersIndicators Instance;

    [HideInInspector] public NetworkTank player;
    [SerializeField] private RectTransform arrowPrefab;
    [SerializeField] private float margin = 40f;

    private readonly List<RectTransform> arrows = new List<RectTransform>();

    void Awake()
    {
        Instance = this;
    }

    void LateUpdate()
    {
        int used = 0;
        Camera cam = CameraSmoothFollow.Instance ? CameraSmoothFollow.Instance.cam : null;
        // With no player, a dead player, no camera or prefab, or a finished match, the loop is
        // skipped and every arrow is hidden below.
        if (player && !player.dead && cam && arrowPrefab && !NetworkManager.matchOver)
        {
            List<NetworkTank> tanks = GamePool.Instance.networkTank;
            for (int i = 0; i < tanks.Count; i++)
            {
                NetworkTank t = tanks[i];
                if (t == null || t == player || t.dead) continue;
                if (NetworkRoomManager.Instance && NetworkRoomManager.Instance.SameTeam(t.MyId(), player.MyId())) continue;
                Vector3 v = cam.WorldToViewportPoint(t.transform.position);
                // A point behind the camera has z at or below 0, so it counts as off screen even
                // if its x and y fall inside 0 to 1.
                if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) continue;
                Vector2 dir = new Vector2(t.transform.position.x - player.transform.position.x, t.transform.position.z - player.transform.position.z);
                // A tank at the player's position gives no direction and would make the scale
                // below divide by zero.
                if (dir.sqrMagnitude < 0.0001f) continue;
                // World x and z map straight to screen x and y. Example on 1920x1080 with margin
                // 40: hw 920 and hh 500; for dir (10, 5), k is 92, so the arrow sits at (1880,
                // 1000) on the right inner border.
                float hw = Screen.width * 0.5f - margin, hh = Screen.height * 0.5f - margin;
                // Scaled so the arrow sits on the screen's inner border.
                float k = 1f / Mathf.Max(Mathf.Abs(dir.x) / hw, Mathf.Abs(dir.y) / hh);
                RectTransform a = Arrow(used++);
                a.position = new Vector3(Screen.width * 0.5f + dir.x * k, Screen.height * 0.5f + dir.y * k, 0f);
                // Subtracting 90 degrees turns an arrow drawn pointing up so it faces dir.
                a.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
            }
        }
        for (int i = used; i < arrows.Count; i++)
        {
            if (arrows[i].gameObject.activeSelf) arrows[i].gameObject.SetActive(false);
        }
    }

    RectTransform Arrow(int i)
    {
        // The pool only grows; its size is the most arrows ever shown at once.
        if (i >= arrows.Count) arrows.Add(Instantiate(arrowPrefab, transform));
        if (!arrows[i].gameObject.activeSelf) arrows[i].gameObject.SetActive(true);
        return arrows[i];
    }
}

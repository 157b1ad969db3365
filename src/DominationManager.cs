/*
 * The scores are static and shared on each client, but only the master changes them. Each frame,
 * the master's Update runs Capture on every point; once scoreInterval has built up, it awards
 * points and broadcasts with Send. Other clients only overwrite their copies in SyncDomination,
 * and a player who connects later gets a direct copy. Awake resets the scores, so each new manager
 * starts a match from zero.
 */
using UnityEngine;

/// <summary>
/// Runs capture and scoring of the map's domination points. The master moves each point's scoring
/// toward the side with more living vehicles inside it, a fully captured point scores for its team
/// every interval, and the state is sent to the other clients.
/// </summary>
public class DominationManager : Photon.MonoBehaviour
{
    public static DominationManager Instance;
    /// <summary>
    /// This is both the clamp bound and the capture threshold. With 10, a neutral point at 0 needs
    /// 10 s of majority to turn blue, and one held by red at -10 needs 20 s.
    /// </summary>
    public static float captureTime = 10f;
    public static int redScore;
    public static int blueScore;

    [SerializeField] private float scoreInterval = 1f;
    [SerializeField] private int pointsPerInterval = 1;

    private float scoreTimer;

    void Awake()
    {
        Instance = this;
        redScore = 0;
        blueScore = 0;
    }

    static DominationPoint[] Points
    {
        // With no MapSettings an empty array comes back, so every loop here does nothing.
        get { return MapSettings.Instance ? MapSettings.Instance.dominationPoints : new DominationPoint[0]; }
    }

    void Update()
    {
        if (!PhotonNetwork.isMasterClient || NetworkManager.matchOver) return;
        DominationPoint[] points = Points;
        float dt = Time.deltaTime;
        for (int i = 0; i < points.Length; i++)
        {
            Capture(points[i], dt);
        }
        scoreTimer += dt;
        if (scoreTimer < scoreInterval) return;
        scoreTimer = 0f;
        for (int i = 0; i < points.Length; i++)
        {
            if (points[i].currentState == Team.blue) blueScore += pointsPerInterval;
            else if (points[i].currentState == Team.red) redScore += pointsPerInterval;
        }
        // State is sent only at this interval, so clients see scoring jump once per interval
        // rather than change each frame.
        Send(null);
    }

    void Capture(DominationPoint point, float dt)
    {
        int red = 0, blue = 0;
        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
        {
            NetworkTank t = GamePool.Instance.networkTank[i];
            if (t == null || t.dead) continue;
            Vector3 d = t.transform.position - point.transform.position;
            // Dropping height makes the radius a horizontal circle, so vehicles above or below the
            // point still count.
            d.y = 0f;
            if (d.sqrMagnitude > point.captureRadiusSqr) continue;
            if (t.team == Team.blue) blue++;
            else if (t.team == Team.red) red++;
        }
        // A contested or empty point does not move.
        if (red == blue) return;
        // Speed does not depend on the margin: 3 against 1 moves as fast as 1 against 0. With
        // captureTime 10, scoring 9.95 and blue ahead, a dt of 0.1 gives 10.05, which is clamped
        // to 10, so the point turns blue.
        point.scoring = Mathf.Clamp(point.scoring + (blue > red ? dt : -dt), -captureTime, captureTime);
        // An owned point goes neutral only when scoring crosses zero. A blue point pushed back to
        // 4 stays blue.
        if (point.scoring >= captureTime) point.currentState = Team.blue;
        else if (point.scoring <= -captureTime) point.currentState = Team.red;
        else if ((point.currentState == Team.blue && point.scoring <= 0f) || (point.currentState == Team.red && point.scoring >= 0f)) point.currentState = Team.none;
    }

    void Send(PhotonPlayer player)
    {
        DominationPoint[] points = Points;
        float[] scoring = new float[points.Length];
        byte[] states = new byte[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            scoring[i] = points[i].scoring;
            states[i] = (byte)points[i].currentState;
        }
        if (player != null) photonView.RPC("SyncDomination", player, redScore, blueScore, scoring, states);
        else photonView.RPC("SyncDomination", PhotonTargets.Others, redScore, blueScore, scoring, states);
    }

    [PunRPC]
    void SyncDomination(int red, int blue, float[] scoring, byte[] states)
    {
        redScore = red;
        blueScore = blue;
        DominationPoint[] points = Points;
        // states is read at the same index, so it must be at least as long as scoring.
        for (int i = 0; i < points.Length && i < scoring.Length; i++)
        {
            points[i].scoring = scoring[i];
            points[i].currentState = (Team)states[i];
        }
    }

    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (PhotonNetwork.isMasterClient) Send(newPlayer);
    }

    public int GetRandomGroundPoint()
    {
        return RandomPoint(false);
    }

    public int GetRandomWaterPoint()
    {
        return RandomPoint(true);
    }

    int RandomPoint(bool water)
    {
        DominationPoint[] points = Points;
        System.Collections.Generic.List<int> found = new System.Collections.Generic.List<int>();
        for (int i = 0; i < points.Length; i++)
        {
            if (Utils.OnWater(points[i].transform.position, 2f) == water) found.Add(i);
        }
        // -1 means there is no point of that kind, which callers must check before indexing.
        return found.Count == 0 ? -1 : found[Random.Range(0, found.Count)];
    }
}

/*
 * Shows the domination HUD: one radial fill per capture point and a bar that splits the two teams'
 * scores, coloured from the local player's side. Awake subscribes to the match-entry event and
 * hides the object. OnEnterMatch then turns it on only for domination matches and binds points to
 * child images by index. After that, Update eases every image toward the live values each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DominationFlags : MonoBehaviour
{
    [Header("Domination Flags")]
    [SerializeField] Image barBackGround;
    [SerializeField] Image barFill;

    /// <summary>
    /// Parallel arrays: points[i] drives imgToFill[i]. Both are set in OnEnterMatch, and Update
    /// relies on that having run, which the object being hidden until then ensures.
    /// </summary>
    DominationPoint[] points;
    Image[] imgToFill;

    void Awake()
    {
        NetworkManager.OnEnterMatch += OnEnterMatch;
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        NetworkManager.OnEnterMatch -= OnEnterMatch;
    }

    void Update()
    {
        for (int i = 0; i < imgToFill.Length; i++)
        {
            // The fill is the point's capture progress in either direction, eased by 5 × deltaTime
            // per frame. For example, scoring -5 with captureTime 10 targets 0.5.
            imgToFill[i].fillAmount = Mathf.Lerp(imgToFill[i].fillAmount, Mathf.Abs(points[i].scoring / DominationManager.captureTime), Time.deltaTime * 5f);

            // Positive scoring counts as blue's and anything else as red's. The point shows the
            // ally flag colour when that team is the local player's.
            Team t = points[i].scoring > 0 ? Team.blue : Team.red;

            if (NetworkManager.team == t)
            {
                imgToFill[i].color = ColorManager.Instance.blueTeamFlag;
            }
            else
            {
                imgToFill[i].color = ColorManager.Instance.redTeamFlag;
            }
        }

        // Skipped while both scores are 0, which would divide by zero. The fill is always the
        // local team's share; for example, blue 30 and red 10 with the local player on blue
        // targets 0.75.
        if (DominationManager.redScore + DominationManager.blueScore > 0)
        {
            if (NetworkManager.team == Team.blue)
            {
                barFill.fillAmount = Mathf.Lerp(barFill.fillAmount, (float)DominationManager.blueScore / (float)(DominationManager.redScore + DominationManager.blueScore), Time.deltaTime * 5f);
            }
            else
            {
                barFill.fillAmount = Mathf.Lerp(barFill.fillAmount, (float)DominationManager.redScore / (float)(DominationManager.redScore + DominationManager.blueScore), Time.deltaTime * 5f);
            }
        }
    }

    void OnEnterMatch()
    {
        if (NetworkManager.matchType != MatchType.domination)
        {
            gameObject.SetActive(false);
            barBackGround.gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        barBackGround.gameObject.SetActive(true);

        barBackGround.color = ColorManager.Instance.redTeamFlag;
        barFill.color = ColorManager.Instance.blueTeamFlag;

        points = MapSettings.Instance.dominationPoints;
        imgToFill = new Image[MapSettings.Instance.dominationPoints.Length];
        for (int i = 0; i < imgToFill.Length; i++)
        {
            // Child i of this object must exist and hold the point's Image as its first child, so
            // there must be at least as many children as points. Children past the point count are
            // hidden below.
            imgToFill[i] = transform.GetChild(i).GetChild(0).GetComponent<Image>();
        }
        if (imgToFill.Length < transform.childCount)
        {
            for (int i = imgToFill.Length; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
}

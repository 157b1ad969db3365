/*
 * Scripts the tutorial match. Awake places the money and diamond pickups and starts the clock, and
 * Start spawns networked barrels and schedules the first guidance search. Update drives the camera
 * cutscenes and a guide line that SetArrow plots along a navmesh path to the nearest goal.
 * ShowTarget, EnemySighted and ReturnToPlayer are chained through Invoke and the tutorial canvas's
 * hide callback, and MatchEnd runs the scripted win and results sequence. Invoke takes method
 * names as strings, so renaming those methods breaks the chain without a compile error.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class TutorialManager : MonoBehaviour
{

    [Header("Tutorial Manager")]
    public Transform playerSpawnPoint;
    public Transform[] npcSpawnPoint;
    public Transform npcTargetPoint;
    public Transform[] cashPoints;
    public Transform[] diamondPoints;
    public Transform[] barrels;
    public Transform[] healthPickup;
    public Transform[] triggers;
    public Transform nukeSpawn;
    public DestructibleProp[] props;
    [SerializeField]
    private Transform pathLine;
    public TurretDeployListener startCamera;
    public TurretDeployListener heliCrashCamera;
    [HideInInspector]
    public float startTime;
    private Trail line;
    private NavMeshPath path;
    private Vector3[] corners;
    private int pathTarget;
    public static TutorialManager Instance;
    static System.Action adx;

    private bool btnPressed;

    void Awake()
    {
        path = new NavMeshPath();
        Instance = this;
        for (int i = 0; i < cashPoints.Length; i++)
        {
            PickupsManager.Instance.AddPickup(PickUpList.money, cashPoints[i].position, 0f);
        }
        for (int i = 0; i < diamondPoints.Length; i++)
        {
            PickupsManager.Instance.AddPickup(PickUpList.diamond, diamondPoints[i].position, 0f);
        }
        for (int i = 0; i < props.Length; i++)
        {
            props[i].tutorialObstacle = true;
        }
        // Real time is used, so the top-bar clock keeps counting at any time scale; 75.8 seconds
        // shows as 75.
        startTime = Time.realtimeSinceStartup;
        // The guide line starts hidden, and SetArrow only plots a path while it is hidden.
        line = pathLine.GetComponentInChildren<Trail>();
        (pathLine).gameObject.SetActive(false);
    }
    private void Start()
    {
        for (int i = 0; i < barrels.Length; i++)
        {
            object[] data = new object[1];
            // The random rotation is sent as a byte in the instantiation data so every client gets
            // the same value; as for the match's barrels, 0 to 89 steps of four degrees.
            data[0] = (byte)UnityEngine.Random.Range(0, 90);
            PhotonNetwork.InstantiateSceneObject("ExplosiveBarrel", barrels[i].position, Quaternion.identity, 0, data);
        }
        // The first guidance search runs a second after start, and SetArrow keeps rescheduling
        // itself until it finds a reachable goal.
        Invoke("SetArrow", 1f);
    }
    private void Update()
    {
        TopBar.Instance.SetTime((int)(Time.realtimeSinceStartup - startTime));
        // This runs once because the start camera is deactivated in the same step. The player
        // stays frozen until the first NPC text is dismissed, and dismissing it shows the HUD and
        // unfreezes the player.
        if (startCamera.deployed && startCamera.gameObject.activeInHierarchy)
        {
            TutorialCanvas.Instance.GetComponent<Canvas>().enabled = true;
            CameraSmoothFollow.Instance.SetTransfrom(startCamera.transform);
            startCamera.gameObject.SetActive(false);
            CameraSmoothFollow.Instance.tankController.freezed = true;
            TutorialCanvas.Instance.HideCallback = delegate
            {
                TutorialCanvas.Instance.ShowFirstHud();
                CameraSmoothFollow.Instance.tankController.freezed = false;
            };
            TutorialCanvas.Instance.ShowNpcText(NpcText.First);
        }
        // The camera switches to the crash view only once because that camera is then deactivated,
        // but ActiveLifeBar is called on every frame while deployed stays true.
        if (heliCrashCamera.deployed)
        {
            Camera heliCam = heliCrashCamera.GetComponentInChildren<Camera>(true);
            if (heliCam.gameObject.activeSelf)
            {
                CameraSmoothFollow.Instance.SetTransfrom(heliCam.transform);
                heliCam.gameObject.SetActive(false);
            }
            heliCrashCamera.GetComponentInParent<DestructibleProp>().ActiveLifeBar();
        }
        if (pathLine.gameObject.activeSelf && CameraSmoothFollow.Instance.tankController && ExistPath())
        {

            // Squared distance to the last corner: under 4 means within 2 units of the goal, and
            // over 300 means more than about 17.3 units away. In either case the line is cleared
            // and a new goal is searched a second later.
            float dist2 = (CameraSmoothFollow.Instance.tankController.transform.position - corners[corners.Length - 1]).sqrMagnitude;
            if (dist2 < 4f || dist2 > 300)
            {
                line.RemoveLine();
                pathLine.gameObject.SetActive(false);
                Invoke("SetArrow", 1f);
            }
        }
        TravelPath();
    }
    private bool ExistPath()
    {
        return corners != null && corners.Length > 0;
    }
    private void EnemySighted()
    {
        // The event system is enabled only while this NPC text is shown; when the text is hidden,
        // it is disabled again and the camera returns to the player a second later.
        TutorialCanvas.Instance.eventSystem.SetActive(true);
        TutorialCanvas.Instance.ShowNpcText(NpcText.EnemySighted);
        TutorialCanvas.Instance.HideCallback = delegate
        {
            TutorialCanvas.Instance.eventSystem.SetActive(false);
            Invoke("ReturnToPlayer", 1f);
        };
    }
    IEnumerator MatchEnded()
    {
        // The sequence records the results and waits for the final NPC text to be dismissed. It
        // then tears down the HUD and networked objects behind the match-over screen and finally
        // opens the result screen.
        MyProfile.Instance.InGameTutorialEnd();
        MyAnalytics.TrackFtueInGame(8, "match_end_secuence_start");
        yield return new WaitForSeconds(2f);
        CameraSmoothFollow.Instance.killer = null;
        MyProfile.Instance.inGameData.money = CashCounter.cash;
        MyProfile.Instance.inGameData.diamond = DiamondCounter.diamond;
        MyProfile.Instance.inGameData.matchEnded = true;
        // Results are cloned before Reset clears the in-game data, and the tutorial always reports
        // a win at leaderboard position 4.
        ResultScreen.data = MyProfile.Instance.inGameData.Clone();
        ResultScreen.data.leaderboardPosition = 4;
        ResultScreen.data.result = MatchResult.win;
        MyProfile.Instance.inGameData.Reset();

        yield return new WaitForSeconds(1f);

        TutorialCanvas.Instance.ShowNpcText(NpcText.Final);
        TutorialCanvas.Instance.HideCallback = delegate
        {
            btnPressed = true;
        };
        // btnPressed is set only by the final text's hide callback.
        while (!btnPressed)
        {
            yield return null;
        }
        if (AirStrikeCamera.Instance.cam.enabled)
        {
            AirStrikeCamera.Instance.Disable();
        }
        NetworkManager.matchOver = true;
        GameOverScript.Instance.Hide();

        KillMessage.Instance.gameObject.SetActive(false);
        PowerUpUI.Instance.gameObject.SetActive(false);
        MatchNotification.Instance.gameObject.SetActive(false);
        TouchJoystick.Instance.gameObject.SetActive(false);
        CameraSmoothFollow.Instance.tankController.playerVelocity = Vector3.zero;
        TopBar.Instance.gameObject.SetActive(false);
        for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++)
        {
            GamePool.Instance.lifeBars[i].player = null;
            GamePool.Instance.lifeBars[i].gameObject.SetActive(false);
        }
        // The local player is declared the winner with the first networked tank's vehicle name, no
        // pattern or decal (-1), no team and an empty legion name.
        NetworkRoomManager.winner = new MatchEndedPlayer
        {
            name = MyProfile.Instance.profile.name,
            countryCode = MyProfile.Instance.profile.country,
            vehicleName = GamePool.Instance.networkTank[0].vehicleName,
            patternId = -1,
            decallId = -1,
            type = VehicleType.ground,
            team = Team.none,
            isMine = true,
            legionName = string.Empty
        };
        // Only the master client spawns the scene-owned winner vehicle, so a single copy exists
        // across clients.
        if (PhotonNetwork.isMasterClient)
            PhotonNetwork.InstantiateSceneObject("WinnerVehicle", Vector3.zero, Quaternion.identity, 0, null);
        HurryButton.hurryUp = false;
        CanvasScript.Instance.matchOverScreen.gameObject.SetActive(true);
        // Networked objects are torn down only after the overlay finishes, so they disappear
        // behind it.
        while (!CanvasScript.Instance.matchOverScreen.overlayComplete)
        {
            yield return null;
        }
        if (PhotonNetwork.isMasterClient)
        {
            if (PickupsManager.Instance)
            {
                PhotonNetwork.Destroy(PickupsManager.Instance.gameObject);
            }
            // The loops work on ToArray snapshots, so destroying objects cannot disturb them; only
            // objects with a PhotonView are destroyed through the network.
            GameObject[] arr = GamePool.Instance.barrels.ToArray();
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].GetPhotonView() != null)
                {
                    PhotonNetwork.Destroy(arr[i]);
                }
            }
            GameObject[] arr2 = GamePool.Instance.superWeapons.ToArray();
            for (int i = 0; i < arr2.Length; i++)
            {
                if (arr2[i].GetPhotonView() != null)
                {
                    PhotonNetwork.Destroy(arr2[i]);
                }
            }
        }
        // Each client destroys only the vehicles it owns.
        for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
        {
            GameObject ve = GamePool.Instance.vehicles[i];
            if (ve.GetPhotonView().isMine)
            {
                PhotonNetwork.Destroy(ve);
            }
        }
        while (CanvasScript.Instance.matchOverScreen.gameObject.activeSelf)
        {
            yield return null;
        }
        yield return new WaitForSeconds(2f);
        ResultScreen.Instance.gameObject.SetActive(true);
        NetworkManager.tutorial = false;
        MyAnalytics.TrackFtueInGame(9, "match_end_secuence_stop");
    }
    private void TravelPath()
    {

        // Each frame the trail is asked to delete what lies close to the player's tank.
        if (line && CameraSmoothFollow.Instance.tankController)
        {
            line.DeleteClose(CameraSmoothFollow.Instance.tankController.transform.position);
        }

        if (!ExistPath() || corners.Length <= pathTarget)
            return;

        // The head moves at 10 units per second toward the current corner and targets the next
        // corner once within 1 unit (squared distance under 1); after the last corner it stops.
        pathLine.forward = (corners[pathTarget] - pathLine.position).normalized;
        pathLine.position += pathLine.forward * Time.deltaTime * 10f;
        if ((pathLine.transform.position - corners[pathTarget]).sqrMagnitude < 1f)
        {
            pathTarget += 1;
        }
    }
    public void ShowTarget()
    {
        TutorialCanvas.Instance.eventSystem.SetActive(false);
        // The camera's killer target is set to the third networked tank, and the enemy text
        // appears two seconds later.
        CameraSmoothFollow.Instance.killer = GamePool.Instance.networkTank[2].transform;
        Invoke("EnemySighted", 2f);
    }
    public void ReturnToPlayer()
    {
        // Clearing killer ends the focus set in ShowTarget, and the offensive weapon button is
        // passed to the canvas's AnimateThis.
        CameraSmoothFollow.Instance.killer = null;
        TutorialCanvas.Instance.AnimateThis(new GameObject[]
        {
            WeaponButtons.Instance.offensiveBtn.gameObject
        }, false);
    }
    public void MatchEnd()
    {
        StartCoroutine(MatchEnded());
    }
    public void SetArrow()
    {
        // In the superweapon state the search stops and is not rescheduled.
        if (TutorialCanvas.Instance.current == TutorialState.superweapon)
            return;
        // The default target sits 5 units up, so if no candidate is closer than the starting
        // squared distance of 10000 (100 units), the height check below makes the search retry a
        // second later.
        Vector3 target = Vector3.up * 5f;
        float dist = 10000f;
        float d;
        if (!pathLine.gameObject.activeSelf && CameraSmoothFollow.Instance.tankController)
        {
            Vector3 v = PickupsManager.Instance.GetNearestPickup(CameraSmoothFollow.Instance.tankController, 40f, true);
            Vector3 e = GamePool.Instance.ClosestEnemy(CameraSmoothFollow.Instance.tankController.transform, false, false);
            d = (v - CameraSmoothFollow.Instance.tankController.transform.position).sqrMagnitude;
            // Vector3.zero is GetNearestPickup's no-pickup signal.
            if (v != Vector3.zero && d < dist)
            {
                dist = d;
                target = v;
            }
            d = (e - CameraSmoothFollow.Instance.tankController.transform.position).sqrMagnitude;
            // Only a strictly closer squared distance replaces the target; for example, a pickup
            // at 50, an enemy at 900 and a trigger at 30 picks the trigger.
            if (d < dist)
            {
                dist = d;
                target = e;
            }
            for (int i = 0; i < triggers.Length; i++)
            {
                if (triggers[i].gameObject.activeSelf)
                {
                    d = (triggers[i].position - CameraSmoothFollow.Instance.tankController.transform.position).sqrMagnitude;
                    if (d < dist)
                    {
                        dist = d;
                        target = triggers[i].position;
                    }
                }
            }
            for (int i = 0; i < props.Length; i++)
            {
                if (props[i].gameObject.activeSelf && props[i].currentState != PropState.dead)
                {
                    d = (props[i].transform.position - CameraSmoothFollow.Instance.tankController.transform.position).sqrMagnitude;
                    if (d < dist)
                    {
                        dist = d;
                        target = props[i].transform.position;
                    }
                }
            }
            // A chosen goal higher than 1 unit also waits for a retry; otherwise the goal is set
            // to y 1 and the path is requested to a point one unit lower.
            if (target.y > 1f)
            {
                Invoke("SetArrow", 1f);
                return;
            }
            target.y = 1f;
            pathLine.transform.position = CameraSmoothFollow.Instance.tankController.transform.position;
            line.RemoveLine();
            // With no path to the target (off the navmesh) the search is retried every second.
            if (!NavMesh.CalculatePath(pathLine.transform.position, target - Vector3.up, 1, path))
            {
                Invoke("SetArrow", 1f);
                return;
            }
            // path.corners gives a copy, so the lifted corners are kept in their own array.
            corners = path.corners;
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] += Vector3.up * .05f;
            }
            // The head restarts at the first corner, and activating the line lets Update and
            // TravelPath use it.
            pathTarget = 0;
            pathLine.gameObject.SetActive(true);
        }
    }
}

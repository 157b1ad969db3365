/*
 * Builds the in-match scoreboard from NetworkRoomManager.matchInfo. SortedKeys orders player ids
 * by xp, and a per-mode routine fills cached UI rows and totals the team scores. Once the match is
 * over, that routine also records the local result, position and a winner snapshot in MyProfile
 * and NetworkRoomManager. While the object is active, a coroutine calls ShowLeaderBoardInfo every
 * second; enabling hides the touch joystick and disabling restores it while the match runs.
 * OnEnterMatch only sets the title and score labels, so the routines read the match type again on
 * every refresh.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameLeaderboard : MonoBehaviour
{
    /// <summary>
    /// UI elements of one table row, cached once in Awake so that refreshes avoid repeated child
    /// lookups.
    /// </summary>
    struct LeaderBoardRow
    {
        public Image container;
        public Image begin;
        public Text rank;
        public Image flag;
        public Image rankIcon;
        public Text playerName;
        public Text score;
        public Text kills;
        public Text deaths;
    }

    [Header("Game Leaderboard")]
    [SerializeField] Text title;
    [SerializeField] Text redTeamScore;
    [SerializeField] Text blueTeamScore;
    [SerializeField] Color selectedRowTextColor;
    [SerializeField] GameObject continueButton;

    /// <summary>
    /// Alpha of every row background except the local player's, which stays opaque white.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    float defaultAlpha = .5f;
    [SerializeField] Transform table;

    /// <summary>
    /// One entry per child of table, in child order. The row indices used by the update routines
    /// map directly to these children.
    /// </summary>
    LeaderBoardRow[] rows;

    /// <summary>
    /// Set in Awake; GameOverContinueBtn uses it to hide the board.
    /// </summary>
    public static GameLeaderboard Instance;

    void Awake()
    {
        // The static event still reaches this component after it hides itself below, so mode setup
        // happens even while the board is inactive.
        NetworkManager.OnEnterMatch += OnEnterMatch;
        Instance = this;
        continueButton.SetActive(false);
        gameObject.SetActive(false);

        rows = new LeaderBoardRow[table.childCount];
        for (int i = 0; i < table.childCount; i++)
        {
            // Each table child's first child carries the row background Image and at least eight
            // children, in the order begin, rank, flag, rank icon, name, score, kills, deaths. A
            // different layout breaks these lookups.
            Transform t = table.GetChild(i).GetChild(0);
            rows[i] = new LeaderBoardRow
            {
                container = t.GetComponent<Image>(),
                begin = t.GetChild(0).GetComponent<Image>(),
                rank = t.GetChild(1).GetComponent<Text>(),
                flag = t.GetChild(2).GetComponent<Image>(),
                rankIcon = t.GetChild(3).GetComponent<Image>(),
                playerName = t.GetChild(4).GetComponent<Text>(),
                score = t.GetChild(5).GetComponent<Text>(),
                kills = t.GetChild(6).GetComponent<Text>(),
                deaths = t.GetChild(7).GetComponent<Text>()
            };
        }
    }

    void OnDestroy()
    {
        NetworkManager.OnEnterMatch -= OnEnterMatch;
    }

    void OnEnable()
    {
        // The joystick is only toggled while the game-over screen is hidden and the match is still
        // running, so it disappears while the board covers a live match.
        if (!GameOverScript.Instance.gameOverScreen.activeSelf && !NetworkManager.matchOver)
        {
            TouchJoystick.Instance.gameObject.SetActive(false);
        }

        // Refresh loop, stopped again by OnDisable or once ShowLeaderBoardInfo sees that the match
        // is over.
        StartCoroutine(UpdateInfo());
    }

    void OnDisable()
    {
        // Restores the joystick under the same conditions that hid it.
        if (!GameOverScript.Instance.gameOverScreen.activeSelf && !NetworkManager.matchOver)
        {
            TouchJoystick.Instance.gameObject.SetActive(true);
        }

        StopAllCoroutines();
    }

    /// <summary>
    /// Only the title and the team score labels depend on the mode here. Free-for-all and boss have
    /// no team totals, so both labels are hidden for them.
    /// </summary>
    void OnEnterMatch()
    {
        switch (NetworkManager.matchType)
        {
            case MatchType.freeForAll:
                title.text = I2.Loc.LocalizationManager.GetTermTranslation("Title/GM_FFA").ToUpper();
                blueTeamScore.gameObject.SetActive(false);
                redTeamScore.gameObject.SetActive(false);
                break;
            case MatchType.domination:
                title.text = I2.Loc.LocalizationManager.GetTermTranslation("Title/GM_DOMINATION").ToUpper();
                break;
            case MatchType.teamDeathMatch:
                title.text = I2.Loc.LocalizationManager.GetTermTranslation("Title/GM_TEAM_DM").ToUpper();
                break;
            case MatchType.boss:
                title.text = I2.Loc.LocalizationManager.GetTermTranslation("Title/GM_BOSS").ToUpper();
                blueTeamScore.gameObject.SetActive(false);
                redTeamScore.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Refreshes at once and then every second for as long as the coroutine runs.
    /// </summary>
    IEnumerator UpdateInfo()
    {
        while (true)
        {
            ShowLeaderBoardInfo();
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Team view: the local player's team fills rows 0–4 and the opponents start at row 5, each
    /// team in xp order, while the rank text counts positions across both teams. With getWinnerOnly
    /// true the rows are not cleared first, so a hidden board can be run just to settle the result
    /// and winner.
    /// </summary>
    void TeamDeathMatchUpdate(bool getWinnerOnly)
    {
        int[] keys = SortedKeys();

        int rowI = 0;
        int redTeamI = 0;
        // Red starts at row 0 and blue at row 5, swapped below when the local player is blue. For
        // example, with the local player on blue, blue players take rows 0, 1, 2 and red players
        // rows 5, 6, 7.
        int blueTeamI = 5;

        int redTotalScore = 0;
        int blueTotalScore = 0;

        if (NetworkManager.team == Team.blue)
        {
            blueTeamI = 0;
            redTeamI = 5;
        }

        if (!getWinnerOnly)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].container.gameObject.SetActive(false);
            }
        }

        // -100 marks that no player of that team has been seen yet. Because keys are sorted by xp,
        // the first key met for each team is that team's top scorer.
        int redWinner = -100;
        int blueWinner = -100;

        for (int i = 0; i < keys.Length; i++)
        {
            int key = keys[i];
            Player p = NetworkRoomManager.GetPlayer(key);

            if (p.team == Team.red && redWinner == -100)
            {
                redWinner = key;
            }
            if (p.team == Team.blue && blueWinner == -100)
            {
                blueWinner = key;
            }

            // A player on neither team keeps index 0 and is not added to either total.
            int index = 0;
            Color c = ColorManager.Instance.redTeam;

            // Colours are relative: teammates get the blueTeam colour and opponents the redTeam
            // colour, whatever their actual team.
            if (p.team == NetworkManager.team)
                c = ColorManager.Instance.blueTeam;

            switch (p.team)
            {
                case Team.red:
                    index = redTeamI;
                    redTeamI++;
                    redTotalScore += p.xp;
                    break;
                case Team.blue:
                    index = blueTeamI;
                    blueTeamI++;
                    blueTotalScore += p.xp;
                    break;
            }

            // Clamping keeps the index inside rows. Any players past the last row are written onto
            // it, each overwriting the one before.
            index = Mathf.Clamp(index, 0, rows.Length - 1);

            LeaderBoardRow row = rows[index];

            row.container.gameObject.SetActive(true);
            row.begin.color = c;

            // The local player's row gets an opaque white background and highlighted text, while
            // every other row is tinted with its team colour at defaultAlpha. Text colours are set
            // on both branches because rows are reused across refreshes.
            if (key == PhotonNetwork.player.ID)
            {
                c = Color.white;
                row.rankIcon.color = selectedRowTextColor;
                row.score.color = selectedRowTextColor;
                row.kills.color = selectedRowTextColor;
                row.deaths.color = selectedRowTextColor;
                row.playerName.color = selectedRowTextColor;
            }
            else
            {
                c.a = defaultAlpha;
                row.rankIcon.color = Color.white;
                row.score.color = Color.white;
                row.kills.color = Color.white;
                row.deaths.color = Color.white;
                row.playerName.color = Color.white;
            }
            row.container.color = c;

            // Overall position in xp order across both teams, not the row index.
            row.rank.text = (rowI + 1).ToString();
            row.flag.sprite = FlagsManager.Instance.GetFlag(p.countryCode);
            // Rank values are treated as 1-based, hence the minus one for the sprite lookup.
            row.rankIcon.sprite = UISpriteManager.Instance.sprites.GetRank(p.rank - 1);
            row.score.text = p.xp.ToString("N0");
            row.playerName.text = p.name;
            row.kills.text = p.kills.ToString();
            row.deaths.text = p.deads.ToString();

            // The position is only recorded once the match is over, using the same overall count
            // shown in the rank text.
            if (NetworkManager.matchOver && PhotonNetwork.player.ID == key)
            {
                MyProfile.Instance.inGameData.leaderboardPosition = rowI + 1;
            }

            rowI++;
        }

        // The blue label always shows the local team's total and the red label the opponents'. For
        // example, local player on red with red 1200 and blue 900 puts 1,200 in blueTeamScore and
        // 900 in redTeamScore.
        if (NetworkManager.team == Team.red)
        {
            redTeamScore.text = blueTotalScore.ToString("N0");
            blueTeamScore.text = redTotalScore.ToString("N0");
        }
        else
        {
            redTeamScore.text = redTotalScore.ToString("N0");
            blueTeamScore.text = blueTotalScore.ToString("N0");
        }

        // The team with the higher summed xp wins. Blue is the default winner and is kept unless
        // red is strictly higher.
        if (NetworkManager.matchOver)
        {
            Team t = Team.blue;
            int winnerId = blueWinner;
            if (redTotalScore > blueTotalScore)
            {
                t = Team.red;
                winnerId = redWinner;
            }
            else if (redTotalScore == blueTotalScore)
            {
                t = Team.none; //When match is tied (DM only)
                // On equal totals no team wins, but a winner id is still picked between the two
                // top scorers. It is blue's unless red's has more xp, or the same xp while blue's
                // has more deaths.
                if ((int)NetworkRoomManager.GetPlayer(blueWinner).xp < (int)NetworkRoomManager.GetPlayer(redWinner).xp)
                {
                    winnerId = redWinner;
                }
                else if ((int)NetworkRoomManager.GetPlayer(blueWinner).xp == (int)NetworkRoomManager.GetPlayer(redWinner).xp && (int)NetworkRoomManager.GetPlayer(blueWinner).deads > (int)NetworkRoomManager.GetPlayer(redWinner).deads)
                {
                    winnerId = redWinner;
                }
            }

            // Determine team score for EP reports
            MyProfile.epValues.team_score = NetworkManager.team == Team.red ? redTotalScore : blueTotalScore;
            MyProfile.epValues.opponent_team_score = NetworkManager.team == Team.red ? blueTotalScore : redTotalScore;

            MyProfile.Instance.inGameData.matchEnded = true;

            // The result compares the winning team with the local player's team as stored in
            // matchInfo.
            if (t == Team.none)
                MyProfile.Instance.inGameData.result = MatchResult.tie;
            else if (t == NetworkRoomManager.GetPlayer(PhotonNetwork.player.ID).team)
                MyProfile.Instance.inGameData.result = MatchResult.win;
            else
                MyProfile.Instance.inGameData.result = MatchResult.lose;

            MyProfile.Instance.inGameData.matchType = NetworkManager.matchType;

            // Searches the spawned vehicles for the winner's tank to snapshot its name, pattern,
            // decal and type. If none matches, NetworkRoomManager.winner is left unchanged.
            for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
            {
                NetworkTank gm = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                if (gm.MyId() == winnerId)
                {
                    Player p = NetworkRoomManager.GetPlayer(winnerId);
                    NetworkRoomManager.winner = new MatchEndedPlayer
                    {
                        name = p.name,
                        legionName = p.legionName,
                        countryCode = p.countryCode,
                        vehicleName = gm.vehicleName,
                        patternId = (int)gm.patternId,
                        decallId = (int)gm.decalId,
                        type = gm.tankController.preferedType,
                        team = p.team,
                        isMine = (PhotonNetwork.player.ID == winnerId)
                    };
                }
            }
        }
    }

    /// <summary>
    /// Same row layout, colours and tie-break as the team view. Here the rows are always cleared
    /// first, and the displayed totals and the winning side come from DominationManager scores
    /// instead of summed xp.
    /// </summary>
    void DominationUpdate()
    {
        int[] keys = SortedKeys();

        int rowI = 0;
        int redTeamI = 0;
        int blueTeamI = 5;

        int redTotalScore = 0;
        int blueTotalScore = 0;

        if (NetworkManager.team == Team.blue)
        {
            blueTeamI = 0;
            redTeamI = 5;
        }

        for (int i = 0; i < rows.Length; i++)
        {
            rows[i].container.gameObject.SetActive(false);
        }

        int redWinner = -100;
        int blueWinner = -100;

        for (int i = 0; i < keys.Length; i++)
        {
            int key = keys[i];
            Player p = NetworkRoomManager.GetPlayer(key);

            if (p.team == Team.red && redWinner == -100)
            {
                redWinner = key;
            }
            if (p.team == Team.blue && blueWinner == -100)
            {
                blueWinner = key;
            }

            int index = 0;
            Color c = ColorManager.Instance.redTeam;
            if (p.team == NetworkManager.team)
                c = ColorManager.Instance.blueTeam;

            switch (p.team)
            {
                case Team.red:
                    index = redTeamI;
                    redTeamI++;
                    redTotalScore += p.xp;
                    break;
                case Team.blue:
                    index = blueTeamI;
                    blueTeamI++;
                    blueTotalScore += p.xp;
                    break;
            }

            index = Mathf.Clamp(index, 0, rows.Length - 1);

            LeaderBoardRow row = rows[index];

            row.container.gameObject.SetActive(true);
            row.begin.color = c;

            if (key == PhotonNetwork.player.ID)
            {
                c = Color.white;
                row.rankIcon.color = selectedRowTextColor;
                row.score.color = selectedRowTextColor;
                row.kills.color = selectedRowTextColor;
                row.deaths.color = selectedRowTextColor;
                row.playerName.color = selectedRowTextColor;
            }
            else
            {
                c.a = defaultAlpha;
                row.rankIcon.color = Color.white;
                row.score.color = Color.white;
                row.kills.color = Color.white;
                row.deaths.color = Color.white;
                row.playerName.color = Color.white;
            }
            row.container.color = c;

            row.rank.text = (rowI + 1).ToString();
            row.flag.sprite = FlagsManager.Instance.GetFlag(p.countryCode);
            row.rankIcon.sprite = UISpriteManager.Instance.sprites.GetRank(p.rank - 1);
            row.score.text = p.xp.ToString("N0");
            row.playerName.text = p.name;
            row.kills.text = p.kills.ToString();
            row.deaths.text = p.deads.ToString();

            if (NetworkManager.matchOver && PhotonNetwork.player.ID == key)
            {
                MyProfile.Instance.inGameData.leaderboardPosition = rowI + 1;
            }

            rowI++;
        }

        if (NetworkManager.team == Team.red)
        {
            // Same relative labelling as the team view, using the domination scores.
            redTeamScore.text = DominationManager.blueScore.ToString("N0");
            blueTeamScore.text = DominationManager.redScore.ToString("N0");
        }
        else
        {
            redTeamScore.text = DominationManager.redScore.ToString("N0");
            blueTeamScore.text = DominationManager.blueScore.ToString("N0");
        }

        if (NetworkManager.matchOver)
        {
            Team t = Team.blue;
            int winnerId = blueWinner;
            // The winning side is decided by domination score, but the tie-break between top
            // scorers still uses xp and deaths.
            if (DominationManager.redScore > DominationManager.blueScore)
            {
                t = Team.red;
                winnerId = redWinner;
            }
            else if (DominationManager.redScore == DominationManager.blueScore)
            {
                t = Team.none; //When match is tied
                if ((int)NetworkRoomManager.GetPlayer(blueWinner).xp < (int)NetworkRoomManager.GetPlayer(redWinner).xp)
                {
                    winnerId = redWinner;
                }
                else if ((int)NetworkRoomManager.GetPlayer(blueWinner).xp == (int)NetworkRoomManager.GetPlayer(redWinner).xp && (int)NetworkRoomManager.GetPlayer(blueWinner).deads > (int)NetworkRoomManager.GetPlayer(redWinner).deads)
                {
                    winnerId = redWinner;
                }
            }

            // Determine team score for EP reports
            MyProfile.epValues.team_score = NetworkManager.team == Team.red ? redTotalScore : blueTotalScore;
            // As with team_score above, opponent_team_score comes from summed player xp, not from
            // the domination scores shown on the board.
            MyProfile.epValues.opponent_team_score = NetworkManager.team == Team.red ? blueTotalScore : redTotalScore;

            MyProfile.Instance.inGameData.matchEnded = true;

            if (t == Team.none)
                MyProfile.Instance.inGameData.result = MatchResult.tie;
            else if (t == NetworkRoomManager.GetPlayer(PhotonNetwork.player.ID).team)
                MyProfile.Instance.inGameData.result = MatchResult.win;
            else
                MyProfile.Instance.inGameData.result = MatchResult.lose;

            MyProfile.Instance.inGameData.matchType = NetworkManager.matchType;

            for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
            {
                NetworkTank gm = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                if (gm.MyId() == winnerId)
                {
                    Player p = NetworkRoomManager.GetPlayer(winnerId);
                    NetworkRoomManager.winner = new MatchEndedPlayer
                    {
                        name = p.name,
                        legionName = p.legionName,
                        countryCode = p.countryCode,
                        vehicleName = gm.vehicleName,
                        patternId = (int)gm.patternId,
                        decallId = (int)gm.decalId,
                        type = gm.tankController.preferedType,
                        team = p.team,
                        isMine = (PhotonNetwork.player.ID == winnerId)
                    };
                }
            }
        }
    }

    /// <summary>
    /// One list in xp order with every row tinted alike, used for both free-for-all and boss
    /// matches. Rows after the last player are hidden at the end rather than cleared up front.
    /// </summary>
    void FreeForAllUpdate()
    {
        int[] keys = SortedKeys();

        int index = 0;
        int winnerId = -100;

        for (int i = 0; i < keys.Length; i++)
        {
            int key = keys[i];
            // The winner is the highest-xp player whose id is not Const.KaijuId.
            if (winnerId == -100 && key != Const.KaijuId)
            {
                winnerId = key;
            }

            Player p = NetworkRoomManager.GetPlayer(key);

            // Keeps the index inside rows. Players past the last row all land on it, and each
            // overwrites the one before.
            index = Mathf.Clamp(index, 0, rows.Length - 1);

            LeaderBoardRow row = rows[index];

            row.container.gameObject.SetActive(true);

            Color c = ColorManager.Instance.blueTeam;
            row.begin.color = c;

            if (key == PhotonNetwork.player.ID)
            {
                c = Color.white;
                row.rankIcon.color = selectedRowTextColor;
                row.score.color = selectedRowTextColor;
                row.kills.color = selectedRowTextColor;
                row.deaths.color = selectedRowTextColor;
                row.playerName.color = selectedRowTextColor;
            }
            else
            {
                c.a = defaultAlpha;
                row.rankIcon.color = Color.white;
                row.score.color = Color.white;
                row.kills.color = Color.white;
                row.deaths.color = Color.white;
                row.playerName.color = Color.white;
            }
            row.container.color = c;

            // The rank text follows the row index, so it matches the xp order.
            row.rank.text = (index + 1).ToString();
            row.flag.sprite = FlagsManager.Instance.GetFlag(p.countryCode);
            row.rankIcon.sprite = UISpriteManager.Instance.sprites.GetRank(p.rank - 1);
            row.score.text = p.xp.ToString("N0");
            row.playerName.text = p.name;
            row.kills.text = p.kills.ToString();
            row.deaths.text = p.deads.ToString();

            // The end-of-match records are written only while the local player's own row is
            // processed. By then winnerId has already been taken from an earlier or the same key.
            if (NetworkManager.matchOver && PhotonNetwork.player.ID == key)
            {
                for (int e = 0; e < GamePool.Instance.vehicles.Count; e++)
                {
                    NetworkTank gm = GamePool.Instance.vehicles[e].GetComponent<NetworkTank>();
                    if (gm.MyId() == winnerId)
                    {
                        Player winner = NetworkRoomManager.GetPlayer(winnerId);
                        NetworkRoomManager.winner = new MatchEndedPlayer
                        {
                            name = winner.name,
                            legionName = winner.legionName,
                            type = gm.tankController.preferedType,
                            countryCode = winner.countryCode,
                            vehicleName = gm.vehicleName,
                            patternId = (int)gm.patternId,
                            decallId = (int)gm.decalId,
                            team = winner.team,
                            isMine = (PhotonNetwork.player.ID == winnerId)
                        };
                    }
                }
                MyProfile.Instance.inGameData.matchEnded = true;
                MyProfile.Instance.inGameData.leaderboardPosition = index + 1;
                MyProfile.Instance.inGameData.matchType = NetworkManager.matchType;
                // Finishing in the top three counts as a win and anything lower as a loss; for
                // example, fourth place gives lose.
                if ((int)MyProfile.Instance.inGameData.leaderboardPosition <= 3)
                {
                    MyProfile.Instance.inGameData.result = MatchResult.win;
                }
                else
                {
                    MyProfile.Instance.inGameData.result = MatchResult.lose;
                }
            }
            index++;
        }

        // Hides the unused rows; index already equals the number of filled rows here.
        for (; index < rows.Length; index++)
        {
            rows[index].container.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns player ids ordered by xp, highest first, using a bubble sort on [id, xp] pairs. The
    /// strict comparison keeps equal-xp players in dictionary enumeration order; for example,
    /// {7:50, 3:90, 9:50} yields [3, 7, 9]. An empty matchInfo gives an empty array.
    /// </summary>
    int[] SortedKeys()
    {
        int[][] keys = new int[NetworkRoomManager.matchInfo.Count][];
        int k = 0;

        foreach (var item in NetworkRoomManager.matchInfo)
        {
            keys[k] = new int[] { item.Key, item.Value.xp };
            k++;
        }

        int[] tmp;
        for (int i = 0; i < keys.Length - 1; i++)
        {
            // After pass i, the last i entries are already in place, so the inner loop stops short
            // of them.
            for (int j = 1; j < (keys.Length - i); j++)
            {
                if (keys[j - 1][1] < keys[j][1])
                {
                    tmp = keys[j - 1];
                    keys[j - 1] = keys[j];
                    keys[j] = tmp;
                }
            }
        }

        int[] sortedKeys = new int[keys.Length];

        for (int i = 0; i < sortedKeys.Length; i++)
        {
            sortedKeys[i] = keys[i][0];
        }

        return sortedKeys;
    }

    /// <summary>
    /// Returns the fraction of players ranked above id: 0 for the leader, and 0.25 for second of
    /// four. Returns -1 when id is not in matchInfo.
    /// </summary>
    public float GetMyPosPercent(int id)
    {
        int[] keys = SortedKeys();
        int e = keys.Length;
        for (int i = e - 1; i >= 0; i--)
        {
            if (id == keys[i])
            {
                return (float)i / (float)e;
            }
        }
        return -1;
    }

    /// <summary>
    /// With getWinnerOnly true the board is hidden, and OnDisable stops the loop, but the mode
    /// routine still runs so the result and winner are recorded. Otherwise the board is shown,
    /// which starts the refresh loop through OnEnable.
    /// </summary>
    public void ShowLeaderBoardInfo(bool getWinnerOnly = false)
    {
        if (!gameObject.activeSelf && !getWinnerOnly)
        {
            gameObject.SetActive(true);
        }
        else if (getWinnerOnly && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }

        // At match end the refresh loop is stopped, so this call's rows stay as the final board
        // and the continue button leads on.
        if (!getWinnerOnly && NetworkManager.matchOver)
        {
            continueButton.SetActive(true);
            StopAllCoroutines();
        }

        switch (NetworkManager.matchType)
        {
            // Boss matches share the free-for-all list.
            case MatchType.freeForAll:
            case MatchType.boss:
                FreeForAllUpdate();
                break;
            case MatchType.domination:
                DominationUpdate();
                break;
            case MatchType.teamDeathMatch:
                TeamDeathMatchUpdate(getWinnerOnly);
                return;
        }
    }
}

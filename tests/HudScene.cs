using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The match HUD as the battle scene holds it, built through the real components.</summary>
static class HudScene
{
    public static Sprite[] Sprites(int n)
    {
        var s = new Sprite[n];
        for (int i = 0; i < n; i++) s[i] = Sprite.Create(null, new Rect(), Vector2.zero);
        return s;
    }

    /// <summary>Managers and the HUD of a battle (network managers asleep: no connecting).</summary>
    public static void Match()
    {
        Scene.Add<MyProfile>("MyProfile");
        Scene.Add<SoundManager>("Sound");
        Scene.Add<LoaderScreen>("Loader");
        Scene.Add<FlagsManager>("Flags");
        Scene.Add<EmojiManager>("Emojis");
        Scene.Add<GamePool>("GamePool");
        Scene.Add<UISpriteManager>("Sprites").sprites = new UISpriteLibrary { weapons = Sprites(30), ranks = Sprites(8), divisions = Sprites(6) };
        var nm = Scene.Add<NetworkManager>("NetworkManager");
        nm.gameObject.AddComponent<InRoomTime>();
        nm.enabled = false;
        Scene.Add<NetworkRoomManager>("Room").enabled = false;
        Transform c = Scene.Add<Canvas>("Canvas").transform;
        Scene.Add<TouchJoystick>("Joystick", c).enabled = false;

        var top = Scene.Add<TopBar>("TopBar", c);
        var boss = top.gameObject.AddComponent<BossLifeBar>();
        boss.Set("bar", Scene.Add<Image>("Bar", Scene.Add<Image>("BossBar", top.transform).transform)).Fill();
        Scene.Add<Image>("Icon", boss.Get<Text>("bossName").transform);
        top.Set("matchEndCountDown", Scene.Add<MatchEndCountDown>("EndCountDown", top.transform).Fill());
        top.matchEndCountDown().gameObject.SetActive(false);
        top.matchTypeTitle = Scene.Add<GlitchText>("MatchType", top.transform);
        top.Fill().Get<GameObject>("menu").SetActive(false);
        Scene.Add<Button>("Hurry", c).gameObject.AddComponent<HurryButton>();

        var kill = Scene.Add<Image>("KillMessage", c).gameObject.AddComponent<KillMessage>();
        Scenes.WithChildren(Scenes.Obj("FirstBlood", kill.transform, false), typeof(Text), typeof(Image), typeof(Text));
        kill.Set("img", Sprites(5));
        Scene.Add<CashCounter>("Cash", c).Fill();
        Scene.Add<DiamondCounter>("Diamonds", c).Fill();

        var over = Scene.Add<GameOverScript>("GameOver", c);
        over.Set("respawnNowBtn", Scenes.WithChildren(Scenes.Obj("RespawnNow", over.transform), typeof(Text), typeof(Image), typeof(Image)).AddComponent<Button>());
        over.Set("killYouTxt", Scenes.WithChildren(Scenes.Obj("KillYou", over.transform), typeof(Text), typeof(Text)).AddComponent<Text>());
        over.Set("personalRanking", Scene.Add<Text>("Ranking", Scenes.Obj("RankingPanel", over.transform).transform));
        over.Fill().gameOverScreen.SetActive(false);

        var board = Scene.Add<GameLeaderboard>("Leaderboard", c);
        Transform table = Scenes.Obj("Table", board.transform).transform;
        for (int i = 0; i < 10; i++)
        {
            GameObject row = Scenes.Obj("Row", Scenes.Obj("Slot" + i, table).transform);
            row.AddComponent<Image>();
            Scenes.WithChildren(row, typeof(Image), typeof(Text), typeof(Image), typeof(Image), typeof(Text), typeof(Text), typeof(Text), typeof(Text));
        }
        board.Set("table", table).Fill().Get<GameObject>("continueButton").AddComponent<Button>().gameObject.AddComponent<GameOverContinueBtn>();

        var result = Scene.Add<ResultScreen>("ResultScreen", c);
        var rows = new List<ResultScreenRow>();
        foreach (ResultRowType type in Enum.GetValues(typeof(ResultRowType)))
            rows.Add(Scene.Add<ResultScreenRow>(type + "Row", result.transform).Set("type", type).Fill());
        result.Set("rightGridRows", rows.ToArray())
            .Set("rewardsGrid", new[] { Scenes.Obj("RewardMoney", result.transform), Scenes.Obj("RewardDiamonds", result.transform) })
            .Set("vipGos", new[] { Scenes.WithChildren(Scenes.Obj("Vip", result.transform), typeof(Text)) })
            .Set("divisionIcon", Scene.Add<UIMedalItem>("Division", result.transform).Fill())
            .Set("rankIcon", Scene.Add<UIRankIcon>("Rank", result.transform).Fill())
            .Fill();
    }

    static MatchEndCountDown matchEndCountDown(this TopBar top) => top.Get<MatchEndCountDown>("matchEndCountDown");
}

using UnityEngine;

/// <summary>The match HUD as the battle scene holds it, built through the real components.</summary>
static class HudScene
{
    /// <summary>Managers and the HUD of a battle (network managers asleep: no connecting).</summary>
    public static void Match()
    {
        Scene.Add<MyProfile>("MyProfile");
        Scene.Add<SoundManager>("Sound");
        Scene.Add<LoaderScreen>("Loader");
        Scene.Add<FlagsManager>("Flags");
        Scene.Add<EmojiManager>("Emojis");
        Scene.Add<GamePool>("GamePool");
        Scene.Add<UISpriteManager>("Sprites").sprites = BattleScene.Icons();
        var nm = Scene.Add<NetworkManager>("NetworkManager");
        nm.gameObject.AddComponent<InRoomTime>();
        nm.enabled = false;
        Scene.Add<NetworkRoomManager>("Room").enabled = false;
        Transform c = Scene.Add<Canvas>("Canvas").transform;
        Scene.Add<TouchJoystick>("Joystick", c).enabled = false;
        BattleScene.BuildTopBar(c);
        Scene.Add<HurryButton>("Hurry", c);
        BattleScene.BuildKillMessage(c);
        Scene.Add<CashCounter>("Cash", c).Fill();
        Scene.Add<DiamondCounter>("Diamonds", c).Fill();
        BattleScene.BuildGameOver(c);
        BattleScene.BuildLeaderboard(c);
        BattleScene.BuildResult(c);
    }
}

using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A quick match from the menu (the example's scenes), with the helpers the bot and tech tests share.</summary>
static class NpcMatch
{
    /// <summary>Seed 2 gives free-for-all, 3 the boss match; the given number of bots join. profile runs on the menu's profile first.</summary>
    public static void Start(int seed, int bots, Action<PlayerProfile> profile = null)
    {
        UnityEngine.Random.InitState(seed);
        Engine.BuildScene(MenuScene.Build);
        Engine.Step(0.05f);
        // A player past the tutorial and the first match.
        MyProfile.Instance.profile.tutorialStep = 1;
        MyProfile.Instance.profile.battles = 1;
        profile?.Invoke(MyProfile.Instance.profile);
        Scene.Menu<Button>("MainMenu/QuickMatch").onClick.Invoke();
        for (int i = 0; i < 4000 && (!GamePool.Instance || GamePool.Instance.npcs.Count < bots); i++) Engine.Step(0.05f);
        // No more bots join.
        NetworkRoomManager.Instance.Set("maxNpcCount", 0);
        Engine.Step(0.05f);
    }

    public static NetworkTank Bot(int i) { return GamePool.Instance.npcs[i].GetComponent<NetworkTank>(); }

    /// <summary>Bots stop thinking and stand where they are put (or far away in a corner).</summary>
    public static void Park(params Vector3[] at)
    {
        for (int i = 0; i < GamePool.Instance.npcs.Count; i++)
        {
            GamePool.Instance.npcs[i].Enabled(false);
            GamePool.Instance.npcs[i].transform.position = i < at.Length ? at[i] : new Vector3(-25f, 0f, 25f);
        }
    }

    /// <summary>Damage as the game sends it: negative is a percent of the max hp.</summary>
    public static void Hit(NetworkTank t, short damage, int from)
    {
        t.photonView.RPC("AddDamage", PhotonTargets.All, damage, (byte)from, (byte)WeaponType.cannon, (byte)0);
    }
}

public class NpcTests
{
    public NpcTests() { Scene.Fresh(); }

    [Fact]
    public void BotsSpotThePlayerChaseItAndShootIt()
    {
        NpcMatch.Start(2, 7);
        NetworkTank me = Scene.Me;
        Scene.RunUntil(() => me.hp < me.playerHp, 60f);

        Assert.True(me.hp < me.playerHp);
        Assert.Contains(GamePool.Instance.npcs, n => n.targetPlayer == me.transform);
        Scene.NoExceptions();
    }

    [Fact]
    public void ARevivedBotAutoSkillsTheLeaderDownAndTheLastUp()
    {
        NpcMatch.Start(2, 2, p => { p.leagueXP = 1500; p.xp = 2000; });
        NetworkTank leader = NpcMatch.Bot(0), last = NpcMatch.Bot(1);
        NetworkRoomManager.matchInfo[leader.MyId()].xp = 100000;
        NetworkRoomManager.matchInfo[last.MyId()].xp = -1;
        Assert.Equal(0.5f, leader.tankController.npcVehicle.Get<float>("currentSkill"));

        NpcMatch.Hit(leader, -100, 1);
        NpcMatch.Hit(last, -100, 1);
        Engine.Run(1f, 0.05f);
        Assert.True(leader.dead);
        Assert.False(leader.tankController.npcVehicle.enabled);

        Engine.Run(11f, 0.05f);
        Assert.False(leader.dead);
        Assert.True(leader.tankController.npcVehicle.enabled);
        Assert.Equal(0.4f, leader.tankController.npcVehicle.Get<float>("currentSkill"), 4);
        Assert.Equal(0.6f, last.tankController.npcVehicle.Get<float>("currentSkill"), 4);
        Scene.NoExceptions();
    }

    [Fact]
    public void BotsPassToTheNewMasterClientAndComeBack()
    {
        NpcMatch.Start(2, 2);
        NPCVehicle bot = GamePool.Instance.npcs[0];
        PhotonPlayer other = PhotonNetwork.AddRemotePlayer("Other");

        PhotonNetwork.SetMasterClient(other);
        Engine.Step(0.05f);
        Assert.False(bot.enabled);
        Assert.True(bot.GetComponent<Rigidbody>().isKinematic);
        Vector3 at = bot.transform.position;
        Engine.Run(3f, 0.05f);
        Vector3 moved = bot.transform.position - at;
        Assert.True(new Vector2(moved.x, moved.z).magnitude < 0.01f, "moved " + moved);

        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        Engine.Step(0.05f);
        Assert.True(bot.enabled);
        Assert.False(bot.GetComponent<Rigidbody>().isKinematic);

        // A bot that is dead when the master comes back neither drives nor hunts until it revives.
        NpcMatch.Hit(NpcMatch.Bot(0), -100, 1);
        Engine.Run(1f, 0.05f);
        PhotonNetwork.SetMasterClient(other);
        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        Scene.Me.transform.position = bot.transform.position + new Vector3(8f, 0f, 0f);
        Engine.Run(5f, 0.05f);
        Assert.True(NpcMatch.Bot(0).dead);
        Assert.False(bot.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
        Assert.Null(bot.targetPlayer);
        Scene.NoExceptions();
    }
}

/*
 * Names every menu screen; values run in declaration order from MainMenu at 0 to Mailbox at 27.
 */
using UnityEngine;
using UnityEngine.UI;

public enum ScreenType
{
    MainMenu,
    Garage,
    Armory,
    Options,
    Leaderboards,
    Honor,
    Showroom,
    Store,
    DailyBonus,
    GameServices,
    PlayerProfile,
    Energy,
    Chat,
    Facebook,
    VehicleStage,
    Technology,
    Custom,
    GameMode,
    Missions,
    LevelUp,
    RankList,
    Legions,
    LegionMatch,
    OtherPlayerProfile,
    OtherLegion,
    Vip,
    SpecialOffer,
    Mailbox
}

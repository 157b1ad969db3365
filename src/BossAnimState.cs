/// <summary>
/// Values are the bytes of the AnimateMonster RPC: 0 idle, 1 walk, 2 attack, 3 attack_aoe, 4 death, 7 attack_melee.
/// </summary>
public enum BossAnimState
{
    idle = 0,
    walk = 1,
    attack = 2,
    attack_aoe = 3,
    death = 4,
    attack_melee = 7
}

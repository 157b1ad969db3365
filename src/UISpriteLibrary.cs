using UnityEngine;

/// <summary>
/// The UI's icon sets: arrays indexed by weapon type, rank index (rank - 1), division, tech, decal
/// and pattern, and the currency icons. A missing entry gives null (an empty image).
/// </summary>
[System.Serializable]
public class UISpriteLibrary
{
    public Sprite[] weapons;
    public Sprite[] ranks;
    public Sprite[] divisions;
    public Sprite[] techs;
    public Texture[] decalsPV;
    public Texture[] patterns;

    public Sprite mn;   // money
    public Sprite dm;   // diamonds
    public Sprite fl;   // fuel
    public Sprite vp;   // VIP points

    public Sprite GetWeapon(WeaponType type) { return Get(weapons, (int)type); }
    public Sprite GetRank(int rankIndex) { return Get(ranks, rankIndex); }
    public Sprite GetDivision(int division) { return Get(divisions, division); }
    public Sprite GetTech(Tech tech) { return Get(techs, (int)tech); }
    public Texture GetDecalPV(int id) { return Get(decalsPV, id); }
    public Texture GetPattern(int id) { return Get(patterns, id); }

    static T Get<T>(T[] items, int i) where T : class
    {
        return items != null && i >= 0 && i < items.Length ? items[i] : null;
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
    /// <summary>Characters of a link code: no 0/O or 1/I, so a code read aloud is not mistaken.</summary>
    public const string CustomIdAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    /// <summary>
    /// Packs the horizontal direction from target towards from into a byte: 256 steps of a full turn,
    /// 0 is +z (north), 64 is +x.
    /// </summary>
    public static byte ByteAngle(this Vector3 target, Vector3 from)
    {
        Vector3 d = from - target;
        if (d.x == 0f && d.z == 0f) return 0;
        float angle = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        if (angle < 0f) angle += 360f;
        return (byte)(Mathf.RoundToInt(angle / 360f * 256f) & 255);
    }

    /// <summary>The unit horizontal direction a ByteAngle byte stands for.</summary>
    public static Vector3 ByteAngleVector(byte angle)
    {
        float rad = angle / 256f * 2f * Mathf.PI;
        return new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
    }

    /// <summary>True when a water surface (a floor collider tagged "water") lies within radius of pos.</summary>
    public static bool OnWater(Vector3 pos, float radius = 1f)
    {
        foreach (Collider c in Physics.OverlapSphere(pos, radius, GameParams.Instance.floor.value))
            if (c.CompareTag("water")) return true;
        return false;
    }

    /// <summary>Player level (1-based) for the xp, from TitleData's level table.</summary>
    public static int GetLevel(ulong xp)
    {
        return IndexInTable(TitleData.levelTable, xp);
    }

    /// <summary>Rank (1-based) for the xp, from TitleData's rank table.</summary>
    public static int GetRank(ulong xp)
    {
        return IndexInTable(TitleData.rankTable, xp);
    }

    /// <summary>VIP level (at least 1) for the VIP points, from TitleData's vip table.</summary>
    public static int GetVipLevel(ulong vp)
    {
        return IndexInTable(TitleData.vipTable, vp);
    }

    // Count of thresholds reached; the first threshold is 0, so the result is at least 1.
    static int IndexInTable(ulong[] table, ulong value)
    {
        int n = 0;
        if (table != null)
        {
            while (n < table.Length && table[n] <= value) n++;
        }
        return n < 1 ? 1 : n;
    }

    /// <summary>Slides the scroll content to targetX over a quarter second.</summary>
    public static IEnumerator AnimateScroller(ScrollRect scroll, float targetX)
    {
        RectTransform content = scroll.content;
        float startX = content.anchoredPosition.x;
        const float duration = 0.25f;
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            Vector2 p = content.anchoredPosition;
            p.x = Mathf.Lerp(startX, targetX, t / duration);
            content.anchoredPosition = p;
            yield return null;
        }
        Vector2 end = content.anchoredPosition;
        end.x = targetX;
        content.anchoredPosition = end;
    }

    /// <summary>Display name of a map scene: "map_green_valley" gives "GREEN VALLEY".</summary>
    public static string FormattedMapName(string mapName)
    {
        if (string.IsNullOrEmpty(mapName)) return string.Empty;
        string s = mapName;
        if (s.StartsWith("map_", System.StringComparison.OrdinalIgnoreCase)) s = s.Substring(4);
        return s.Replace('_', ' ').ToUpperInvariant();
    }

    static readonly string[] roman = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };

    /// <summary>The division's number as shown on the medal: division 0 is "I".</summary>
    public static string GetDivisionNumberText(int division)
    {
        if (division < 0) division = 0;
        return division < roman.Length ? roman[division] : (division + 1).ToString();
    }

    /// <summary>A profile statistic for display: 9,999 then 12.3K, 4.5M.</summary>
    public static string GetFormattedNumber(ulong value)
    {
        if (value < 10000) return value.ToString("N0");
        if (value < 1000000) return (value / 1000f).ToString("0.#") + "K";
        return (value / 1000000f).ToString("0.#") + "M";
    }

    /// <summary>
    /// Checks the format of a link code as MyProfile.GenerateCustomLink makes it: "XXXX-XXXX" from
    /// CustomIdAlphabet (letters in any case).
    /// </summary>
    public static bool ValidateCustomId(string id)
    {
        if (id == null) return false;
        id = id.Trim().ToUpperInvariant();
        if (id.Length != 9 || id[4] != '-') return false;
        for (int i = 0; i < id.Length; i++)
        {
            if (i != 4 && CustomIdAlphabet.IndexOf(id[i]) < 0) return false;
        }
        return true;
    }
}

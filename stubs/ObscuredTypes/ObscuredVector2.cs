// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredVector2 holds a plain x and y (no encryption).
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Converts implicitly to and from Vector2, compares x and y with exact ==, and prints as
    /// Vector2 does.
    /// </summary>
    [Serializable]
    public struct ObscuredVector2 : IEquatable<ObscuredVector2>
    {
        public float x;
        public float y;

        public static implicit operator ObscuredVector2(Vector2 value) { return new ObscuredVector2 { x = value.x, y = value.y }; }
        public static implicit operator Vector2(ObscuredVector2 obscured) { return new Vector2(obscured.x, obscured.y); }

        public bool Equals(ObscuredVector2 other) { return x == other.x && y == other.y; }
        public override bool Equals(object obj) { return obj is ObscuredVector2 other && Equals(other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return ((Vector2)this).ToString(); }
    }
}

// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredULong holds a plain ulong (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Converts implicitly to and from ulong; Equals, GetHashCode and ToString all come straight
    /// from the one stored ulong.
    /// </summary>
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredULong, ulong>))]
    public struct ObscuredULong : IEquatable<ObscuredULong>, IObscuredValue<ObscuredULong, ulong>
    {
        [SerializeField] private ulong value;

        private ObscuredULong(ulong value) { this.value = value; }

        ulong IObscuredValue<ObscuredULong, ulong>.Plain { get { return value; } }
        static ObscuredULong IObscuredValue<ObscuredULong, ulong>.FromPlain(ulong value) { return new ObscuredULong(value); }

        public static implicit operator ObscuredULong(ulong value) { return new ObscuredULong(value); }
        public static implicit operator ulong(ObscuredULong obscured) { return obscured.value; }

        public bool Equals(ObscuredULong other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredULong other && Equals(other); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }
}

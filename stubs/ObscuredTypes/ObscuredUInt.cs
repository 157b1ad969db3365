// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredUInt holds a plain uint (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredUInt, uint>))]
    public struct ObscuredUInt : IEquatable<ObscuredUInt>, IObscuredValue<ObscuredUInt, uint>
    {
        /// <summary>
        /// The uint sits in memory as is, so its bits can be read or changed directly, unlike
        /// ACTk's encrypted field.
        /// </summary>
        [SerializeField] private uint value;

        private ObscuredUInt(uint value) { this.value = value; }

        uint IObscuredValue<ObscuredUInt, uint>.Plain { get { return value; } }
        static ObscuredUInt IObscuredValue<ObscuredUInt, uint>.FromPlain(uint value) { return new ObscuredUInt(value); }

        public static implicit operator ObscuredUInt(uint value) { return new ObscuredUInt(value); }
        public static implicit operator uint(ObscuredUInt obscured) { return obscured.value; }

        public bool Equals(ObscuredUInt other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredUInt other && Equals(other); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }
}

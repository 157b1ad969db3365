// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredInt holds a plain int (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredInt, int>))]
    public struct ObscuredInt : IEquatable<ObscuredInt>, IObscuredValue<ObscuredInt, int>
    {
        [SerializeField] private int value;

        private ObscuredInt(int value) { this.value = value; }

        int IObscuredValue<ObscuredInt, int>.Plain { get { return value; } }
        static ObscuredInt IObscuredValue<ObscuredInt, int>.FromPlain(int value) { return new ObscuredInt(value); }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt obscured) { return obscured.value; }
        public static implicit operator ObscuredFloat(ObscuredInt obscured) { return obscured.value; }
        /// <summary>
        /// Adds one to the plain value and wraps past int.MaxValue in an unchecked context; ACTk's
        /// operator also encrypts the result.
        /// </summary>
        public static ObscuredInt operator ++(ObscuredInt obscured) { return new ObscuredInt(obscured.value + 1); }
        public static ObscuredInt operator --(ObscuredInt obscured) { return new ObscuredInt(obscured.value - 1); }

        public bool Equals(ObscuredInt other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredInt other && Equals(other); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
}

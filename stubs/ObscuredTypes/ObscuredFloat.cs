// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredFloat holds a plain float (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredFloat, float>))]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>, IObscuredValue<ObscuredFloat, float>
    {
        /// <summary>
        /// Held as a plain float, so there is no crypto key to change; the ACTk type can re-encrypt
        /// itself under a new key.
        /// </summary>
        [SerializeField] private float value;

        private ObscuredFloat(float value) { this.value = value; }

        float IObscuredValue<ObscuredFloat, float>.Plain { get { return value; } }
        static ObscuredFloat IObscuredValue<ObscuredFloat, float>.FromPlain(float value) { return new ObscuredFloat(value); }

        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat obscured) { return obscured.value; }

        public bool Equals(ObscuredFloat other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredFloat other && Equals(other); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
}

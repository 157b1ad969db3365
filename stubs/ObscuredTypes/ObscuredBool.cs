// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredBool holds a plain bool (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredBool, bool>))]
    public struct ObscuredBool : IEquatable<ObscuredBool>, IObscuredValue<ObscuredBool, bool>
    {
        /// <summary>
        /// Unity stores and serializes this as a plain bool, and nothing here reports changes to
        /// ObscuredCheatingDetector, as the ACTk type can.
        /// </summary>
        [SerializeField] private bool value;

        private ObscuredBool(bool value) { this.value = value; }

        bool IObscuredValue<ObscuredBool, bool>.Plain { get { return value; } }
        static ObscuredBool IObscuredValue<ObscuredBool, bool>.FromPlain(bool value) { return new ObscuredBool(value); }

        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool obscured) { return obscured.value; }

        public bool Equals(ObscuredBool other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredBool other && Equals(other); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }
}

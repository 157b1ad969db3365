// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredString holds a plain string (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredString, string>))]
    public sealed class ObscuredString : IEquatable<ObscuredString>, IObscuredValue<ObscuredString, string>
    {
        /// <summary>
        /// Holds the caller's string as is; ACTk's ObscuredString keeps only an encrypted copy of
        /// the characters along with a key.
        /// </summary>
        [SerializeField] private string value;

        private ObscuredString(string value) { this.value = value; }

        string IObscuredValue<ObscuredString, string>.Plain { get { return value; } }
        static ObscuredString IObscuredValue<ObscuredString, string>.FromPlain(string value) { return value; }

        public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
        public static implicit operator string(ObscuredString obscured) { return obscured == null ? null : obscured.value; }

        public bool Equals(ObscuredString other) { return other is not null && value == other.value; }
        public override bool Equals(object obj) { return Equals(obj as ObscuredString); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value; }
    }
}

// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): ObscuredShort holds a plain short (no encryption).
using System;
using System.Text.Json.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable, JsonConverter(typeof(ObscuredJsonConverter<ObscuredShort, short>))]
    public struct ObscuredShort : IEquatable<ObscuredShort>, IObscuredValue<ObscuredShort, short>
    {
        /// <summary>
        /// A plain short in memory and in Unity's serialized data; the ACTk struct keeps only an
        /// encrypted value and its key there.
        /// </summary>
        [SerializeField] private short value;

        private ObscuredShort(short value) { this.value = value; }

        short IObscuredValue<ObscuredShort, short>.Plain { get { return value; } }
        static ObscuredShort IObscuredValue<ObscuredShort, short>.FromPlain(short value) { return new ObscuredShort(value); }

        public static implicit operator ObscuredShort(short value) { return new ObscuredShort(value); }
        public static implicit operator short(ObscuredShort obscured) { return obscured.value; }

        public bool Equals(ObscuredShort other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredShort other && Equals(other); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }
}

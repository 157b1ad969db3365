// Stand-in for ACTk (CodeStage.AntiCheat.ObscuredTypes): JSON reads and writes an obscured field as its plain value.
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    internal interface IObscuredValue<TSelf, TValue> where TSelf : IObscuredValue<TSelf, TValue>
    {
        TValue Plain { get; }
        static abstract TSelf FromPlain(TValue value);
    }

    internal sealed class ObscuredJsonConverter<TSelf, TValue> : JsonConverter<TSelf> where TSelf : IObscuredValue<TSelf, TValue>
    {
        public override TSelf Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return TSelf.FromPlain(JsonSerializer.Deserialize<TValue>(ref reader, options));
        }

        public override void Write(Utf8JsonWriter writer, TSelf value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value.Plain, options);
        }
    }
}

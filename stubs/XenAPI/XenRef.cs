// Stands in for the hypervisor SDK: a typed reference to an object of the pool.
using System;
using Newtonsoft.Json;

namespace XenAPI
{
    [JsonConverter(typeof(XenRefConverter))]
    public class XenRef<T>
    {
        public XenRef(string opaqueRef)
        {
            opaque_ref = opaqueRef;
        }

        public string opaque_ref { get; private set; }

        public static implicit operator string(XenRef<T> xenRef)
        {
            return xenRef == null ? null : xenRef.opaque_ref;
        }

        public override bool Equals(object obj)
        {
            XenRef<T> other = obj as XenRef<T>;
            return other != null && other.opaque_ref == opaque_ref;
        }

        public override int GetHashCode()
        {
            return opaque_ref == null ? 0 : opaque_ref.GetHashCode();
        }

        public override string ToString()
        {
            return opaque_ref;
        }
    }

    /// <summary>Writes a XenRef as its opaque ref string in pool.json.</summary>
    internal class XenRefConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(XenRef<>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : Activator.CreateInstance(objectType, (string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}

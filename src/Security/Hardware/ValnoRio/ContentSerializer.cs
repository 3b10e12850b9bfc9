/*
 * Reads and writes content as JSON through Newtonsoft.Json, with default JsonConvert settings. One
 * class serves both serializer interfaces.
 */
using Newtonsoft.Json;
using System;

namespace VelraTro.Security.Hardware.ValnoRio
{
    public class ContentSerializer : Abstractions.IContentSerializer, IContentSerializer
    {
        public T Deserialize<T>(string value) => JsonConvert.DeserializeObject<T>(value);

        public object Deserialize(string value, Type type) => JsonConvert.DeserializeObject(value, type);

        public string Serialize<T>(T value) => JsonConvert.SerializeObject(value);
    }
}

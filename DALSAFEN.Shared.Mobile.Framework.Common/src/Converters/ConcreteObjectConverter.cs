/*
 * Json.NET converter that reads a value declared as the interface type IInterface by creating a
 * TConcrete and filling it from the JSON object. CanConvert matches the exact type IInterface
 * only, not types derived from it.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Converters
{
    public class ConcreteObjectConverter<IInterface, TConcrete> : JsonConverter
    {
        /// <summary>
        /// Because CanWrite is false, Json.NET serializes matching values with its default logic,
        /// and the serializer does not call WriteJson below.
        /// </summary>
        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IInterface);
        }

        /// <summary>
        /// Writes a JSON object whose "type" key holds the runtime class name, followed by each
        /// readable property whose value is not null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jo = new JObject();
            var type = value.GetType();
            jo.Add("type", type.Name);

            foreach (var prop in type.GetProperties().Where(p => p.CanRead))
            {
                var propVal = prop.GetValue(value, null);
                if (propVal != null)
                {
                    jo.Add(prop.Name, JToken.FromObject(propVal, serializer));
                }
            }
            jo.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var jObject = JObject.Load(reader);

            // Activator.CreateInstance needs TConcrete to have a public parameterless constructor,
            // or it throws. Populate then copies the loaded JSON onto that new instance.
            var returnValue = (TConcrete)Activator.CreateInstance(typeof(TConcrete));
            serializer.Populate(jObject.CreateReader(), returnValue);
            return returnValue;
        }
    }
}

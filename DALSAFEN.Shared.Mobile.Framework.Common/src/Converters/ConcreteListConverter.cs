/*
 * Lets Json.NET read a JSON array into a property declared as the enumerable interface IInterface
 * by building the concrete TConcrete and filling it. The converter only reads; writing throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.Shared.Mobile.Framework.Common.Converters
{
    public class ConcreteListConverter<IInterface, TConcrete> : JsonConverter
        where IInterface : IEnumerable
        where TConcrete : IEnumerable
    {
        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            // Only an exact type match is accepted, so subtypes of IInterface are not handled.
            return objectType == typeof(IInterface);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole array is loaded first. TConcrete is then created through its parameterless
            // constructor and populated from a new reader over that array. A token that is not an
            // array makes JArray.Load throw.
            var jsonArray = JArray.Load(reader);
            var result = Activator.CreateInstance(typeof(TConcrete));
            serializer.Populate(jsonArray.CreateReader(), result);
            return result;
        }
    }

}

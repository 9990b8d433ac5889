// Stand-in for GraphQL.Client.Serializer.Newtonsoft.NewtonsoftJsonSerializer: camelCase request body,
// enums as CONSTANT_CASE names, response read with Newtonsoft.
using System.Text.RegularExpressions;
using GraphQL.Client.Abstractions.Websocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IGraphQLWebsocketJsonSerializer
    {
        private readonly JsonSerializerSettings _settings;

        public NewtonsoftJsonSerializer()
        {
            _settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = { new ConstantCaseEnumConverter() }
            };
        }

        public string SerializeToString(GraphQLRequest request)
        {
            return JsonConvert.SerializeObject(new { query = request.Query, operationName = request.OperationName, variables = request.Variables }, _settings);
        }

        public GraphQLResponse<TResponse> DeserializeFromString<TResponse>(string json)
        {
            return JsonConvert.DeserializeObject<GraphQLResponse<TResponse>>(json, _settings);
        }

        private class ConstantCaseEnumConverter : global::Newtonsoft.Json.Converters.StringEnumConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }
                writer.WriteValue(Regex.Replace(value.ToString(), "(?<=[a-z0-9])([A-Z])", "_$1").ToUpperInvariant());
            }

            public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    var text = ((string)reader.Value).Replace("_", "");
                    var type = System.Nullable.GetUnderlyingType(objectType) ?? objectType;
                    return System.Enum.Parse(type, text, true);
                }
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
        }
    }
}

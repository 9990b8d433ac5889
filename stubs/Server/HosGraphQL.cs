// Part of the stand-in for the backend's hours-of-service service: the GraphQL schema (GraphQL.NET) that the app's
// hours-of-service documents query. Every argument and every field value is a JSON value (scalar "JSON"), so each
// operation takes the variables the app sends and answers the JSON shape the app reads.
using System;
using System.Collections.Generic;
using System.Linq;
using GraphQL;
using GraphQL.Types;
using GraphQLParser.AST;
using Newtonsoft.Json.Linq;

namespace DALSAFEN.StubServer
{
    /// <summary>Any JSON value, passed through as it comes and goes.</summary>
    public class JsonGraphType : ScalarGraphType
    {
        public JsonGraphType()
        {
            Name = "JSON";
        }

        public override object ParseValue(object value) => value;

        public override object ParseLiteral(GraphQLValue value) => value switch
        {
            GraphQLNullValue => null,
            GraphQLIntValue i => long.Parse(i.Value.Span),
            GraphQLBooleanValue b => b.BoolValue,
            GraphQLStringValue s => s.Value.ToString(),
            _ => ThrowLiteralConversionError(value)
        };

        public override bool CanParseLiteral(GraphQLValue value) => value is GraphQLNullValue or GraphQLIntValue or GraphQLBooleanValue or GraphQLStringValue;

        public override bool CanParseValue(object value) => true;

        public override object Serialize(object value) => value;
    }

    /// <summary>One call of an operation: its arguments and the operator of the bearer token.</summary>
    public class HosCall
    {
        public JObject Args { get; set; }
        public int? OperatorId { get; set; }
    }

    public static class HosGraphQL
    {
        /// <summary>A schema of the given operations (name, "query" or "mutation", arguments, resolver).</summary>
        public static ISchema Schema(IEnumerable<(string Field, bool Mutation, string[] Args, Func<HosCall, JToken> Resolve)> operations)
        {
            var query = new ObjectGraphType { Name = "Query" };
            var mutation = new ObjectGraphType { Name = "Mutation" };
            foreach (var op in operations)
            {
                var field = (op.Mutation ? mutation : query).Field<JsonGraphType>(op.Field);
                foreach (var arg in op.Args)
                    field.Argument<JsonGraphType>(arg);
                var resolve = op.Resolve;
                var args = op.Args;
                field.Resolve(context => resolve(new HosCall
                {
                    Args = new JObject(args.Where(context.HasArgument).Select(a => new JProperty(a, ToJson(context.GetArgument<object>(a))))),
                    OperatorId = context.UserContext.TryGetValue("operatorId", out var id) ? (int?)id : null
                }));
            }
            // Names stand as the app's documents write them (the default converter camel-cases arguments such as EditRequestId).
            return new Schema { Query = query, Mutation = mutation, NameConverter = GraphQL.Conversion.DefaultNameConverter.Instance };
        }

        private static JToken ToJson(object value) => value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);
    }
}

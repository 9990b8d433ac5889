// Stand-in for GraphQL.GraphQLResponse<T> and GraphQL.GraphQLError (GraphQL.Primitives).
using System.Collections.Generic;

namespace GraphQL
{
    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
        public Dictionary<string, object> Extensions { get; set; }
    }

    public class GraphQLError
    {
        public string Message { get; set; }
        public object[] Path { get; set; }
        public Dictionary<string, object> Extensions { get; set; }
    }
}

// Stand-in for GraphQL.GraphQLRequest (GraphQL.Primitives): the {query, operationName, variables} body.
namespace GraphQL
{
    public class GraphQLRequest
    {
        public GraphQLRequest() { }

        public GraphQLRequest(string query, object variables = null, string operationName = null)
        {
            Query = query;
            Variables = variables;
            OperationName = operationName;
        }

        public string Query { get; set; }
        public string OperationName { get; set; }
        public object Variables { get; set; }
    }
}

/*
 * Holds the query text, operation name and variables, all as strings, for a GraphQL request body.
 */
using PRILALIO.SDK.Contracts.Attributes;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Util
{
    [Preserve]
    internal class GraphQLRequest
    {
        [Preserve]
        public string query { get; set; }
        [Preserve]
        public string operationName { get; set; }
        [Preserve]
        public Dictionary<string, string> variables { get; set; }
    }
}

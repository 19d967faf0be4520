/*
 * One error from a GraphQL response: its message text and a string-valued extensions map.
 */
using PRILALIO.SDK.Contracts.Attributes;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Util
{
    [Preserve]
    internal class GraphQLResponseError
    {
        [Preserve]
        public string message;
        [Preserve]
        public Dictionary<string, string> extensions;
    }
}

/*
 * Response body for a GraphQL call on top of HTTPBodyBase: data holds the typed result, errors the
 * reported errors.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Util
{
    [Preserve]
    internal class GraphQLResponse<T> : HTTPBodyBase
    where T : class
    {
        [Preserve]
        public T data { get; set; }
        [Preserve]
        public List<GraphQLResponseError> errors { get; set; }
    }
}

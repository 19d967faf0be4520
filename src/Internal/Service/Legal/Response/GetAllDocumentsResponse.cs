/*
 * Reply body for a fetch by document type, holding every matching full document.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    [Preserve]
    internal class GetAllDocumentsResponse: HTTPBodyBase
    { 
        [Preserve] public DocumentResponse[] documents {get; set;}
    }
}

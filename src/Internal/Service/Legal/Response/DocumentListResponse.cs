/*
 * Reply body of the document list request, holding one summary entry per legal document.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    [Preserve]
    internal class DocumentListResponse: HTTPBodyBase
    { 
        [Preserve] public SimplifiedDocumentResponse[] documents {get; set;}
    }
}

/*
 * Reply body for one document fetched by type and title; LegalService handles a null document.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    [Preserve]
    internal class GetDocumentResponse: HTTPBodyBase
    { 
        [Preserve] public DocumentResponse document {get; set;}
    }
}

/*
 * One full legal document as the server sends it; language is a raw string that GetLanguage
 * converts to the enum.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    [Preserve]
    internal class DocumentResponse
    { 
        [Preserve] public string title {get; set;}
        [Preserve] public string type {get; set;}
        [Preserve] public string text {get; set;}
        [Preserve] public string language {get; set;}
        [Preserve] public string url {get; set;}
    }
}

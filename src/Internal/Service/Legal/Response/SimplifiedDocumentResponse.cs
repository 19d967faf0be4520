/*
 * Summary entry from the document list: title, type, the required flag and the
 * show-once-per-install flag, without text.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    [Preserve]
    internal class SimplifiedDocumentResponse
    { 
        [Preserve] public string title {get; set;}
        [Preserve] public string type {get; set;}
        [Preserve] public bool required {get; set;}
        [Preserve] public bool showOncePerInstall {get; set;}
    }
}

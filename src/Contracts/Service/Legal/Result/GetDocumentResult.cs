/*
 * Result of fetching one legal document; Document stays null when the call fails.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
    [Preserve]
    public class GetDocumentResult : Contracts.Result
    {
        public Document Document { get; set; }
    }
}

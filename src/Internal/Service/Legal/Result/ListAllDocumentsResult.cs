/*
 * Result of listing legal documents; Documents stays null when the request fails or the reply has
 * no documents.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Legal.Models;

namespace PRILALIO.SDK.Internal.Service.Legal.Result
{
    [Preserve]
    internal class ListAllDocumentsResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve] public List<DocumentFrontpage> Documents { get; set; }
    }
}

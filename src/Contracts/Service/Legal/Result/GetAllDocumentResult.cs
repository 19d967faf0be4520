/*
 * Result of fetching every legal document of one type.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
    [Preserve]
    public class GetAllDocumentResult : Contracts.Result
    {
        public List<Document> Documents { get; set; }
    }
}

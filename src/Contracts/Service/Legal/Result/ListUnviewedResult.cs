/*
 * Result of listing the required legal documents the player has not viewed yet, with their text.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Legal.Result
{
    [Preserve]
    public class ListUnviewedResult : Contracts.Result
    {
        public List<Document> Documents { get; set; }
    }
}

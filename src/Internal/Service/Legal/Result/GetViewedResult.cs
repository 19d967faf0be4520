/*
 * Titles of the legal documents viewed on this machine or, when logged in, online.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Result
{
    [Preserve]
    internal class GetViewedResult : PRILALIO.SDK.Contracts.Result
    {
        public List<string> DocumentTitles;
    }
}

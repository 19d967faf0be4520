/*
 * The player's third-party account links.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Result
{
    /// <summary>
    /// Derives from Contracts.Result, so it carries Success and Error besides the list of links.
    /// </summary>
    public class GetAccountLinksResult : Contracts.Result
    {
        public List<AccountLink> AccountLinks { get; set; }
    }
}

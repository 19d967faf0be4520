/*
 * Result listing external account profiles, each tagged with its provider, display name and id.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetThirdPartyProfilesResult : Contracts.Result
    {
        [Preserve] public List<ThirdPartyProfile> UserProfiles { get; set; }
    }
}

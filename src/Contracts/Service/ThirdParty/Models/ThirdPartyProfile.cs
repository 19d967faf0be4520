/*
 * Holds one linked external account: the provider it belongs to, its shown name and its id.
 */
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Models
{
    public class ThirdPartyProfile
    {
        public Provider Provider { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }
}

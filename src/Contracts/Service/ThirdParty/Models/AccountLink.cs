/*
 * A link between the player's platform account and a third-party account.
 */
using System;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Models
{
    public class AccountLink
    {
        public String ParadoxUserId { get; set; }
        public String ThirdPartyUserId { get; set; }
        public Provider Provider { get; set; }
    }
}

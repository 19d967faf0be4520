/*
 * Reply body for a player's loyalty status: the campaigns, plus the thresholds already reached,
 * grouped per point type.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
    [Preserve]
    internal class UserStatusResponse : HTTPBodyBase
    {
        [Preserve] public List<CampaignResponse> campaigns { get; set; }
        [Preserve] public List<ThreasholdReachedResponse> userThresholdsReached { get; set; }
    }
}

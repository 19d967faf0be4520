/*
 * Reply body of the metadata GET, mapping each achievement id to its definition. The service
 * copies each definition into AchievementsMetadata.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    internal class GetMetadataResponse : HTTPBodyBase
    {
        [Preserve] public Dictionary<string, MetadataResponse> achievements { get; set; }
    }
}

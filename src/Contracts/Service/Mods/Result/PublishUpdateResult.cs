/*
 * Publish result for an update. It adds a nullable numeric mod version and a UserModVersion string
 * to the inherited id and state.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class PublishUpdateResult : PublishResult
    {
        [Preserve] public int? ModVersion { get; set; }
        [Preserve] public string UserModVersion { get; set; }
    }
}

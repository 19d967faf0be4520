/*
 * Mod tag with an id and a display name, both strings and Preserve-marked.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    [Preserve]
    internal class InternalModTag
    {
        [Preserve]
        public string id { get; set; }

        [Preserve]
        public string displayName { get; set; }
    }
}

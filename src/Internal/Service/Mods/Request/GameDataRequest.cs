/*
 * Describes a game with four strings (name, appId, id and extension) and attaches InternalModTag
 * and InternalModGameActions values from the Models namespace. id and appId are separate strings,
 * so one does not stand in for the other.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class GameDataRequest
    {
        [Preserve]
        public string name { get; set; }
        [Preserve]
        public string appId { get; set; }
        [Preserve]
        public string id { get; set; }
        [Preserve]
        public string extension { get; set; }
        [Preserve]
        public InternalModTag tags { get; set; }
        [Preserve]
        public InternalModGameActions actions { get; set; }
    }
}

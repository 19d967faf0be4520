/*
 * Names a game, a mod and a file as three strings. Nothing in this type builds or checks a URL.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class GetPresignedUrlRequest
    {
        [Preserve]
        public string gameName { get; set; }
        [Preserve]
        public string modName { get; set; }
        [Preserve]
        public string fileName { get; set; }
    }
}

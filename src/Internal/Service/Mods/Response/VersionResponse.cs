/*
 * A version with an integer id, a created string, and a size held as an unsigned ulong that cannot
 * go negative.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class VersionResponse
    {
        [Preserve]
        public int id { get; set; }
        [Preserve]
        public string created { get; set; }
        [Preserve]
        public ulong size { get; set; }
    }
}

/*
 * Holds a dependency as an integer id plus a name, with nothing else.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SimplifiedDependencyResponse
    {
        [Preserve]
        public int id { get; set; }
        [Preserve]
        public string name { get; set; }
    }
}

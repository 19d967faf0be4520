/*
 * Request body holding a single name string and nothing else.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class RenamePlaysetRequest
    {
        [Preserve]
        public string name;
    }
}

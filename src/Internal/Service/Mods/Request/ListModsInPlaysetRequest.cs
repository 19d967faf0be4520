/*
 * Paging query whose limit and page are nullable, so either may be left unset.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class ListModsInPlaysetRequest
    {
        [Preserve]
        public int? limit;
        [Preserve]
        public int? page;
    }
}

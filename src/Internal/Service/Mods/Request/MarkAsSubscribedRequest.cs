/*
 * Lists ModSubscribeRequest entries for one activationSetId. Each entry's version may be null, but
 * its id cannot.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class MarkAsSubscribedRequest
    {
        [Preserve]
        public int activationSetId { get; set; }
        [Preserve]
        public ModSubscribeRequest[] mods { get; set; }
    }
}

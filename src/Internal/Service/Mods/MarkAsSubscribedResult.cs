/*
 * Result that lists the mods marked as subscribed and the playset id; the array has no
 * initializer.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
  [Preserve]
  internal class MarkAsSubscribedResult : Result
  {
    [Preserve]
    public IMod[] ModsSubscribed { get; set; }

    [Preserve]
    public int PlaysetId { get; set; }
  }
}

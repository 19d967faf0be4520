/*
 * Result that carries a single download URL as a string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class DownloadUrlResult : Contracts.Result
    {
        [Preserve] public string Url { get; set; }
    }
}

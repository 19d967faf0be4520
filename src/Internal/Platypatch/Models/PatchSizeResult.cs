/*
 * Result type that carries a patch size in bytes along with the base Result data.
 */
using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class PatchSizeResult : Result
    {
        public long PatchSize { get; set; }
    }
}

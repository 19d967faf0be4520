/*
 * Result of rating a mod, returning the average rating as an integer.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class RateResult : Contracts.Result
    {
        [Preserve] public int AverageRating { get; set; }
    }
}

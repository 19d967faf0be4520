/*
 * Result carrying the current user's rating of a mod as an integer.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetUserRatingResult : Contracts.Result
    {
        [Preserve] public int Rating { get; set; }
    }
}

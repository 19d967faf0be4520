/*
 * Holds a single int rating, and this type checks no range itself.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class UserRatingRequest
    {
        [Preserve]
        public int rating;
    }
}

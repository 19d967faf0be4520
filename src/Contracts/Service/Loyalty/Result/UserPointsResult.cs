/*
 * Loyalty point totals of the user.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Result
{
    [Preserve]
    public class UserPointsResult : Contracts.Result
    {
        /// <summary>
        /// Keyed by point type, with the summed amount as the value.
        /// </summary>
        public Dictionary<string, int> Points { get; set; }
    }
}

/*
 * The thresholds reached for one point type.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    [Preserve]
    public class ThresholdReached
    {
        public string PointType { get; set; } = null;
        public List<Threshold> Thresholds { get; set; }
    }
}

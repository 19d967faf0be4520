/*
 * A loyalty campaign with its dates and rules.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    [Preserve]
    public class Campaign
    {
        public string Name { get; set; } = null;
        public DateTime? Start { get; set; } = null;
        public DateTime? End { get; set; } = null;
        public string Description { get; set; } = null;
        /// <summary>
        /// Unlike the other members, Rules has no initializer and starts null; the explicit null
        /// initializers on the others only match the default.
        /// </summary>
        public List<Rule> Rules { get; set; }
    }
}

using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    /// <summary>
    /// Represents an item from a list of featured mod items available at the features api.
    /// </summary>
    [Preserve]
    public class InternalListOfFeaturedModsItem
    {
        /// <summary>
        /// An id which specifies the id of the featured mod item containing this mod
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// The display name for the particular featured mod item
        /// </summary>
        public string displayName { get; set; }

        /// <summary>
        /// The createa date for the feautred mod item
        /// </summary>
        public DateTime? created { get; set; }

        /// <summary>
        /// The updated date for the featured mod item
        /// </summary>
        public DateTime? updated { get; set; }

        /// <summary>
        /// The published date for the featured mod item
        /// </summary>
        public DateTime? published { get; set; }

        /// <summary>
        /// The archived date for the featured mod item
        /// </summary>
        public DateTime? archived { get; set; }

        /// <summary>
        /// Sets if a featured mod item has been pinned or not
        /// </summary>
        public bool pinned { get; set; }

        /// <summary>
        /// A list of featured mods belonging to the particular featured mod item
        /// </summary>
        [Preserve]
        public List<InternalFeaturedModsItem> mods { get; set; }
    }
}

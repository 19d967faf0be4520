namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    /// <summary>
    /// Represents a featured mod item available at the features api.
    /// </summary>
    public class InternalFeaturedModsItem
    {
        /// <summary>
        /// Unique identifier for this featured mod
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Restrict to os (Windows, Mac, Linux)
        /// </summary>
        public string os { get; set; }

        /// <summary>
        /// Templated name of the mod. This is names the mod as on the website
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Size of mod
        /// </summary>
        public ulong size { get; set; }

        /// <summary>
        /// Author of the feature
        /// </summary>
        public string author { get; set; }

        /// <summary>
        /// Rating of the mod
        /// </summary>
        public int? rating { get; set; }

        /// <summary>
        /// Name of the mod
        /// </summary>
        public string displayName { get; set; }

        /// <summary>
        /// Title of the app entry
        /// </summary>
        public string editorTitle { get; set; }

        /// <summary>
        /// Number of installations of the mod
        /// </summary>
        public ulong installedCount { get; set; }

        /// <summary>
        /// Description of the mod
        /// </summary>
        public string shortDescription { get; set; }

        /// <summary>
        /// Description of the app entry
        /// </summary>
        public string editorDescription { get; set; }

        /// <summary>
        /// Image for the app entry
        /// </summary>
        public string cover { get; set; }
    }
}

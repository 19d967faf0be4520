/*
 * Cached definition state that the metadata cache reads and changes: the last metadata ETag and
 * the definitions keyed by achievement id. The definitions start empty.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal class AchievementsMetadataCacheData : IAchievementsMetadataData
    {
        public string MetadataEtag { get; set; }
        public Dictionary<string, CachedMetadata> Metadata { get; set; } = new Dictionary<string, CachedMetadata>();
    }
}

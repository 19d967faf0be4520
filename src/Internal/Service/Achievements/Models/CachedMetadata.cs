/*
 * A definition as stored in the metadata cache, copied field by field from server data. Progress
 * bounds the server did not send are stored as 0.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    public class CachedMetadata
    {
        public Dictionary<string, string> Descriptions { get; set; }

        public bool Hidden { get; set; }

        public string Name { get; set; }

        public int ProgressMax { get; set; }

        public int ProgressMin { get; set; }

        public Dictionary<string, string> Titles { get; set; }
    }
}

/*
 * An achievement definition: name, titles and descriptions by language, progress bounds, the
 * hidden flag and the achieved and unachieved images.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
            [Preserve]
            public class AchievementsMetadata
            {
                public string Name { get; set; }
                public Dictionary<string, string> Titles { get; set; }
                public Dictionary<string, string> Descriptions { get; set; }
                public int? ProgressMax { get; set; }
                public int? ProgressMin { get; set; }
                public bool Hidden { get; set; }
                public byte[] AchievedImage { get; set; }
                public byte[] UnachievedImage { get; set; }
            }
}

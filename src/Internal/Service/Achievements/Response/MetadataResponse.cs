/*
 * One achievement definition as sent by the server. Titles and descriptions are string-to-string
 * dictionaries passed on unchanged. The progress bounds are plain ints, so a field absent from the
 * reply stays 0.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    internal class MetadataResponse
    {
        [Preserve] public Dictionary<string, string> descriptions { get; set; }

        [Preserve] public bool hidden { get; set; }

        [Preserve] public string name { get; set; }

        [Preserve] public int progress_max { get; set; }

        [Preserve] public int progress_min { get; set; }

        [Preserve] public Dictionary<string, string> titles { get; set; }
    }
}

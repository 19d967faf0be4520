/*
 * Data-contract shape for a repository's content block: a last-updated stamp kept as text, an
 * ordered list of version keys, and a string-keyed map of Version entries.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class Content
    {
        [DataMember(Name = "lastUpdated")]
        public string LastUpdated { get; set; }

        [DataMember(Name = "versionOrder")]
        public string[] VersionOrder { get; set; }

        [DataMember(Name = "versions")]
        public System.Collections.Generic.Dictionary<string, Version> Versions { get; set; }
    }
}

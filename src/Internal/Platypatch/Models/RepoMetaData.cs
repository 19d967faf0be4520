/*
 * Data-contract root for repository metadata: the content block plus a version string.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class RepoMetaData
    {
        [DataMember(Name = "content")]
        public Content Content { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}

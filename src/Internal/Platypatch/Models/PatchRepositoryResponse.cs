/*
 * HTTP body shape for a patch repository reply: a TTL value kept as text plus "prepend" and
 * "append" strings.
 */
using PRILALIO.SDK.Network.Models;
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class PatchRepositoryResponse : HTTPBodyBase
    {
        [DataMember(Name = "ttl")]
        public string Ttl { get; set; }

        [DataMember(Name = "prepend")]
        public string Prepend { get; set; }

        [DataMember(Name = "append")]
        public string Append { get; set; }
    }
}

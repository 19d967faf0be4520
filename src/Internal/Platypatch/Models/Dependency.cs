/*
 * Data-contract wrapper that holds one executable dependency entry under the "exe" key.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class Dependency
    {
        [DataMember(Name = "exe")]
        public DependencyExe Exe { get; set; }
    }
}

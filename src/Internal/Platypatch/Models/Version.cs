/*
 * Data-contract description of one repository version: its complete size, executable path, patches
 * keyed by string, executable dependencies and sub-repositories.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    public class Version
    {
        [DataMember(Name = "completeSize")]
        public long CompleteSize { get; set; }

        [DataMember(Name = "exePath")]
        public string ExePath { get; set; }

        [DataMember(Name = "patches")]
        public System.Collections.Generic.Dictionary<string, Patch> Patches { get; set; }

        [DataMember(Name = "dependencies")]
        public Dependency[] Dependencies { get; set; }

        [DataMember(Name = "subRepositories")]
        public SubRepository[] Subrepositories { get; set; }
    }
}

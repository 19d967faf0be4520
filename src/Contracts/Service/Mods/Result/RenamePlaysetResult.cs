/*
 * Result of renaming a playset. PlaysetId and Name serialize under the keys id and name, as in
 * CreatePlaysetResult.
 */
using System.Runtime.Serialization;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class RenamePlaysetResult : Contracts.Result
    {
        [Preserve] [DataMember( Name = "id" )] public int PlaysetId { get; set; }

        [Preserve]
        [DataMember( Name = "name" )]
        public string Name { get; set; }
    }
}

/*
 * Result of creating a playset. The DataMember attributes map PlaysetId and Name to the serialized
 * keys id and name.
 */
using System.Runtime.Serialization;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class CreatePlaysetResult : Contracts.Result
    {
        [Preserve]
        [DataMember( Name = "id" )]
        public int PlaysetId { get; set; }

        [Preserve]
        [DataMember( Name = "name" )]
        public string Name { get; set; }
    }
}

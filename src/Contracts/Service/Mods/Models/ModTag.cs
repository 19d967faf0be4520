/*
 * Tag with an id and a display name, usable wherever an ITag is expected.
 */
using PRILALIO.SDK.Contracts.Service.Generic;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModTag : ITag
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }
}

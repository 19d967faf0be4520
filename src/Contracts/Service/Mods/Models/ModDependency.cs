/*
 * One dependency of a mod, with a nullable id, a display name, a version string and a
 * DependencyType.
 */
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModDependency
    {
        public int? Id { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public DependencyType Type { get; set; }
    }
}

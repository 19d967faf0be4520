/*
 * Kinds of mod dependency, with Unknown as the last member.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum DependencyType
    {
        Dlc,
        Mod,
        Tag,
        Unknown
    }
}

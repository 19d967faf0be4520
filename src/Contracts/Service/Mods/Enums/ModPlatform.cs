/*
 * Operating systems that mods are published for.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum ModPlatform
    {
        Windows,
        Linux,
        MacOS
    }
}

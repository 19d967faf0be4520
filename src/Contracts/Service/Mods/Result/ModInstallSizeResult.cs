/*
 * Result carrying a mod's install size as a signed 64-bit value.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    public class ModInstallSizeResult : Contracts.Result
    {
        public long InstallSize { get; set; }
    }
}

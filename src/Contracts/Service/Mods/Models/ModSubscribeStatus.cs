/*
 * Pairs a mod, held as IMod, with a subscribed flag.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModSubscribeStatus
    {
        public IMod Mod { get; set; }
        public bool IsSubscribed { get; set; }
    }
}

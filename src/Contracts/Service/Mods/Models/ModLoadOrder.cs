/*
 * Pairs a mod with its load position. A new instance holds an empty Mod and a load order of -1.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModLoadOrder
    {
        public IMod Mod { get; set; }
        public int LoadOrder { get; set; }

        public ModLoadOrder()
        {
            Mod = new Mod();
            LoadOrder = -1;
        }
    }
}

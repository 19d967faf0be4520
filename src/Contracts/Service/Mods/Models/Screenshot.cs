/*
 * One screenshot of a mod: the image and its thumbnail.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class Screenshot
    {
        public string Image { get; set; }
        public string Thumbnail { get; set; }
    }
}

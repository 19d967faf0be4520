/*
 * Typed link attached to a mod. The parameterless constructor leaves Type and URL null, and the
 * other constructor sets both.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ExternalLink
    {
        public ExternalLink()
        {
        }

        public ExternalLink( string type, string url )
        {
            Type = type;
            URL = url;
        }
        
        public string Type { get; set; }
        public string URL { get; set; }
    }
}

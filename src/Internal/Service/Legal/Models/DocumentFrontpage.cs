/*
 * In-memory copy of a document summary; ListUnviewed filters on Required, and ListAll tracks
 * titles by ShowOncePerInstall.
 */
namespace PRILALIO.SDK.Internal.Service.Legal.Models
{
    internal class DocumentFrontpage
    {
        public string Title { get; set; }
        public string Type { get; set; }

        public bool Required { get; set; }
        public bool ShowOncePerInstall { get; set; }
    }
}

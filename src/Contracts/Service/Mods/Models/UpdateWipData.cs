/*
 * Fields of a work-in-progress mod to register or update: its guid, names, descriptions, size,
 * tags and the content, thumbnail and screenshot file names.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class UpdateWipData
    {
        public string guid { get; set; }
        public string displayName { get; set; }
        public string contentFileOrFolderName { get; set; }
        public string shortDescription { get; set; }
        public string longDescription { get; set; }
        public ulong size { get; set; }
        public List<ModTag> tags { get; set; }
        public string thumbnailFilename { get; set; }
        public List<string> screenshotsFilenames { get; set; }
    }
}

/*
 * Where a mod sits on disk: its LocalType, absolute folder path, content entry, thumbnail name and
 * screenshot names. The screenshot list starts empty, not null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class LocalData
    {
        public LocalType LocalType { get; set; }
        public string FolderAbsolutePath { get; set; }
        public string ContentFileOrFolder { get; set; }
        public string ThumbnailFilename { get; set; }
        public List<string> ScreenshotsFilenames { get; set; } = new List<string>();
    }
}

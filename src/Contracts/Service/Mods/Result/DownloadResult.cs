/*
 * Result of a download, naming the downloaded content file or folder, its thumbnail file and its
 * screenshot files.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class DownloadResult : Contracts.Result
    {
        [Preserve] public string ContentFileOrFolder { get; set; }
        [Preserve] public string ThumbnailFilename { get; set; }
        [Preserve] public List<string> ScreenshotsFilenames { get; set; }

        /// <summary>
        /// Leaves both single names null until set. The screenshot list starts empty, so it can be
        /// iterated without a null check.
        /// </summary>
        [Preserve]
        public DownloadResult()
        {
            ContentFileOrFolder = null;
            ThumbnailFilename = null;
            ScreenshotsFilenames = new List<string>();
        }
    }
}

using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Platypatch.Results
{
    /// <summary>
    /// Used for returning multiple download paths.
    /// </summary>
    public class DownloadFilesResult : Contracts.Result
    {
        public List<string> LocalPaths { get; set; }
    }
}

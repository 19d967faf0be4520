/*
 * Reads a mod's in-memory size from the "size_in_memory" metadata key, stripping commas first, so
 * "1,048,576" yields 1048576. A missing key gives 0 silently. A null or unparsable value also
 * gives 0 and is logged at debug level when a logger is passed.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
    internal static class MetadataExtensions
    {
		public static ulong ParseSizeInMemory(this Dictionary<string, string> metadata, int modId, ILogger logger = null, FlowData flowData = null)
		{
			if (!metadata.ContainsKey("size_in_memory"))
			{
				return 0;
			}

			ulong size;
			if (ulong.TryParse(metadata["size_in_memory"]?.Replace(",", ""), out size))
			{
				return size;
			}

			if (logger != null)
			{
				logger.Log($"Backend returned invalid size for mod id {modId}", LogLevel.L1_Debug, flowData);
			}
			return 0;
		}
    }
}

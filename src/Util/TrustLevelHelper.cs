/*
 * Converts trust level names used by the backend to TrustLevel values and back; a null or unlisted
 * name gives Undefined.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Util
{
	internal static class TrustLevelHelper
	{

		static TrustLevelHelper()
		{
			// Names differ from the enum members: "LimitedWrite" maps to Refresh and "Maximum" to
			// Full.
			levelKVs = new Dictionary<string, TrustLevel>(){
				{ "Undefined"   , TrustLevel.Undefined },
				{ "LimitedWrite", TrustLevel.Refresh },
				{ "ThirdParty"  , TrustLevel.ThirdParty },
				{ "Maximum"     , TrustLevel.Full },
			}; 
		}

		static Dictionary<string, TrustLevel> levelKVs;

		public static TrustLevel GetTrustLevel(string level)
		{
			if (level == null) return TrustLevel.Undefined;
			// The lookup is case-sensitive, so "maximum" gives Undefined.
			return levelKVs.ContainsKey(level) ? levelKVs[level] : TrustLevel.Undefined;
		}

		/// <summary>
		/// Reverse lookup by scanning the table. A value with no entry gives the key that maps to
		/// Undefined, which is "Undefined".
		/// </summary>
		public static string GetTrustLevel(TrustLevel level)
		{
			string undefinedString = "Undefined";
			foreach (var elem in levelKVs)
			{
				if (level == elem.Value) return elem.Key;
				if (elem.Value == TrustLevel.Undefined) undefinedString = elem.Key;
			}
			return undefinedString;
		}
	}
}

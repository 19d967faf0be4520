/*
 * Translates mod enums to and from the strings the server uses. Switches handle values that are
 * only sent, and lookup tables handle values read back from responses. Unmapped values fall back
 * to empty strings or to a fixed default for each type.
 */
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
    internal static class EnumConversionExtensions
    {
        /// <summary>
        /// Server spelling of each sort method; GetSortString returns "" for any method missing
        /// here.
        /// </summary>
        private static Dictionary<SortMethod, string> sortKVs = new Dictionary<SortMethod, string>()
        {
            { SortMethod.Best, "best" },
            { SortMethod.DisplayName, "displayName" },
            { SortMethod.Created, "created" },
            { SortMethod.Updated, "updated" },
            { SortMethod.Rating, "rating" },
            { SortMethod.Popularity, "popularity" },
            { SortMethod.ActivationOrder, "activationOrder" }
        };

        /// <summary>
        /// Read in both directions by GetModState; no entry maps to ModState.Unknown, so that state
        /// has no server string of its own.
        /// </summary>
        private static Dictionary<string, ModState> statesKVs = new Dictionary<string, ModState>()
        {
            { "published", ModState.Published },
            { "publishing", ModState.Publishing },
            { "disabledByManager", ModState.Disabled },
            { "removedByUser", ModState.Removed },
            { "rejectedVirus", ModState.Rejected },
            { "autoBlocked", ModState.AutoBlocked },
            { "final", ModState.Final }
        };
        
        /// <summary>
        /// Keys are case-sensitive, so "subscribed" is not found and falls back to Subscribed in
        /// GetLocalType.
        /// </summary>
        private static Dictionary<string, LocalType> localtypeKVs = new Dictionary<string, LocalType>()
        {
            { "Subscribed", LocalType.Subscribed },
            { "WorkInProgress", LocalType.WorkInProgress },
            { "Unmanaged", LocalType.Unmanaged }
        };

        /// <summary>
        /// Unlisted FileType values give an empty string.
        /// </summary>
        internal static string GetFileType(this FileType type)
        {
            switch (type)
            {
                case FileType.Thumbnail:
                    return "thumbnail";
                case FileType.Screenshot:
                    return "screenshot";
                case FileType.Content:
                    return "content";
                default:
                    return "";
            }
        }

        internal static string GetSortString(this SortMethod method)
        {
            // Checking ContainsKey before indexing keeps an unmapped method from throwing
            // KeyNotFoundException.
            return sortKVs.ContainsKey(method) ? sortKVs[method] : "";
        }

        internal static string GetSearchOrderString(this SearchOrder order)
        {
            switch (order)
            {
                case SearchOrder.Ascending:
                    return "asc";
                case SearchOrder.Descending:
                    return "desc";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Lookup is exact and case-sensitive; null, "" or an unlisted name such as "Published" all
        /// give ModState.Unknown.
        /// </summary>
        internal static ModState GetModState(this string state)
        {
            if (state == null)
            {
                return ModState.Unknown;
            }
            
            return statesKVs.ContainsKey(state) ? statesKVs[state] : ModState.Unknown;
        }

        /// <summary>
        /// Reverse lookup by scanning the table. A state with no entry, including ModState.Unknown,
        /// returns "published"; for example, Unknown gives "published" while Disabled gives
        /// "disabledByManager".
        /// </summary>
        internal static string GetModState(this ModState state)
        {
            string unknown = "published";
            foreach (var kvPair in statesKVs)
            {
                if (kvPair.Value == state)
                {
                    return kvPair.Key;
                }
                
                if (kvPair.Value == ModState.Unknown)
                {
                    unknown = kvPair.Key;
                }
            }
            
            return unknown;
        }

        /// <summary>
        /// Null or unlisted text defaults to Subscribed, so unrecognised local types are treated as
        /// subscribed mods.
        /// </summary>
        public static LocalType GetLocalType(this string type)
        {
            return type != null && localtypeKVs.ContainsKey(type) ? localtypeKVs[type] : LocalType.Subscribed;
        }

        /// <summary>
        /// Returns the table key whose value matches; a value absent from the table falls back to
        /// "Subscribed".
        /// </summary>
        public static string GetLocalType(this LocalType type)
        {
            foreach (var kvPair in localtypeKVs)
            {
                if (kvPair.Value == type)
                {
                    return kvPair.Key;
                }
            }
            return "Subscribed";
        }
        
        /// <summary>
        /// Server spelling of a dependency type; Unknown gives "".
        /// </summary>
        internal static string ToDependencyTypeString(this DependencyType type)
        {
            switch (type)
            {
                case DependencyType.Dlc:
                    return "DLC";
                case DependencyType.Mod:
                    return "MOD";
                case DependencyType.Tag:
                    return "TAG";
            }

            return "";
        }

        /// <summary>
        /// Comparison ignores case, so "dlc" and "Mod" match; any other text gives
        /// DependencyType.Unknown.
        /// </summary>
        public static DependencyType GetDependencyType(this string type)
        {
            if (type.Equals("DLC", System.StringComparison.OrdinalIgnoreCase))
            {
                return DependencyType.Dlc;
            }
            else if (type.Equals("MOD", System.StringComparison.OrdinalIgnoreCase))
            {
                return DependencyType.Mod;
            }

            return DependencyType.Unknown;
        }

        /// <summary>
        /// Lower-case server name for each reason, e.g. DoesNotWork gives "doesnotwork"; unlisted
        /// reasons give "".
        /// </summary>
        internal static string GetReportReason(this ReportReason reason)
        {
            switch (reason)
            {
                case ReportReason.Copyright:
                    return "copyright";
                case ReportReason.Nudity:
                    return "nudity";
                case ReportReason.Violence:
                    return "violence";
                case ReportReason.Harassment:
                    return "harassment";
                case ReportReason.Spam:
                    return "spam";
                case ReportReason.Hate:
                    return "hate";
                case ReportReason.DoesNotWork:
                    return "doesnotwork";
                case ReportReason.Other:
                    return "other";
                default:
                    return "";
            }
        }
    }
}

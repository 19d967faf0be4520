/*
 * Search filters and paging. Every value-type field is nullable and every other field is a
 * reference, so any filter can be left null.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class SearchRequest
    {
        [Preserve]
        public string[] osList;
        [Preserve]
        public string arch;
        [Preserve]
        public string[] gameNames;
        [Preserve]
        public string searchQuery;
        [Preserve]
        public string author;
        [Preserve]
        public string requiredVersion;
        [Preserve]
        public string[] tags;
        /// <summary>
        /// page and pageSize are int?, so either can be left null.
        /// </summary>
        [Preserve]
        public int? page;
        [Preserve]
        public int? pageSize;
        [Preserve]
        public string sortBy;
        [Preserve]
        public string orderBy;
        /// <summary>
        /// The bool? flags have three states (true, false or null), not just two.
        /// </summary>
        [Preserve]
        public bool? onlyModsByMe;
        [Preserve]
        public bool? onlyInstalled;
        [Preserve]
        public int? activationSetId;
        [Preserve]
        public bool? includeDependants;
        [Preserve]
        public string[] states;
    }
}

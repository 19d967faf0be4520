/*
 * What to search mods for: query, author, tags, paging, sort field and order, only the caller's
 * own mods, and mod states.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Enums;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class SearchData
    {
        public string searchQuery { get; set; }
        public string author { get; set; }
        public List<string> tags { get; set; }
        public int? page { get; set; }
        public int? pageSize { get; set; }
        public SortMethod sortBy { get; set; }
        public SearchOrder orderBy { get; set; }
        public bool? onlyModsByMe { get; set; }
        public List<ModState> states { get; set; }
    }
}

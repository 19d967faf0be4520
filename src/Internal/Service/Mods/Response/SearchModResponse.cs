/*
 * One search hit, held in SearchResponse.mods. It has no logic of its own, so every value is only
 * what the deserializer fills in, and each member is a settable property marked [Preserve].
 */
using PRILALIO.SDK.Contracts.Attributes;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SearchModResponse
    {
        [Preserve]
        public string modId { get; set; }
        [Preserve]
        public string name { get; set; }
        [Preserve]
        public string os { get; set; }
        [Preserve]
        public string arch { get; set; }
        [Preserve]
        public string game { get; set; }
        [Preserve]
        public string displayName { get; set; }
        [Preserve]
        public string shortDescription { get; set; }
        [Preserve]
        public string displayImagePath { get; set; }
        [Preserve]
        public string repositoryPath { get; set; }
        [Preserve]
        public string author { get; set; }
        [Preserve]
        public string requiredVersion { get; set; }
        [Preserve]
        public string modVersion { get; set; }
        [Preserve]
        public string[] tags { get; set; }
        /// <summary>
        /// rating and ratingsTotal are plain ints, so they read 0 when the payload leaves them
        /// unset, never null.
        /// </summary>
        [Preserve]
        public int rating { get; set; }
        [Preserve]
        public int ratingsTotal { get; set; }
        [Preserve]
        public Dictionary<string, string> metadata { get; set; }
        /// <summary>
        /// installed is typed as a string, not a bool, so it carries whatever text the payload
        /// gives rather than a true or false flag.
        /// </summary>
        [Preserve]
        public string installed { get; set; }
        [Preserve]
        public string preferredVersion { get; set; }
        [Preserve]
        public bool enabled { get; set; }
        /// <summary>
        /// No member has an initializer, so arrays such as dependants and thirdPartyLinks stay null
        /// unless the payload sets them.
        /// </summary>
        [Preserve]
        public SearchDependantModResponse[] dependants { get; set; }
        [Preserve]
        public string state { get; set; }
        [Preserve]
        public int installedCount { get; set; }
        [Preserve]
        public string userModVersion { get; set; }
        [Preserve]
        public ThirdPartyLinksResponse[] thirdPartyLinks { get; set; }
    }
}

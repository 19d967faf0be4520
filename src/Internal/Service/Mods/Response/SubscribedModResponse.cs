/*
 * One subscribed mod, as listed in SubscribedResponse.mods. It ties the mod to an activation set
 * through activationSetId and activationSetName, and gives its activationOrder within that set.
 */
using PRILALIO.SDK.Contracts.Attributes;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Response
{
    [Preserve]
    internal class SubscribedModResponse
    {
        [Preserve]
        public string modId { get; set; }
        [Preserve]
        public string state { get; set; }
        [Preserve]
        public bool enabled { get; set; }
        /// <summary>
        /// As in SearchModResponse, installed is a string, not a bool.
        /// </summary>
        [Preserve]
        public string installed { get; set; }
        [Preserve]
        public string displayName { get; set; }
        [Preserve]
        public string displayImagePath { get; set; }
        [Preserve]
        public string repositoryPath { get; set; }
        [Preserve]
        public string name { get; set; }
        [Preserve]
        public string shortDescription { get; set; }
        [Preserve]
        public string latestVersion { get; set; }
        [Preserve]
        public string requiredVersion { get; set; }
        /// <summary>
        /// activationSetId and activationOrder are non-nullable ints, so an omitted value reads as
        /// 0 rather than null.
        /// </summary>
        [Preserve]
        public int activationSetId { get; set; }
        [Preserve]
        public string activationSetName { get; set; }
        [Preserve]
        public Dictionary<string, string> metadata { get; set; }
        [Preserve]
        public string[] tags { get; set; }
        [Preserve]
        public int activationOrder { get; set; }
        [Preserve]
        public string preferredVersion { get; set; }
        /// <summary>
        /// latestUpdate is kept as a raw string, like SubscribedResponse.latestUpdate, and no date
        /// parsing happens in this type.
        /// </summary>
        [Preserve]
        public string latestUpdate { get; set; }
        [Preserve]
        public ThirdPartyLinksResponse[] thirdPartyLinks { get; set; }
    }
}

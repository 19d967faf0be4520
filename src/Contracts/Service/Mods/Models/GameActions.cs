/*
 * Game-wide feature flags, returned in GetGameDataResult, that tell a client which mod features
 * the game supports, such as publishing, dependencies, activation order and loose files. Each flag
 * defaults to false.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class GameActions
    {
        public bool Install { get; set; }
        public bool Enable { get; set; }
        public bool Rate { get; set; }
        public bool Publish { get; set; }
        public bool Download { get; set; }
        public bool Report { get; set; }
        public bool SelectVersion { get; set; }
        public bool SetActivationOrder { get; set; }
        public bool ActivationSets { get; set; }
        public bool View { get; set; }
        public bool ModDependencies { get; set; }
        public bool MultipleForumThreads { get; set; }
        public bool LooseModFilesSupport { get; set; }
    }
}

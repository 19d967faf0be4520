/*
 * Flat set of boolean flags, one per mod action such as install, enable, rate, publish, download
 * or report, plus flags for dependencies, activation order and loose files. The class and every
 * property carry Preserve.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    /// <summary>
    /// Holds no logic; any flag left unset keeps its default of false.
    /// </summary>
    [Preserve]
    internal class InternalModGameActions
    {
        [Preserve]
        public bool install { get; set; }

        [Preserve]
        public bool enable { get; set; }

        [Preserve]
        public bool rate { get; set; }

        [Preserve]
        public bool publish { get; set; }

        [Preserve]
        public bool download { get; set; }

        [Preserve]
        public bool report { get; set; }

        [Preserve]
        public bool selectVersion { get; set; }

        [Preserve]
        public bool setActivationOrder { get; set; }

        [Preserve]
        public bool activationSets { get; set; }

        [Preserve]
        public bool view { get; set; }

        [Preserve]
        public bool modDependencies { get; set; }

        [Preserve]
        public bool multipleForumThreads { get; set; }

        [Preserve]
        public bool looseModFilesSupport { get; set; }
    }
}

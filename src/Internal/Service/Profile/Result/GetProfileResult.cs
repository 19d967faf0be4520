using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Profile.Result
{
    /// <inheritdoc />
    [Preserve]
    internal class GetProfileResult : PRILALIO.SDK.Contracts.Result
    {
        /// <summary>
        ///     The player's display name.
        /// </summary>
        [Preserve]
        public string DisplayName { get; set; }

        /// <summary>
        ///     If the player is banned.
        /// </summary>
        [Preserve]
        public bool IsBanned { get; set; }

        /// <summary>
        ///     If the player is a Developer.
        /// </summary>
        [Preserve]
        public bool Developer { get; set; }
    }
}

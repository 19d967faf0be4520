using System;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Profile.Response
{
    /// <inheritdoc />
    [Preserve]
    internal class GetProfileResponse : HTTPBodyBase
    {
        /// <summary>
        ///     The player's GUID.
        /// </summary>
        [Preserve]
        public String guid { get; set; }

        /// <summary>
        ///     The franchise the profile belongs to.
        /// </summary>
        [Preserve]
        public String franchise { get; set; }

        /// <summary>
        ///     The player's username; also called the display name.
        /// </summary>
        [Preserve]
        public String username { get; set; }

        /// <summary>
        ///     If the player is banned.
        /// </summary>   
        [Preserve]
        public String isBanned { get; set; }

        /// <summary>
        ///     If the player is a developer.
        /// </summary>   
        [Preserve]
        public String developer { get; set; }
    }
}

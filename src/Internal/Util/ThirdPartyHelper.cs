/*
 * Reads the user's id from a third-party client running next to the game.
 */
using System;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class ThirdPartyHelper
    {
        /// <summary>
        /// The 64-bit Steam id of the logged-on Steam user as a decimal string, or null when the
        /// Steam API has no user.
        /// </summary>
        internal static string GetSteamUserId()
        {
            IntPtr steamUser = SteamNativeMethods.SteamAPI_SteamUser_v023();
            if (steamUser == IntPtr.Zero)
            {
                return null;
            }

            ulong steamId = SteamNativeMethods.SteamAPI_ISteamUser_GetSteamID(steamUser);
            return steamId == 0 ? null : steamId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

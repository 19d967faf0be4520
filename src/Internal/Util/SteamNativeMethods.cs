/*
 * Calls into the Steam client library through its flat C API. Each call throws
 * DllNotFoundException when the library is not shipped with the game.
 */
using System;
using System.Runtime.InteropServices;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class SteamNativeMethods
    {
        private const string SteamApiLibrary = "steam_api64";

        [DllImport(SteamApiLibrary, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool SteamAPI_IsSteamRunning();

        /// <summary>
        /// The user interface of the running Steam client; zero when the game has not initialised
        /// the Steam API.
        /// </summary>
        [DllImport(SteamApiLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr SteamAPI_SteamUser_v023();

        [DllImport(SteamApiLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ulong SteamAPI_ISteamUser_GetSteamID(IntPtr steamUser);
    }
}

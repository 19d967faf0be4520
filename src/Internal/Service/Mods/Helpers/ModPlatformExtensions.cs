/*
 * The mods platform of a context platform (Windows, Linux and MacOS have one, other platforms
 * none) and the string the server uses for it; no platform gives null, so no os is sent.
 * The mods console platform is Xbox, where the older version dropped mods that were not final.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
    internal static class ModPlatformExtensions
    {
        static Dictionary<ModPlatform, string> modsPlatformStrings = new Dictionary<ModPlatform, string> {
             { ModPlatform.Windows, "windows" },
             { ModPlatform.Linux, "linux" },
             { ModPlatform.MacOS, "osx" }
        };

        internal static ModPlatform? GetModsPlatform(this Platform platform)
        {
            switch (platform)
            {
                case Platform.Windows:
                    return ModPlatform.Windows;
                case Platform.Linux:
                    return ModPlatform.Linux;
                case Platform.MacOS:
                    return ModPlatform.MacOS;
                default:
                    return null;
            }
        }

        internal static bool IsValidModsConsolePlatform(this Platform platform)
        {
            return platform == Platform.Xbox;
        }

        internal static string ToModsPlatformString(this ModPlatform platform)
        {
            return ((ModPlatform?)platform).ToModsPlatformString();
        }

        internal static string ToModsPlatformString(this ModPlatform? platform)
        {
            return platform != null && modsPlatformStrings.TryGetValue(platform.Value, out var value) ? value : null;
        }
    }
}

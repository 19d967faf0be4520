/*
 * The provider that a backend universe or platform name stands for; unknown names give Unknown.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class ProviderExtensions
    {
        /// <summary>
        /// Keys are lower case and the input is lowered before lookup, so "PSN" and "Xbox" both
        /// match. A name not listed here, such as "steam", gives Unknown.
        /// </summary>
        private static Dictionary<String, Provider> providers = new Dictionary<string, Provider>()
        {
            {"psn", Provider.PSN},
            {"xbox", Provider.XboxLive},
            {"nintendo", Provider.NintendoAccount},
            {"apple", Provider.AppleSignIn},
            {"google", Provider.Google},
            {"stadia", Provider.Stadia},
        };

        public static Provider GetProvider(this string provider)
        {
            // A null name gives Unknown and does not throw at ToLower.
            if (provider == null)
            {
                return Provider.Unknown;
            }
            if (providers.ContainsKey(provider.ToLower()))
            {
                return providers[provider.ToLower()];
            }

            return Provider.Unknown;
        }
    }
}

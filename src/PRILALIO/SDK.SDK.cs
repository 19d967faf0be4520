/*
 * Holds part of the SDK's error handling and its internal context. A static constructor fills a
 * list of wildcard message prefixes and a table that maps pairs of backend error code and message
 * to error enum values. A generic ErrorMapper stores values keyed by error category or subcategory
 * enums and, when given a whole Error, prefers its subcategory over its category. InternalContext
 * reads login state from the player cache, picks a backend host from the configured environment
 * and host type, and writes the SDK version details to a small text file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Net.Http;
using PRILALIO.Network;
using PRILALIO.Network.Unity;
using PRILALIO.Telemetry;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ISO;

namespace PRILALIO
{
    public static partial class SDK
    {
        #region Error


        #region Transform Error to New Error

        private partial class OldErrorToNewErrorTransformer
        {
            // ReSharper disable once UnusedMember.Local
            static OldErrorToNewErrorTransformer()
            {
                // Each entry is the text in front of a trailing asterisk in one of the message
                // keys below. For example, "Document " pairs with the key message "Document *" and
                // "missing field" pairs with "missing field*".
                WildCardTransform = new List<string>
                {
                    "found no account connected to",
                    "Document ",
                    "Invalid language, must be ISO 639-1:",
                    "missing field",
                    "Invalid name:",
                };
                // Keys pair a code with a message, so one code can lead to different enum values.
                // "not-authorized" with "Expired session token." gives ExpiredSessionToken, while
                // "not-authorized" with "Unauthorized" gives ForbiddenAccess. Tuple equality
                // compares the strings, so a freshly built tuple with the same code and message
                // finds the entry. The collection initializer calls Add for each line, so
                // repeating a code and message pair would throw when the class is first used.
                TransformMap = new Dictionary<Tuple<string, string>, Enum>
                {
                    { new Tuple<string, string>("not-authorized", ""), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "Not authorized"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "Unauthorized"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "Expired session token."), Error.NotAuthorized.ExpiredSessionToken},
                    { new Tuple<string, string>("not-authorized", "Expired refresh token."), Error.NotAuthorized.ExpiredRefreshToken},
                    { new Tuple<string, string>("not-authorized", "No existing account"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "found no account connected to*"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "User is not authorized to access this resource"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("not-authorized", "A user is not authorized to manage given activation set."), Error.NotFound.NoModPlayset},
                    { new Tuple<string, string>("forbidden-task-query", "Forbidden task query"), Error.NotAuthorized.ForbiddenAccess},
                    { new Tuple<string, string>("bad-password-length", ""), Error.InvalidInput.InvalidLength},
                    { new Tuple<string, string>("parse-failure", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-email", ""), Error.BadUserInput.InvalidEmail},
                    { new Tuple<string, string>("not-found", "Could not find document"), Error.NotFound.NoDocument},
                    { new Tuple<string, string>("not-found", "No matching document"), Error.NotFound.NoDocument},
                    { new Tuple<string, string>("not-found", "resource could not be found"), Error.NotFound.NoResource},
                    { new Tuple<string, string>("account-exists", ""), Error.DuplicateEntry.AccountExists },
                    { new Tuple<string, string>("dynamodb-failure", ""), Error.InternalError.DBError},
                    { new Tuple<string, string>("unsupported-account-details-keys", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("missing-required-account-details-keys", ""), Error.InvalidInput.MissingParameter },
                    { new Tuple<string, string>("invalid-country-code", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-language-code", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-script-code", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-ISO-8601-format", ""), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("internal-error", "Provided rating value is not allowed."), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("invalid-input-length", ""), Error.InvalidInput.InvalidLength},
                    { new Tuple<string, string>("ua", ""), Error.BadUserInput.UA},
                    { new Tuple<string, string>("third-party-exception", ""), Error.InternalError.ThirdPartyException},
                    { new Tuple<string, string>("duplicate-entry", "Document *"), Error.DuplicateEntry.DocumentExists},
                    { new Tuple<string, string>("session-does-not-exist", "there was no session found for the supplied input"), Error.NotAuthorized.ExpiredSessionToken},
                    { new Tuple<string, string>("internal-error", ""), Error.InternalError.InternalError},
                    { new Tuple<string, string>("bad-input", "Authorization header is not found"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Could not parse Authorization header => something wrong with session header"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Could not parse credentials from body"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Invalid language, must be ISO 639-1:*"), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("bad-input", "Missing required query parameters"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "missing field*"), Error.InvalidInput.AuthMissing},
                    { new Tuple<string, string>("bad-input", "Missing document type"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "Invalid name:*"), Error.InvalidInput.InvalidFormat},
                    { new Tuple<string, string>("bad-input", "Invalid header"), Error.InvalidInput.InvalidHeader},
                    { new Tuple<string, string>("bad-input", "User already registered"), Error.DuplicateEntry.AccountExists},
                    { new Tuple<string, string>("bad-input", "Missing email"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "Email is not valid"), Error.BadUserInput.InvalidEmail},
                    { new Tuple<string, string>("bad-input", "Missing password"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "Specified mod could not be found."), Error.NotFound.NoMod},
                    { new Tuple<string, string>("bad-input", "Some of the provided mods do not exist"), Error.NotFound.NoMod},
                    { new Tuple<string, string>("bad-input", "This mod can not be installed"), Error.NotFound.NoModVersion},
                    { new Tuple<string, string>("bad-input", "Attribute fileName.fileExtension is invalid. It should be *"), Error.InvalidInput.InvalidType},
                    { new Tuple<string, string>("bad-input", "Mod content is missing."), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("profile-does-not-exists", "profile username does not exist in table"), Error.NotFound.NoProfile},
                    { new Tuple<string, string>("invalid-mod-state", "Updates are disabled for this mod."), Error.InvalidState.ModDisabled},
                    { new Tuple<string, string>("bad-input", "mods: Must be set"), Error.InvalidInput.MissingParameter},
                    { new Tuple<string, string>("bad-input", "activationSetId: Must be a positive integer"), Error.InvalidInput.InvalidFormat},
                };
            }
        }

        #endregion

        /// <summary>
        /// Maps error enums to values of T. Lookup by a whole Error falls back from its subcategory
        /// to its category and then to default(T).
        /// </summary>
        public class ErrorMapper<T>
        {
            /// <summary>
            /// Keys are boxed enums, so category and subcategory values share one dictionary. Enum
            /// equality also checks the enum type, so equal numbers from two different enum types
            /// stay as separate keys.
            /// </summary>
            private Dictionary<Enum, T> categoryMapper = new Dictionary<Enum, T>();

            /// <summary>
            /// Dictionary.Add throws on a key that is already present, so each category can be
            /// mapped only once.
            /// </summary>
            public void AddMapping(Error.BaseCategory categoryKey, T value)
            {
                categoryMapper.Add(categoryKey, value);
            }

            /// <summary>
            /// Receives any enum, including subcategory values. It stores into the same dictionary
            /// as the overload above, so a value already added through either overload also throws
            /// here.
            /// </summary>
            public void AddMapping(Enum subCategorykey, T value)
            {
                categoryMapper.Add(subCategorykey, value);
            }

            public T this[Error key]
            {
                get
                {
                    // The subcategory is tried first, so the more specific mapping wins. If a
                    // category maps to A and one of its subcategories maps to B, an error with
                    // that subcategory yields B and any other subcategory of that category yields
                    // A.
                    if (categoryMapper.ContainsKey(key.SubCategory))
                    {
                        return categoryMapper[key.SubCategory];
                    }
                    if (categoryMapper.ContainsKey(key.Category))
                    {
                        return categoryMapper[key.Category];
                    }
                    // When neither key is mapped, the result is null for reference types and the
                    // zero value for value types. Callers cannot tell a missing mapping from a
                    // stored default.
                    return default(T);
                }
            }

            /// <summary>
            /// Looks up exactly the given key, with no fallback from a subcategory to its category.
            /// </summary>
            public T this[Enum key]
            {
                get
                {
                    // A BaseCategory key is unboxed and boxed again before the lookup. That finds
                    // the same entry the else branch would find for the same value.
                    if (key is Error.BaseCategory)
                    {
                        if (categoryMapper.ContainsKey((Error.BaseCategory)key))
                        {
                            return categoryMapper[(Error.BaseCategory)key];
                        }
                        return default(T);
                    }
                    else
                    {
                        if (categoryMapper.ContainsKey(key))
                        {
                            return categoryMapper[key];
                        }
                        return default(T);
                    }
                }
            }
        }
        #endregion

        #region Result


        #endregion

        #region InternalContext
        /// <summary>
        /// Gives SDK internals one place to read login state, the platform name and backend hosts.
        /// </summary>
        private class InternalContext
        {
            /// <summary>
            /// Reads the player cache on every access instead of storing a copy, so it reflects the
            /// latest login or logout.
            /// </summary>
            public bool LoggedIn { get { return Cache.Player.LoggedIn; } }

            public string GetPlatform() { return SDK.GetPlatform(Platform); }

            /// <summary>
            /// The result depends on both the host type and Config.Environment. None returns an
            /// empty string before the environment is checked at all.
            /// </summary>
            public string GetHostname(HostType hostType = HostType.Default)
            {
                if(hostType == HostType.None) { return ""; }
                // Local returns the same loopback address for every host type, telemetry included.
                // In the other listed environments, telemetry hosts end in "/v2" while API hosts
                // have no path, so callers add their own route after either kind.
                switch (Config.Environment)
                {
                    case BackendEnvironment.Local:
                        return "http://127.0.0.1:8080";
                    case BackendEnvironment.Test:
                        if(hostType == HostType.Telemetry) { return "https://test-telemetry.backend.example/v2"; }
                        return "https://test-api.backend.example";
                    case BackendEnvironment.Staging:
                        if(hostType == HostType.Telemetry) { return "https://staging-telemetry.backend.example/v2"; }
                        return "https://staging-api.backend.example";
                    case BackendEnvironment.Sandbox:
                        if(hostType == HostType.Telemetry) { return "https://sandbox-telemetry.backend.example/v2"; }
                        return "https://sandbox-api.backend.example";
                    case BackendEnvironment.Live:
                        if(hostType == HostType.Telemetry) { return "https://prod-telemetry.backend.example/v2"; }
                        return "https://api.backend.example";
                }
                // An environment value without a case is logged only at debug level, and the
                // caller gets the same empty string that HostType.None produces.
                Log(string.Format(Culture, "BackendEnvironment: \"{0}\", has not been implemented in PRILALIO.SDK.InternalContext.GetHostname(HostType)", Config.Environment), LogLevel.L1_Debug);
                return "";
            }

            /// <summary>
            /// Saves the version, revision and build time to "prilalio_sdk_info.txt" at the
            /// location FileIO.GetPath resolves.
            /// </summary>
            private void WriteSDKInfoFile()
            {
                var fileName = FileIO.GetPath("prilalio_sdk_info.txt");
                // The three values are joined with "|" in the order version, revision, build time.
                // The capacity of 64 is only the starting size, and the builder grows if the text
                // is longer.
                var strBuilder = new StringBuilder(64).Append(GetVersion()).Append("|").Append(GetRevisionVersion()).Append("|").Append(GetBuildTime());
                // The joined text is encoded as UTF-8 bytes and wrapped in a memory stream, which
                // is what FileIO.Write takes as its content.
                var contentStream = new MemoryStream(Encoding.UTF8.GetBytes(strBuilder.ToString()));
                var error = FileIO.Write(fileName, contentStream);
            }
        }
        #endregion

    }
}

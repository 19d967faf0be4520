/*
 * Maps an older backend error, given as a code and a message, to an error enum value. A fixed
 * table is keyed on code plus exact message, where an empty message is the catch-all entry for
 * that code. For codes in the wildcard list, a message that starts with one of the table's
 * messages for that code is first cut down to that message, so trailing detail after the known
 * text still matches. If neither the exact pair nor the code's catch-all is in the table,
 * Transform returns Error.BaseCategory.Undefined.
 */
using System;
using System.Collections.Generic;

namespace PRILALIO
{
    public static partial class SDK
    {
        /// <summary>
        /// Internal usage only
        /// </summary>
        private class OldErrorToNewErrorTransformer
        {
            /// <summary>
            /// Only these codes get prefix matching. A code not listed, such as "PLATFORM_DOWN",
            /// must match its table message exactly, so "HTTP Timeout" followed by any extra text
            /// falls through to Undefined, because that code has no catch-all.
            /// </summary>
            static private readonly List<string> WildCardTransform = new List<string>() {
                    "BAD_REQUEST",
                    "DISK_SPACE_NOT_ENOUGH",
                    "FORBIDDEN",
                    "FORBIDDEN; KIP_PRILALIO_TRUSTED_APP",
                    "FORBIDDEN; KIP_SIGNATURE_MISSING",
                    "GAMEPLAYER_ACCOUNT_NOT_FOUND",
                    "INTERNAL_ERROR",
                    "INVALID_GRANT",
                    "INVALID_PATH_SEGMENT",
                    "LINK_REQUEST_DENIED",
                    "NOT_ACCEPTABLE",
                    "NOT_FOUND",
                    "NO_CHANGE",
                    "PRILALIO_BANNED",
                    "PSN_LINK_REQUIRED",
                    "REQUEST_TIME_OUT",
                    "UNAUTHORIZED",
                    "VERSION_CONFLICT",
                    "XBOX_LIVE_LINK_REQUIRED"
                };
            /// <summary>
            /// Each code and message pair must be unique, since the collection initializer adds
            /// every entry and a duplicate key throws when the class is first used.
            /// </summary>
            static private Dictionary<Tuple<string, string>, Enum> TransformMap = new Dictionary<Tuple<string, string>, Enum>()
            {
                { new Tuple<string, string>("CACHE_ERROR", ""), Error.BackendError.InternalServerError },
                { new Tuple<string, string>("DB_ERROR", ""), Error.BackendError.InternalServerError },
                { new Tuple<string, string>("BUCKET_SIZE_EXCEEDED", "You are trying to upload a document over the limit of 26214400 bytes."), Error.UsageError.OutOfMemory },
                { new Tuple<string, string>("BUCKET_SIZE_EXCEEDED", "The bucket is only allowing 100000 bytes in total."), Error.UsageError.OutOfMemory },
                { new Tuple<string, string>("BUCKET_SIZE_EXCEEDED", "The max size of a document is 3072 "), Error.UsageError.DocumentTooBig },
                { new Tuple<string, string>("FORBIDDEN", "KIP_PRILALIO_TRUSTED_APP"), Error.PlatformError.KIP.Forbidden },
                { new Tuple<string, string>("FORBIDDEN", "KIP_SIGNATURE_MISSING"), Error.PlatformError.KIP.Forbidden },
                { new Tuple<string, string>("GAMEPLAYER_ACCOUNT_LINKED", "This PSN account is already linked to an existing PRILALIO account."), Error.UsageError.ForceRelink },
                { new Tuple<string, string>("GAMEPLAYER_ACCOUNT_LINKED", "This XBOX LIVE account is already linked to an existing PRILALIO account."), Error.UsageError.ForceRelink },
                { new Tuple<string, string>("GAMEPLAYER_ACCOUNT_NOT_FOUND", ""), Error.UserAccountError.LoginWithThirdParty_NoMatch },
                { new Tuple<string, string>("LIMIT_REACHED_GAME_LIMIT_REACHED", "Account limit reached, the maximum number of accounts for this title has already been reached."), Error.WarningError.Platform.PlayerReachedNumberOfAccountsLimit },
                { new Tuple<string, string>("LIMIT_REACHED_HAWK_LIMIT_REACHED", "Account limit reached"), Error.WarningError.Platform.DeviceReachedNumberOfAccountsLimit },
                { new Tuple<string, string>("NOT_ACCEPTABLE", "Age Consent missing"), Error.UserAccountError.UserMustSign_LocationDependantAndNotGDPR },
                { new Tuple<string, string>("NOT_ACCEPTABLE", "Please send back HAWK header with the password encrypted. Could not read REQUEST HEADER"), Error.UsageError.MissingHawkEncryption },
                { new Tuple<string, string>("NOT_ACCEPTABLE", "acceptedLegalDocs does not have a valid format"), Error.UsageError.PackageLegende.InvalidParameterFormat },
                { new Tuple<string, string>("NOT_ACCEPTABLE", "Age is not acceptable"), Error.UserAccountError.UserCountry_BelowLegalAge },
                { new Tuple<string, string>("NOT_ACCEPTABLE", "Age is invalid"), Error.UserAccountError.UserCountry_BelowLegalAge },
                { new Tuple<string, string>("NOT_ACCEPTABLE", "Account is in age gate time out. Please try again after"), Error.UserAccountError.AgeCheck_DeniedAccess },
                { new Tuple<string, string>("NOT_FOUND", "There are no document at the given path"), Error.DocumentError.DownloadNotFound },
                { new Tuple<string, string>("PRILALIO_BANNED", "Player [db:gameplayer] is banned"), Error.PlatformError.Login.PlayerBan },
                { new Tuple<string, string>("PRILALIO_BANNED", "Can't login with this HAWK"), Error.PlatformError.Login.DeviceBan },
                { new Tuple<string, string>("PRILALIO_BANNED", "Could not identify the HAWK. Please login."), Error.PlatformError.Login.DeviceNotIdentified },
                { new Tuple<string, string>("PLATFORM_DOWN", "No channel connection to PRILALIOServices"), Error.GameplatformError.NoPRILALIOServicesConnectionError },
                { new Tuple<string, string>("PLATFORM_DOWN", "HTTP Timeout"), Error.GameplatformError.TouchBarMessage },
                { new Tuple<string, string>("PSN_LINK_REQUIRED", "This username is already linked to a PRILALIO Account"), Error.UsageError.AlreadyLinked },
                { new Tuple<string, string>("UNAUTHORIZED", "Only Player logins or 3rd party relays can use this command"), Error.UserAccountError.LoginWithEmail_NotLinked },
                { new Tuple<string, string>("XBOX_LIVE_LINK_REQUIRED", ""), Error.UserAccountError.LoginWithThirdParty_NoMatch },
                { new Tuple<string, string>("PSN_LINK_REQUIRED", ""), Error.UserAccountError.LoginWithThirdParty_NoMatch }
            };
            
            /// <summary>
            /// Example: code "NOT_ACCEPTABLE" with "Account is in age gate time out. Please try
            /// again after" plus a time is trimmed to the table message and maps to
            /// AgeCheck_DeniedAccess. Code "NOT_FOUND" with any other message finds no catch-all
            /// and returns Undefined.
            /// </summary>
            static public Enum Transform(string errorCode, string errorMessage)
            {
                // We support wildcards for some of the common messages
                if (errorMessage != null)
                {
                    foreach (var error in WildCardTransform)
                    {
                        if (errorCode == error)
                        {
                            foreach (var key in TransformMap.Keys)
                            {
                                // Catch-all entries are skipped, and the comparison is ordinal and
                                // case-sensitive. The first key the dictionary enumeration yields
                                // wins; only that key's message replaces the original.
                                if (key.Item1 == error && key.Item2.Length > 0 && errorMessage.StartsWith(key.Item2, StringComparison.Ordinal))
                                {
                                    errorMessage = key.Item2;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }

                // A null message skips the prefix step and never equals a table message, so it can
                // only match the code's catch-all.
                Tuple<string, string> t = new Tuple<string, string>(errorCode, errorMessage);

                if (TransformMap.ContainsKey(t))
                {
                    return TransformMap[t];
                }

                // Catch-all for the code, for example any message with
                // "GAMEPLAYER_ACCOUNT_NOT_FOUND" maps to LoginWithThirdParty_NoMatch.
                t = new Tuple<string, string>(errorCode, "");

                if (TransformMap.ContainsKey(t))
                {
                    return TransformMap[t];
                }

                return Error.BaseCategory.Undefined;
            }
        }
    }
}

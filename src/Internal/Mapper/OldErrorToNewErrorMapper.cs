/*
 * Translates a server error code plus its message text into one of the SDK's error enum values.
 * Map first rewrites a message that begins with a known prefix as that prefix followed by an
 * asterisk. It then looks the (code, message) pair up in TransformMap, retries with an empty
 * message as a code-only fallback, and finally returns BaseCategory.Undefined. Both tables are
 * static and nothing here changes them after type initialization, so calls share no mutable state.
 */
using System;
using System.Collections.Generic;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Internal.Mapper
{
    /// <summary>
    /// Holds no state of its own apart from the two static tables; Map is its only method.
    /// </summary>
    internal class OldErrorToNewErrorMapper
    {
        /// <summary>
        /// Checked in list order and the first matching prefix wins, so a longer prefix must come
        /// before any shorter prefix it starts with. Each prefix here has a matching TransformMap
        /// entry ending in an asterisk; a prefix added here without that entry never matches
        /// exactly and falls through to the code-only lookup.
        /// </summary>
        private static readonly List<string> WildCardTransform = new List<string>()
        {
            "found no account connected to",
            "Document ",
            "Invalid language, must be ISO 639-1:",
            "missing field",
            "Invalid name:",
            "Attribute fileName.fileExtension is invalid. It should be "
        };

        /// <summary>
        /// Keys are (error code, message) tuples compared by value with case-sensitive ordinal
        /// string equality, and an empty message marks the code-only fallback entry for that code.
        /// Entries go through the collection initializer, so a repeated key throws during type
        /// initialization and makes the whole class unusable. Values come from several enum types,
        /// which is why the value type is Enum.
        /// </summary>
        private static Dictionary<Tuple<string, string>, Enum> TransformMap = new Dictionary<Tuple<string, string>, Enum>
        {
            { new Tuple<string, string>("not-authorized",""),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("not-authorized","Not authorized"),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("not-authorized","Unauthorized"),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("not-authorized","Expired session token."),Contracts.Enums.Errors.NotAuthorized.ExpiredSessionToken},
            { new Tuple<string, string>("not-authorized","Expired refresh token."),Contracts.Enums.Errors.NotAuthorized.ExpiredRefreshToken},
            { new Tuple<string, string>("not-authorized","No existing account"),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("not-authorized","found no account connected to*"),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("not-authorized","User is not authorized to access this resource"),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("not-authorized","A user is not authorized to manage given activation set."),Contracts.Enums.Errors.NotFound.NoModPlayset},
            { new Tuple<string, string>("forbidden-task-query","Forbidden task query"),Contracts.Enums.Errors.NotAuthorized.ForbiddenAccess},
            { new Tuple<string, string>("bad-password-length",""),Contracts.Enums.Errors.InvalidInput.InvalidLength},
            { new Tuple<string, string>("parse-failure",""),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("invalid-email",""),Contracts.Enums.Errors.BadUserInput.InvalidEmail},
            { new Tuple<string, string>("not-found","Could not find document"),Contracts.Enums.Errors.NotFound.NoDocument},
            { new Tuple<string, string>("not-found","No matching document"),Contracts.Enums.Errors.NotFound.NoDocument},
            { new Tuple<string, string>("not-found","resource could not be found"),Contracts.Enums.Errors.NotFound.NoResource},
            { new Tuple<string, string>("account-exists",""),Contracts.Enums.Errors.DuplicateEntry.AccountExists},
            { new Tuple<string, string>("dynamodb-failure",""),Contracts.Enums.Errors.InternalError.DBError},
            { new Tuple<string, string>("unsupported-account-details-keys",""),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("missing-required-account-details-keys",""),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            { new Tuple<string, string>("invalid-country-code",""),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("invalid-language-code",""),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("invalid-script-code",""),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("invalid-ISO-8601-format",""),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("internal-error","Provided rating value is not allowed."),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("invalid-input-length",""),Contracts.Enums.Errors.InvalidInput.InvalidLength},
            { new Tuple<string, string>("ua",""),Contracts.Enums.Errors.BadUserInput.UA},
            { new Tuple<string, string>("third-party-exception",""),Contracts.Enums.Errors.InternalError.ThirdPartyException},
            { new Tuple<string, string>("duplicate-entry","Document *"),Contracts.Enums.Errors.DuplicateEntry.DocumentExists},
            { new Tuple<string, string>("session-does-not-exist","there was no session found for the supplied input"),Contracts.Enums.Errors.NotAuthorized.ExpiredSessionToken},
            { new Tuple<string, string>("internal-error",""),Contracts.Enums.Errors.InternalError.InternalError},
            { new Tuple<string, string>("bad-input","Authorization header is not found"),Contracts.Enums.Errors.InvalidInput.AuthMissing},
            { new Tuple<string, string>("bad-input","Could not parse Authorization header => something wrong with session header"),Contracts.Enums.Errors.InvalidInput.AuthMissing},
            { new Tuple<string, string>("bad-input","Could not parse credentials from body"),Contracts.Enums.Errors.InvalidInput.AuthMissing},
            { new Tuple<string, string>("bad-input","Invalid language, must be ISO 639-1:*"),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("bad-input","Missing required query parameters"),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            { new Tuple<string, string>("bad-input","missing field*"),Contracts.Enums.Errors.InvalidInput.AuthMissing},
            { new Tuple<string, string>("bad-input","Missing document type"),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            { new Tuple<string, string>("bad-input","Invalid name:*"),Contracts.Enums.Errors.InvalidInput.InvalidFormat},
            { new Tuple<string, string>("bad-input","Invalid header"),Contracts.Enums.Errors.InvalidInput.InvalidHeader},
            { new Tuple<string, string>("bad-input","User already registered"),Contracts.Enums.Errors.DuplicateEntry.AccountExists},
            { new Tuple<string, string>("bad-input","Missing email"),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            { new Tuple<string, string>("bad-input","Email is not valid"),Contracts.Enums.Errors.BadUserInput.InvalidEmail},
            { new Tuple<string, string>("bad-input","Missing password"),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            { new Tuple<string, string>("bad-input","Specified mod could not be found."),Contracts.Enums.Errors.NotFound.NoMod},
            { new Tuple<string, string>("bad-input","Some of the provided mods do not exist"),Contracts.Enums.Errors.NotFound.NoMod},
            { new Tuple<string, string>("bad-input","This mod can not be installed"),Contracts.Enums.Errors.NotFound.NoModVersion},
            { new Tuple<string, string>("bad-input","Attribute fileName.fileExtension is invalid. It should be *"),Contracts.Enums.Errors.InvalidInput.InvalidType},
            { new Tuple<string, string>("bad-input","Mod content is missing."),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            { new Tuple<string, string>("profile-does-not-exists","profile username does not exist in table"),Contracts.Enums.Errors.NotFound.NoProfile},
            { new Tuple<string, string>("invalid-mod-state","Updates are disabled for this mod."),Contracts.Enums.Errors.InvalidState.ModDisabled},
            { new Tuple<string, string>("bad-input","mods: Must be set"),Contracts.Enums.Errors.InvalidInput.MissingParameter},
            {new Tuple<string, string>("bad-input","activationSetId: Must be a positive integer"),Contracts.Enums.Errors.InvalidInput.InvalidFormat}
        };

        /// <summary>
        /// Returns a boxed value from one of several error enums. Example: ("internal-error",
        /// "Provided rating value is not allowed.") matches exactly and gives
        /// InvalidInput.InvalidFormat. ("internal-error", "timeout") misses, hits the
        /// ("internal-error", "") entry and gives InternalError.InternalError. An unknown code such
        /// as ("teapot", "x") gives BaseCategory.Undefined.
        /// </summary>
        public static Enum Map(string errorCode, string errorMessage)
        {
            // A null message skips the rewrite. The exact lookup then uses a null tuple item,
            // which Tuple equality tolerates and which no entry matches, so the code-only fallback
            // decides.
            if (errorMessage != null)
            {
                foreach (var wildcard in WildCardTransform)
                {
                    // Matching looks at the message prefix only and ignores the error code. For
                    // example "missing field userId" becomes "missing field*", and with code
                    // "bad-input" it maps to InvalidInput.AuthMissing.
                    if (errorMessage.StartsWith(wildcard))
                    {
                        errorMessage = wildcard + "*";
                        // Stopping at the first match rewrites the message only once.
                        break;
                    }
                }
            }

            // The exact pair is looked up first so that message-specific entries override the
            // code-only default for the same code.
            var key = new Tuple<string, string>(errorCode, errorMessage);
            if (TransformMap.ContainsKey(key))
            {
                return TransformMap[key];
            }

            // Code-only fallback: an unlisted message for this code, including one rewritten by a
            // prefix, lands here when the code has an empty-message entry.
            key = new Tuple<string, string>(errorCode, "");
            if (TransformMap.ContainsKey(key))
            {
                return TransformMap[key];
            }

            // Reached when both lookups miss, which includes every call with a null error code.
            return Contracts.Enums.Errors.BaseCategory.Undefined;
        }
    }
}

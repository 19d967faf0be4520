/*
 * Error categories and their sub-categories. BaseCategory lists the categories, and each nested
 * enum named after a category holds that category's sub-categories. Error depends on this naming:
 * it parses the category from a sub-category enum's type name, and it finds the sub-category enum
 * from the category's name.
 */
using System;

namespace PRILALIO.SDK.Contracts.Enums
{
    public static class Errors
    {
        /// <summary>
        /// Undefined is the only category with no nested enum of its own, so a sub-category parsed
        /// under it always falls back to BaseCategory.Undefined in Error. A new category needs a
        /// nested enum of exactly its name here, or its sub-category strings parse as Undefined.
        /// </summary>
        public enum BaseCategory
        {
            NotAuthorized,

            NotFound,

            BadInput,

            BadUserInput,

            InvalidInput,

            DuplicateEntry,

            Nintendo,

            Xbox,

            InternalError,

            InvalidState,

            InvalidNetworkResponse,

            Mods,
    
            Forbidden,
    
            Google,
    
            Undefined,

            Cancelled,
        }

        public enum NotAuthorized
        {
            ExpiredRefreshToken,

            ExpiredSessionToken,

            SessionTooLowTrustLevel,

            InvalidAuthentication,

            RejectedByThirdParty,

            ForbiddenAccess,

            AutomaticLoginFailure,
        }

        public enum Forbidden
        {
            InactiveCampaign,

            MissingThirdPartyConnection,

            DuplicateThirdPartyConnection,

            TelemetryNotCollected,
        }


        /// <summary>
        /// Numbering starts at 1 and skips 2, so NoDocument is 1, NoMod is 3 and NoModVersion to
        /// NoResource are 4 to 8. Error compares sub-categories by enum type and name, not by these
        /// numbers.
        /// </summary>
        public enum NotFound
        {
            NoDocument = 1,

            NoMod = 3,

            NoModVersion,

            NoModPlayset,

            NoProfile,

            NoAchievement,

            NoResource,
        }

        public enum BadInput
        {
            BadInput,
        }

        public enum BadUserInput
        {
            UA,

            InvalidEmail,
        }

        public enum DuplicateEntry
        {
            AccountExists,

            DocumentExists,
        }

        public enum Nintendo
        {
            Unspecified,

            CancelledByUser,

            NetworkServiceAccountUnavailable,

            NetworkCommunicationError,

            NetworkConnectionLost,

            RequestsBlocked
        }
    
        public enum Google
        {
            UserSigninRequired,
        
            ClientIdRequired
        }

        public enum Xbox
        {
            Unspecified,

            NoDefaultUser,

            ResolveUserIssueRequired,

            AbortedByUser
        }

        /// <summary>
        /// Like BadInput, this enum has a member with its own name, so Error.ToString prints
        /// InternalError.InternalError for it.
        /// </summary>
        public enum InternalError
        {
            ThirdPartyException,

            DBError,

            DiskFullError,

            DiskPermissionError,

            FileIOError,

            RemoteLogoutFailed,

            InternalError,

            PlatypatchError,
        }

        public enum InvalidInput
        {
            MissingParameter,

            InvalidType,

            InvalidLength,

            InvalidFormat,

            AuthMissing,

            InvalidHeader,
        }

        public enum InvalidState
        {
            TelemetryDisabled,

            NotLoggedIn,

            ModDisabled,
        }

        public enum InvalidNetworkResponse
        {
            MalformedJSON,

            HttpRequestError,

            NetworkSendError,

            TaskTimeoutError,

            UnexpectedResponseError,

            NoResponseBody,

            ModDownloadFailedError,

            NetworkError,
        }

        public enum Cancelled
        {
            ByUser,
        }

        public enum Mods
        {
            PromptNeeded,

            SyncOngoing,

            OperationsOngoing,

            LocalError,

            UnableToComplete,
        }
    }
}

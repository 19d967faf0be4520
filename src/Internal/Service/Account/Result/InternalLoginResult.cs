/*
 * Extends the shared Result with the fields of a completed sign-in: user id, trust level,
 * namespace, token, refresh token and a nullable timestamp, which may be absent.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using System;

namespace PRILALIO.SDK.Internal.Service.Account.Result
{
    [Preserve]
    internal class InternalLoginResult : PRILALIO.SDK.Contracts.Result

    {
        [Preserve] public string UserId { get; set; }

        [Preserve] public TrustLevel TrustLevel { get; set; }

        [Preserve] public string Namespace { get; set; }

        [Preserve] public string Token { get; set; }

        [Preserve] public DateTime? Timestamp { get; set; }

        [Preserve] public string RefreshToken { get; set; }
    }
}

/*
 * Account-level record nested in GetDetailsResponse: email and its verification flag, plus
 * creation date, referer and source as plain strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Response
{
    [Preserve]
    internal class AccountResponse
    {
        [Preserve] public string email { get; set; }

        [Preserve] public bool isEmailVerified { get; set; }

        [Preserve] public string creationDate { get; set; }

        [Preserve] public string referer { get; set; }

        [Preserve] public string source { get; set; }
    }
}

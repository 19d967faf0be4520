/*
 * Sign-up request body filled by CreateAccountInputData.ToAccountCreateDescRequest. Credentials
 * and attribution strings are public fields, and personal details and mail and marketing options
 * sit in two nested child objects.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Request
{
    [Preserve]
    internal class AccountCreateDescRequest
    {
        [Preserve] public string email;

        [Preserve] public string password;

        [Preserve] public string source;

        [Preserve] public string referer;

        [Preserve] public string sourceService;

        [Preserve] public string campaign;

        [Preserve] public string medium;

        [Preserve] public string channel;

        [Preserve] public AccountCreateDetailsRequest details;

        [Preserve] public AccountCreateOptionsRequest options;
    }
}

/*
 * Sign-up options: the email template and landing URL to use, a referring account, and a marketing
 * permission flag that stays false unless set.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Request
{
    [Preserve]
    internal class AccountCreateOptionsRequest
    {
        [Preserve] public string emailTemplate;

        [Preserve] public string landingUrl;

        [Preserve] public string refererAccount;

        [Preserve] public bool marketingPermission;
    }
}

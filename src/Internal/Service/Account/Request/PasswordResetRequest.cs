/*
 * Password reset request body: the account's email plus the name of the email template to send.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Request
{
    [Preserve]
    internal class PasswordResetRequest
    {
        [Preserve] public string email;

        [Preserve] public string emailTemplate;
    }
}

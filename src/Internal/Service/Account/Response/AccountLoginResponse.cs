/*
 * Sign-in response body that extends HTTPBodyBase with one nested session object holding the
 * session fields.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Service.Account.Response
{
    [Preserve]
    internal class AccountLoginResponse : HTTPBodyBase
    {
        [Preserve] public SessionResponse session { get; set; }
    }
}

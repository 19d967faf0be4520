/*
 * Response body pairing the account record with its personal details, as two nested objects on top
 * of HTTPBodyBase; either may be null.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Service.Account.Response
{
    [Preserve]
    internal class GetDetailsResponse : HTTPBodyBase
    {
        [Preserve] public AccountResponse account { get; set; }

        [Preserve] public AccountDetailsResponse accountDetails { get; set; }
    }
}

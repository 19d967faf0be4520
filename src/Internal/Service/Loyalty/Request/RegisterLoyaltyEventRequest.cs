/*
 * Outgoing request body that names a loyalty event and its type within a namespace.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Request
{
    [Preserve]
    public class RegisterLoyaltyEventRequest
    {
        [Preserve] public string @namespace;
        [Preserve] public string @event;
        [Preserve] public string type;
    }
}

/*
 * Reply body listing the titles the server records as viewed by the player.
 */
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    [Preserve]
    internal class LegalViewedResponse: HTTPBodyBase
    { 
        [Preserve] public string[] viewed {get; set;}
    }
}

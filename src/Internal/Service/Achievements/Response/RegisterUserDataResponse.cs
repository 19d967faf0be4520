/*
 * Reply to the progress PUT, mapping each sent id to a status object. The service compares each
 * status as text with OK.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    internal class RegisterUserDataResponse : HTTPBodyBase
    {
        [Preserve] public Dictionary<string, object> data { get; set; }
    }
}

/*
 * Request body carrying only a game and a name, both as public string fields.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Request
{
    [Preserve]
    internal class CreatePlaysetRequest
    {
        [Preserve]
        public string game;
        [Preserve]
        public string name;
    }
}

/*
 * Result of a registration, returning a Guid and a Path, both as strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class RegisterResult : Contracts.Result
    {
        [Preserve] public string Guid { get; set; }
        [Preserve] public string Path { get; set; }
    }
}

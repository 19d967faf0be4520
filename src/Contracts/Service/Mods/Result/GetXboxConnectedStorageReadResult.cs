/*
 * Result of reading a value from Xbox connected storage, returned as a string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetXboxConnectedStorageReadResult : Contracts.Result
    {
        [Preserve] public string Value { get; set; }
    }
}

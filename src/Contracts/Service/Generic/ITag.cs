/*
 * Read-only tag exposing an identifier and a display name.
 */
namespace PRILALIO.SDK.Contracts.Service.Generic
{
    public interface ITag
    {
        string Id { get; }
        string DisplayName { get; }
    }
}

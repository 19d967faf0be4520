/*
 * Sort orders for mods, a public enum inside an Internal namespace.
 */
namespace PRILALIO.SDK.Internal.Service.Mods.Enums
{
    public enum SortMethod
    {
        Best,
        DisplayName,
        Created,
        Updated,
        Rating,
        Popularity,
        ActivationOrder
    }
}

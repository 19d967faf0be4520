namespace PRILALIO.SDK.Internal.Service.Mods.Enums
{
    internal enum SortMethod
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

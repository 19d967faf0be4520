/*
 * Kinds of loyalty reward.
 */
namespace PRILALIO.SDK.Contracts.Service.Loyalty.Enums
{
    /// <summary>
    /// Point is the first member and therefore the default value, which is what a
    /// reward type string that fails to parse turns into.
    /// </summary>
    public enum RewardType {
        Point,
        SKU,
        Item
    }
}

/*
 * Public calls of the inventory service: get the logged-in player's inventory items.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Inventory.Result;

namespace PRILALIO.SDK.Contracts.Service.Inventory
{
    public interface IInventoryService
    {
        Task<InventoryItemsResult> GetInventoryItems();
    }
}

/*
 * Fetches the logged-in player's inventory items for a namespace over REST and returns them as a
 * string-to-string dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Inventory;
using PRILALIO.SDK.Contracts.Service.Inventory.Result;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Internal.Service.Inventory.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Service.Inventory
{
	internal class InventoryService : InternalService, IInventoryService
	{
		internal InventoryService(Context context): base("Inventory", context)
		{
		}

		/// <summary>
		/// Public entry point that uses the context's own namespace.
		/// </summary>
		public Task<InventoryItemsResult> GetInventoryItems()
		{
			return GetInventoryItems(_context.Namespace);
		}


		#region INTERNAL

		internal async Task<InventoryItemsResult> GetInventoryItems(string @namespace, FlowData flowData = null)
		{
			// Without a login it returns a not-logged-in result and sends no request.
			if(!await _context.GetLoggedIn().ConfigureAwait(false)) return NotLoggedIn<InventoryItemsResult>("retrieve a items list");


			// This fresh flow data only tags the log line; the request and parser use the caller's
			// flowData.
			FlowData fd = new FlowData();
			Log("Inventory.GetInventoryItems", LogLevel.L1_Debug, fd);


			// Sends GET inventory with the auth header, the namespace and category=items.
			PRILALIO.SDK.Network.Models.Response response = await CreateRequestBuilder(flowData)
				.SetRestMethod(RESTMethod.GET)
				.SetPath("inventory")
				.SetAuthHeader()
				.AddParameterToPath("namespace", @namespace)
				.AddParameterToPath("category", "items")
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<GetInventoryItemsResponse> parser = CreateResponseParser<GetInventoryItemsResponse>(response, flowData, true, false);
			GetInventoryItemsResponse inventoryItemsResponse = parser.GetResponse();
			InventoryItemsResult result = parser.GetResultObject<InventoryItemsResult>();

			if (!result.Success) return result;
			// The reply's items map is keyed by namespace; only the requested namespace's inner
			// map is copied into a new dictionary. Otherwise the result gets an empty dictionary,
			// so InventoryItems is never null on success.
			if (inventoryItemsResponse.items.ContainsKey(@namespace) && inventoryItemsResponse.items[@namespace].Count > 0) result.InventoryItems = new Dictionary<string, string>(inventoryItemsResponse.items[@namespace]);
			else result.InventoryItems = new Dictionary<string, string>();
			return result;
		}

        #endregion

    }
}

/*
 * Subscribes to, unsubscribes from, enables and disables mods in playsets.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    internal interface IModsSubscriptionService
    {
        /// <summary>
        /// Takes any IEnumerable of IMod for one playset; enableMod has no default, so each caller
        /// must choose it.
        /// </summary>
        Task<SubscribeResult> Subscribe(System.Collections.Generic.IEnumerable<IMod> mods, int playsetId, bool enableMod, FlowData flowData = null);
        Task<Result> Unsubscribe(int modId, int playsetId, FlowData flowData = null);
        /// <summary>
        /// The Unsubscribe overloads name a mod by int id or by string name, each with or without a
        /// playsetId.
        /// </summary>
        Task<Result> Unsubscribe(int modId, FlowData flowData = null);
        Task<Result> Unsubscribe(string modName, int playsetId, FlowData flowData = null);
        Task<Result> Unsubscribe(string modName, FlowData flowData = null);
        /// <summary>
        /// Only the int-id Enable has enableOnBackend, and it defaults to true; no Disable overload
        /// has such a flag.
        /// </summary>
        Task<Result> Enable(int modId, int playsetId, bool enableOnBackend = true, FlowData flowData = null);
        Task<Result> Enable(string modName, int playsetId, FlowData flowData = null);
        Task<Result> Disable(int modId, int playsetId, FlowData flowData = null);
        Task<Result> Disable(string modName, int playsetId, FlowData flowData = null);
    }
}

/*
 * Sets the activation order of game mods, with each call gated by a mod-process count that
 * InternalMods keeps.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.Network.HTTP;

namespace PRILALIO
{
    public static partial class SDK
    {
        public partial class Mods : Service
        {
            private static Dictionary<Mods.SortMethod, string> sortKVs;
            private static Dictionary<string, Mods.ModState> statesKVs;
            private static Dictionary<string, Mods.LocalType> localtypeKVs;
            private InternalMods InternalMods;

            #region Set Activation Order
            /// <summary>
            /// SetModProcessCount must succeed before the order is sent, and its failure is
            /// returned unchanged. UnsetModProcessCount runs once the awaited call returns,
            /// whatever its result.
            /// </summary>
            public async Task<SDK.Result> SetActivationOrder(List<Mods.ModActivation> modActivationOrderList, int? playsetId = null)
            {
                SDK.Result result = this.InternalMods.SetModProcessCount();
                if (!result.Success)
                    return result;

                SDK.Result retResult = await this.InternalMods.SetActivationOrder(modActivationOrderList, playsetId);

                this.InternalMods.UnsetModProcessCount();
                return retResult;
            }
            #endregion
        }
    }
}

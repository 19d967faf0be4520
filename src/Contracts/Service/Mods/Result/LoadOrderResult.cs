/*
 * Result holding mods with their load positions. The constructor starts OrderList empty rather
 * than null, so it can be enumerated right away.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class LoadOrderResult : Contracts.Result
    {
        [Preserve] public List<ModLoadOrder> OrderList { get; set; }

        [Preserve]
        public LoadOrderResult()
        {
            OrderList = new List<ModLoadOrder>();
        }
    }
}

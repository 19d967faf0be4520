/*
 * Groups a playset's general data with dictionaries of subscribed, work-in-progress and unmanaged
 * mods. ContractFormatVersion has a private setter that this class never assigns.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    public class PlaysetMetaData
    {
        public int ContractFormatVersion { get; private set; }

        public PlaysetGeneralMetaData GeneralData { get; set; }

        public Dictionary<string, PlaysetSubscribedModMetaData> SubscribedMods { get; set; }

        public Dictionary<string, PlaysetWipModMetaData> WipMods { get; set; }

        public Dictionary<string, PlaysetUnmanagedModMetaData> UnmanagedMods { get; set; }
    }
}

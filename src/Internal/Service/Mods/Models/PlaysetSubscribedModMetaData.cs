/*
 * Describes a subscribed mod's place in a playset by numeric id, version, load order and enabled
 * flag, with value equality over all four fields.
 */
using System;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    public class PlaysetSubscribedModMetaData : IPlaysetModMetaData
    {
        public int Id { get; set; }
        public string Version { get; set; }
        public int LoadOrder { get; set; }
        public bool IsEnabled { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is PlaysetSubscribedModMetaData)) return false;
            return Id == ((PlaysetSubscribedModMetaData)obj).Id
                   && Version == ((PlaysetSubscribedModMetaData)obj).Version
                   && LoadOrder == ((PlaysetSubscribedModMetaData)obj).LoadOrder
                   && IsEnabled == ((PlaysetSubscribedModMetaData)obj).IsEnabled;
        }

        public override int GetHashCode()
        {
            // XOR of the same four fields that Equals compares, so equal entries always hash the
            // same.
            return Id.GetHashCode() ^ Version.GetHashCode() ^ LoadOrder.GetHashCode() ^ IsEnabled.GetHashCode();
        }
    }
}

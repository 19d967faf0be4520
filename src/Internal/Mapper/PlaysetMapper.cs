/*
 * Converts playset and mod data between server responses, locally cached tracked metadata and the
 * public playset models. The ToPlayset and ToPlaysetMod overloads build public models, merging a
 * playset entry's own metadata (id, version, enabled flag, load order) with display data from an
 * IMod. ToPlaysetGeneralMetadata and ToPlaysetSubscribedModMetaData reduce public models back to
 * what a playset stores. The ToPlaysetIn methods find a mod by key in one of the cache's three
 * tracked lists and report how that playset holds it. No method keeps state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    internal static class PlaysetMapper
    {
        /// <summary>
        /// Reads every field from GeneralDataTracked.TrackedObject, so both must be non-null. The
        /// cache's mod lists are not consulted.
        /// </summary>
        internal static Playset ToPlayset(this CachedPlaysetMetaData cachedPlaysetMetaData)
        {
            return new Playset
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                Updated = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Updated,
                LatestModUpdate = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.PlaysetModsLatestUpdated,
                ModsCount = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.ModsCount,
                ModsSize = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.ModsSize,
                DisplayImagePath = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.DisplayImagePath
            };
        }

        /// <summary>
        /// Narrower than the cached ToPlayset: Updated and LatestModUpdate are not carried over, so
        /// a round trip through these two methods loses both timestamps.
        /// </summary>
        internal static PlaysetGeneralMetaData ToPlaysetGeneralMetadata(this Playset playset)
        {
            return new PlaysetGeneralMetaData
            {
                Id = playset.PlaysetId,
                Name = playset.Name,
                ModsCount = playset.ModsCount,
                ModsSize = playset.ModsSize,
                DisplayImagePath = playset.DisplayImagePath
            };
        }

        /// <summary>
        /// ParseDateTime converts the response's updated and latestModUpdate values into the
        /// model's date fields. The other fields are copied as they arrive.
        /// </summary>
        internal static Playset ToPlayset(this ListPlaysetResponse playsetResponse)
        {
            var playset = new Playset()
            {
                PlaysetId = playsetResponse.id,
                Name = playsetResponse.name,
                DisplayImagePath = playsetResponse.displayImagePath,
                ModsCount = playsetResponse.modsCount,
                ModsSize = playsetResponse.modsSize,
                Updated = playsetResponse.updated.ParseDateTime("Mods.ListAllPlaysets", "set.updated", "ModMapper"),
                LatestModUpdate = playsetResponse.latestModUpdate.ParseDateTime("Mods.ListAllPlaysets", "set.updated", "ModMapper")
            };

            return playset;
        }

        internal static PlaysetSubscribedMod ToPlaysetMod(this ModInPlaysetResponse modInPlaysetResponse)
        {
            // Version takes preferredVersion, turned into a string through interpolation, whenever
            // it is non-null, and latestVersion only when it is null; a preferredVersion of 3
            // yields "3" whatever latestVersion holds. Each tag string becomes a ModTag whose Id
            // and DisplayName are both that string. Null tags stay null rather than becoming an
            // empty array.
            var mod = new PlaysetSubscribedMod
            {
                Id = modInPlaysetResponse.modId,
                ShortDescription = modInPlaysetResponse.shortDescription,
                RequiredGameVersion = modInPlaysetResponse.requiredVersion,
                DisplayName = modInPlaysetResponse.displayName,
                Version = modInPlaysetResponse.preferredVersion != null ? $"{modInPlaysetResponse.preferredVersion}" : modInPlaysetResponse.latestVersion,
                IsEnabled = modInPlaysetResponse.enabled,
                LoadOrder = modInPlaysetResponse.loadOrder,
                DisplayImagePath = modInPlaysetResponse.displayImagePath,
                Size = modInPlaysetResponse.size,
                Tags = modInPlaysetResponse.tags?.Select(t => new ModTag { Id = t, DisplayName = t }).ToArray(),
                Updated = modInPlaysetResponse.updated.ParseDateTime("Mods.GetModsInPlayset", "mod.updated", "ModMapper"),
                State = modInPlaysetResponse.state.GetModState()
            };

            // The property pattern holds only for a non-null array with at least one element. A
            // null or empty thirdPartyLinks leaves ThirdPartyProfiles unassigned here instead of
            // setting an empty list.
            if (modInPlaysetResponse.thirdPartyLinks is { Length: > 0 })
            {
                mod.ThirdPartyProfiles = new List<ThirdPartyProfile>();
                foreach (var thirdPartyLink in modInPlaysetResponse.thirdPartyLinks)
                {
                    mod.ThirdPartyProfiles.Add(
                        new ThirdPartyProfile
                        {
                            Provider = thirdPartyLink.platform.GetProvider(),
                            Id = thirdPartyLink.thirdPartyId,
                            DisplayName = thirdPartyLink.thirdPartyDisplayName
                        }
                    );
                }
            }

            return mod;
        }

        /// <summary>
        /// Merges two sources. Id, version, enabled flag and load order come from the playset's
        /// entry; everything else comes from the IMod, which must be non-null. Tags are copied into
        /// a new array, so later changes to the mod's tag collection do not reach this model.
        /// </summary>
        internal static PlaysetSubscribedMod ToPlaysetMod(this PlaysetSubscribedModMetaData playsetSubscribedModMetaData, IMod mod)
        {
            var playsetMod = new PlaysetSubscribedMod
            {
                Id = playsetSubscribedModMetaData.Id,
                DisplayName = mod.DisplayName,
                Version = playsetSubscribedModMetaData.Version,
                IsEnabled = playsetSubscribedModMetaData.IsEnabled,
                LoadOrder = playsetSubscribedModMetaData.LoadOrder,
                DisplayImagePath = mod.ThumbnailPath,
                Size = mod.Size,
                Tags = mod.Tags?.ToArray(),
                Updated = mod.LatestUpdate,
                State = mod.State,
                LocalData = mod.LocalData,
                ShortDescription = mod.ShortDescription,
                RequiredGameVersion = mod.RequiredGameVersion
            };
            return playsetMod;
        }

        /// <summary>
        /// Keeps only the four fields a playset stores per subscribed mod. The display data is
        /// dropped and is rebuilt from an IMod by the overload above.
        /// </summary>
        internal static PlaysetSubscribedModMetaData ToPlaysetSubscribedModMetaData(this PlaysetSubscribedMod subscribedMod)
        {
            return new PlaysetSubscribedModMetaData
            {
                Id = subscribedMod.Id,
                Version = subscribedMod.Version,
                IsEnabled = subscribedMod.IsEnabled,
                LoadOrder = subscribedMod.LoadOrder
            };
        }

        /// <summary>
        /// Same merge as the subscribed-mod overload, except that version, state and descriptions
        /// are not set for a work-in-progress entry.
        /// </summary>
        internal static PlaysetWipMod ToPlaysetMod(this PlaysetWipModMetaData playsetWipModMetaData, IMod mod)
        {
            var playsetMod = new PlaysetWipMod
            {
                Id = playsetWipModMetaData.Id,
                DisplayName = mod.DisplayName,
                IsEnabled = playsetWipModMetaData.IsEnabled,
                LoadOrder = playsetWipModMetaData.LoadOrder,
                DisplayImagePath = mod.ThumbnailPath,
                Size = mod.Size,
                Tags = mod.Tags?.ToArray(),
                Updated = mod.LatestUpdate,
                LocalData = mod.LocalData
            };
            return playsetMod;
        }

        /// <summary>
        /// The entry's path serves as both Id and DisplayName; only LocalData is taken from the
        /// IMod.
        /// </summary>
        internal static PlaysetUnmanagedMod ToPlaysetMod(this PlaysetUnmanagedModMetaData playsetUnmanagedModMetaData, IMod mod)
        {
            var playsetMod = new PlaysetUnmanagedMod
            {
                Id = playsetUnmanagedModMetaData.Path,
                DisplayName = playsetUnmanagedModMetaData.Path,
                IsEnabled = playsetUnmanagedModMetaData.IsEnabled,
                LoadOrder = playsetUnmanagedModMetaData.LoadOrder,
                LocalData = mod.LocalData
            };
            return playsetMod;
        }

        /// <summary>
        /// First throws InvalidOperationException when no tracked subscribed mod has this key, so
        /// the key must be known to be in this playset. With duplicate keys the earliest entry
        /// wins.
        /// </summary>
        internal static PlaysetInMod ToPlaysetInSubscribedMod(this CachedPlaysetMetaData cachedPlaysetMetaData, string modKey)
        {
            var mod = cachedPlaysetMetaData.SubscribedModsTracked.First(m => m.GetKey() == modKey);
            return new PlaysetInMod
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                Version = mod.Version,
                ModIsEnabled = mod.IsEnabled,
                LoadOrder = mod.LoadOrder
            };
        }

        /// <summary>
        /// Same lookup over the work-in-progress list; Version is left unset.
        /// </summary>
        internal static PlaysetInMod ToPlaysetInWipMod(this CachedPlaysetMetaData cachedPlaysetMetaData, string modKey)
        {
            var mod = cachedPlaysetMetaData.WipModsTracked.First(m => m.GetKey() == modKey);
            return new PlaysetInMod
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                ModIsEnabled = mod.IsEnabled,
                LoadOrder = mod.LoadOrder
            };
        }

        /// <summary>
        /// Same lookup over the unmanaged list; Version is left unset here too.
        /// </summary>
        internal static PlaysetInMod ToPlaysetInUnmanagedMod(this CachedPlaysetMetaData cachedPlaysetMetaData, string modKey)
        {
            var mod = cachedPlaysetMetaData.UnmanagedModsTracked.First(m => m.GetKey() == modKey);
            return new PlaysetInMod
            {
                PlaysetId = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Id,
                Name = cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.Name,
                ModIsEnabled = mod.IsEnabled,
                LoadOrder = mod.LoadOrder
            };
        }
    }
}

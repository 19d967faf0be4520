/*
 * Derives the string keys that identify mods and playsets, and keeps playset counts in step as
 * mods are added and removed. Subscribed mods share the form id_version, while work-in-progress
 * and unmanaged entries use their own id or path.
 */
using System;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
	public static class PlaysetAndModExtensions
	{
		public static string GetKey(this IMod mod)
		{
			// Only subscribed mods with a positive id get an id_version key; other mods, or any
			// exception while reading, fall back to the mod name.
			try
			{
				if (mod.Id > 0 && (mod.LocalData == null || mod.LocalData.LocalType == LocalType.Subscribed))
				{
					return GetKey(mod.Id, mod.Version);
				}
			}
			catch (Exception)
			{
				//fallback to mod name if anything goes wrong
			}
			return mod.Name;
		}

		public static string GetKey(this ModDetails mod)
		{
			return GetKey(mod.Id, mod.Version);
		}

		public static string GetModKey(this int id, string version)
		{
			return GetKey(id, version);
		}
		
		public static string GetKey(this PlaysetSubscribedModMetaData playsetSubscribedMod)
		{
			return GetKey(playsetSubscribedMod.Id, playsetSubscribedMod.Version);
		}

		public static string GetKey(this PlaysetWipModMetaData playsetWipMod)
		{
			return playsetWipMod.Id;
		}

		public static string GetKey(this PlaysetUnmanagedModMetaData playsetUnmanagedMod)
		{
			return playsetUnmanagedMod.Path;
		}

		internal static string GetKey(this int id, string version)
		{
			// A null or empty version becomes "-", e.g. 42 with null gives "42_-", and 42 with "3"
			// gives "42_3".
			return $"{id}_{(string.IsNullOrEmpty(version) ? "-" : version)}";
		}

		internal static string GetKey(this PlaysetSubscribedMod playsetSubscribedMod)
		{
			return GetKey(playsetSubscribedMod.Id, playsetSubscribedMod.Version.ToString());
		}

		internal static string GetKey(this CachedPlaysetMetaData cachedPlaysetMetaData)
		{
			return GetKey(cachedPlaysetMetaData.GeneralDataTracked.TrackedObject);
		}

		internal static string GetKey(this PlaysetGeneralMetaData playsetGeneralMetaData)
		{
			// Playsets known to the backend use the bare id, e.g. "42"; local-only ones use
			// "local_0000042".
			var key = playsetGeneralMetaData.UpdatedSyncedWithBackend != null
				? $"{playsetGeneralMetaData.Id}"
				: $"{playsetGeneralMetaData.Id.GetLocalPlaysetKey()}";
			return key ?? "";
		}

		internal static void UpdateMetaFromRemovedMod(this PlaysetGeneralMetaData playsetGeneralMetaData, ulong modSize)
		{
			// Mirror of UpdateMetaFromAddedMod; pass the same size that was added so ModsSize
			// stays consistent. Updated is stamped with local time.
			playsetGeneralMetaData.ModsCount--;
			playsetGeneralMetaData.ModsSize -= modSize;
			playsetGeneralMetaData.Updated = System.DateTime.Now;
		}

		internal static void UpdateMetaFromAddedMod(this PlaysetGeneralMetaData playsetGeneralMetaData, ulong modSize)
		{
			playsetGeneralMetaData.ModsCount++;
			playsetGeneralMetaData.ModsSize += modSize;
			playsetGeneralMetaData.Updated = System.DateTime.Now;
		}

		internal static bool IsSubscribedMod(this IMod mod)
		{
			// False when LocalData is null, so a mod with no local data is not treated as
			// subscribed here, unlike in GetKey.
			return mod.LocalData != null && mod.LocalData.LocalType == LocalType.Subscribed;
		}

		internal static bool IsSubscribedMod(this IPlaysetMod mod)
		{
			return mod.LocalData != null && mod.LocalData.LocalType == LocalType.Subscribed;
		}
	}
}

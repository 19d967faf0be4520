/*
 * Holds one playset's cached state: general data wrapped in ChangeTracked, plus three
 * change-tracked concurrent dictionaries for subscribed, wip and unmanaged mods. Each dictionary
 * is backed by a JournalManager whose name ModPath builds from a fixed prefix and the playset Id.
 * The two static Create overloads produce journal-backed instances. One constructs empty
 * dictionaries and then awaits Initialize on each. The other maps caller-supplied dictionaries
 * through ModMapper. UpdatePlaysetId writes the new id into the general data and then renames the
 * three journals. CleanUpJournal calls CleanUp on them in the same subscribed, wip, unmanaged
 * order.
 */
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Mapper;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    /// <summary>
    /// ContractFormatVersion tells the code how to parse the whole data structure
    /// so that we can handle change to the structure gracefully while maintaining
    /// backwards compatibility if possible.
    /// Should only be increased if the contract / data structure value definitions
    /// change (like a required field is added)
    /// </summary>
    internal class CachedPlaysetMetaData
    {
        /// <summary>
        /// Get-only with an initializer, so each instance reports 1 and nothing can change it after
        /// construction.
        /// </summary>
        public int ContractFormatVersion { get; } = 1;

        /// <summary>
        /// The property itself is get-only, but UpdatePlaysetId changes its TrackedObject.Id in
        /// place.
        /// </summary>
        public ChangeTracked<PlaysetGeneralMetaData> GeneralDataTracked { get; }
        /// <summary>
        /// Each of the three dictionaries holds one mod category, and its journal name uses the
        /// matching prefix passed to ModPath.GetPlaysetModsJournalName.
        /// </summary>
        public ChangeTrackedConcurrentDictionary<PlaysetSubscribedModMetaData> SubscribedModsTracked { get; }
        public ChangeTrackedConcurrentDictionary<PlaysetWipModMetaData> WipModsTracked { get; }
        public ChangeTrackedConcurrentDictionary<PlaysetUnmanagedModMetaData> UnmanagedModsTracked { get; }

        /// <summary>
        /// Direct constructor should only be used from our own code
        /// </summary>
        public CachedPlaysetMetaData(
            PlaysetGeneralMetaData generalDataTracked,
            ChangeTrackedConcurrentDictionary<PlaysetSubscribedModMetaData> subscribedModsTracked,
            ChangeTrackedConcurrentDictionary<PlaysetWipModMetaData> wipModsTracked,
            ChangeTrackedConcurrentDictionary<PlaysetUnmanagedModMetaData> unmanagedModsTracked
            )
        {
            // Wrapping the data in a new ChangeTracked starts it dirty, because that constructor
            // sets IsDirty to true. The three dictionaries are stored as given, and this
            // constructor does not call Initialize on them.
            GeneralDataTracked = new ChangeTracked<PlaysetGeneralMetaData>(generalDataTracked);
            SubscribedModsTracked = subscribedModsTracked;
            WipModsTracked = wipModsTracked;
            UnmanagedModsTracked = unmanagedModsTracked;
        }

        /// <summary>
        /// Builds the three dictionaries, each on its own JournalManager, but does not initialize
        /// them. It is private and is reached only from the first Create, which calls Initialize
        /// right after.
        /// </summary>
        private CachedPlaysetMetaData(
            PlaysetGeneralMetaData generalDataTracked,
            IPathFactory pathFactory,
            IFileIO fileIo,
            ILogger logger = null
        )
        {
            GeneralDataTracked = new ChangeTracked<PlaysetGeneralMetaData>(generalDataTracked);
            // generalDataTracked.Id is read here, so a null generalDataTracked throws a
            // NullReferenceException before any journal is made.
            SubscribedModsTracked = new ChangeTrackedConcurrentDictionary<PlaysetSubscribedModMetaData>(
                new JournalManager(
                    ModPath.GetPlaysetModsJournalName("playset_subscribed_mods", generalDataTracked.Id),
                    pathFactory,
                    fileIo,
                    logger
                )
            );
            WipModsTracked = new ChangeTrackedConcurrentDictionary<PlaysetWipModMetaData>(
                new JournalManager(
                    ModPath.GetPlaysetModsJournalName("playset_wip_mods", generalDataTracked.Id),
                    pathFactory,
                    fileIo,
                    logger
                )
            );
            UnmanagedModsTracked = new ChangeTrackedConcurrentDictionary<PlaysetUnmanagedModMetaData>(
                new JournalManager(
                    ModPath.GetPlaysetModsJournalName("playset_unmanaged_mods", generalDataTracked.Id),
                    pathFactory,
                    fileIo,
                    logger
                )
            );
        }

        /// <summary>
        /// Awaits each dictionary's Initialize one after another: subscribed, then wip, then
        /// unmanaged. If one throws, the later ones stay uninitialized and the exception reaches
        /// Create.
        /// </summary>
        private static async Task Initialize(CachedPlaysetMetaData cachedPlaysetMetaData)
        {
            await cachedPlaysetMetaData.SubscribedModsTracked.Initialize().ConfigureAwait(false);
            await cachedPlaysetMetaData.WipModsTracked.Initialize().ConfigureAwait(false);
            await cachedPlaysetMetaData.UnmanagedModsTracked.Initialize().ConfigureAwait(false);
        }

        /// <summary>
        /// Constructs through the private constructor and returns only after Initialize has run on
        /// all three dictionaries, so callers never see a half-initialized instance from this path.
        /// </summary>
        public static async Task<CachedPlaysetMetaData> Create(
            PlaysetGeneralMetaData generalDataTracked,
            IPathFactory pathFactory,
            IFileIO fileIo,
            ILogger logger = null
        )
        {
            CachedPlaysetMetaData data = new CachedPlaysetMetaData(generalDataTracked, pathFactory, fileIo, logger);
            await Initialize(data).ConfigureAwait(false);
            return data;
        }

        /// <summary>
        /// Starts from plain dictionaries. ModMapper turns each one into a
        /// ChangeTrackedConcurrentDictionary on a new JournalManager, awaited one at a time in the
        /// subscribed, wip, unmanaged order. The public constructor then assembles the result
        /// without a separate Initialize call.
        /// </summary>
        public static async Task<CachedPlaysetMetaData> Create(
            PlaysetGeneralMetaData generalDataTracked,
            Dictionary<string, PlaysetSubscribedModMetaData> subscribedModsTracked,
            Dictionary<string, PlaysetWipModMetaData> wipModsTracked,
            Dictionary<string, PlaysetUnmanagedModMetaData> unmanagedModsTracked,
            IPathFactory pathFactory,
            IFileIO fileIo,
            ILogger logger = null
        )
        {
            // The prefixes and Id passed to ModPath here match those in the private constructor,
            // so both Create overloads ask ModPath for the same journal names for a given playset.
            var subscribedMods = await ModMapper.ToChangeTrackedConcurrentDictionary(
                subscribedModsTracked,
                new JournalManager(
                    ModPath.GetPlaysetModsJournalName("playset_subscribed_mods", generalDataTracked.Id),
                    pathFactory,
                    fileIo,
                    logger
                )
            ).ConfigureAwait(false);
            var wipMods = await ModMapper.ToChangeTrackedConcurrentDictionary(
                wipModsTracked,
                new JournalManager(
                    ModPath.GetPlaysetModsJournalName("playset_wip_mods", generalDataTracked.Id),
                    pathFactory,
                    fileIo,
                    logger
                )
            ).ConfigureAwait(false);
            var unmanagedMods = await ModMapper.ToChangeTrackedConcurrentDictionary(
                unmanagedModsTracked,
                new JournalManager(
                    ModPath.GetPlaysetModsJournalName("playset_unmanaged_mods", generalDataTracked.Id),
                    pathFactory,
                    fileIo,
                    logger
                )
            ).ConfigureAwait(false);

            // The public constructor wraps generalDataTracked in a new ChangeTracked, so the
            // result starts with GeneralDataTracked dirty.
            return new CachedPlaysetMetaData(
                generalDataTracked,
                subscribedMods,
                wipMods,
                unmanagedMods
            );
        }

		/// <summary>
		/// Sets the Id on the tracked object directly instead of calling SetTrackedObject, so
		/// IsDirty and its callback are left untouched. Each journal is then renamed, one at a
		/// time, to the name ModPath builds from its prefix and the new id. For example, with id 42
		/// the subscribed journal gets the name built from "playset_subscribed_mods" and 42.
		/// </summary>
		public async Task UpdatePlaysetId(int id)
		{
            // The Id changes before any rename. If a rename throws, the id stays changed, and the
            // journals after it keep their old names.
            GeneralDataTracked.TrackedObject.Id = id;
            await SubscribedModsTracked.UpdateJournalName(ModPath.GetPlaysetModsJournalName("playset_subscribed_mods", id));
            await WipModsTracked.UpdateJournalName(ModPath.GetPlaysetModsJournalName("playset_wip_mods", id));
            await UnmanagedModsTracked.UpdateJournalName(ModPath.GetPlaysetModsJournalName("playset_unmanaged_mods", id));
        }

        /// <summary>
        /// Calls CleanUp on all three dictionaries in the fixed subscribed, wip, unmanaged order.
        /// The general data is not touched, and an exception stops the cleanups that remain.
        /// </summary>
        public async Task CleanUpJournal()
		{
            await SubscribedModsTracked.CleanUp().ConfigureAwait(false);
            await WipModsTracked.CleanUp().ConfigureAwait(false);
            await UnmanagedModsTracked.CleanUp().ConfigureAwait(false);
        }
    }
}

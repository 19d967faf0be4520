/*
 * Keeps a map from entry key to a dirty flag through CacheBase, stored in a file whose path comes
 * from the path factory and the current journal name. Reads return new dictionaries holding all
 * entries or only those set to true. Each write goes through Update with a change to the map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods.Models
{
    internal class JournalManager : CacheBase<Dictionary<string, bool>>
    {
        private readonly IPathFactory _pathFactory;

        public JournalManager(string journalName, IPathFactory pathFactory, IFileIO fileIo, ILogger logger = null) : base(
            fileIo, logger)
        {
            _pathFactory = pathFactory;
            JournalName = journalName;
        }

        public string JournalName { get; private set; }

        protected override string GetCacheFilePath()
        {
            return _pathFactory.GetJournalPath(JournalName);
        }

        public async Task UpdateJournalName(string journalName)
        {
            // The old path is read before the name changes because GetCacheFilePath derives the
            // path from JournalName; the file is then moved to the new path.
            var oldPath = GetCacheFilePath();
            JournalName = journalName;
            var newPath = GetCacheFilePath();
            await Move(oldPath, newPath).ConfigureAwait(false);
        }

        public async Task<Dictionary<string, bool>> GetDirty()
        {
            return await ObtainReadlockAndReturnData(CachedData.Where(x => x.Value).ToDictionary(x => x.Key, x => x.Value)).ConfigureAwait(false);
        }

        public async Task<Dictionary<string, bool>> GetEntries()
        {
            return await ObtainReadlockAndReturnData(CachedData.ToDictionary(x => x.Key, x => x.Value)).ConfigureAwait(false);
        }

        public async Task SetDirty(string key)
        {
            await Update<Dictionary<string, bool>>(state => state[key] = true).ConfigureAwait(false);
        }

        public async Task ResetDirty(string key)
        {
            // Stores false rather than deleting the key, so the key still shows in GetEntries;
            // Remove is what deletes it.
            await Update<Dictionary<string, bool>>(state => state[key] = false).ConfigureAwait(false);
        }

        public async Task Clear()
        {
            await Update<Dictionary<string, bool>>(state => state.Clear()).ConfigureAwait(false);
        }

        public async Task<bool> Remove(string key)
        {
            // Returns the Success flag from the update's Status.
            return (await Update<Dictionary<string, bool>>(state => state.Remove(key)).ConfigureAwait(false)).Status
                .Success;
        }
    }
}

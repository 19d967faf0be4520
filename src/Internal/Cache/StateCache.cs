/*
 * Holds session, player and machine state as one CachedData object on the base cache, stored at
 * the StateCache file path. The three command objects receive this cache as their update handle,
 * so all their writes go to that same object, and the getters return read-locked views of it typed
 * as the matching interface. Init finishes the base initialization first and then deletes the
 * files at the SessionData, PlayerData and LegalCache paths.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Util;
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Internal.Cache
{
    internal class StateCache : CacheBase<CachedData>, IStateCache
    {
        private readonly IFileIO _fileIo;
        private readonly ILogger _logger;

        public ISessionCommand Session { get; private set; }
        public IPlayerCommand Player { get; private set; }
        public IMachineCommand Machine { get; private set; }

        public StateCache(IFileIO fileIo, ILogger logger = null)
            : base(fileIo, FilePath.StateCache, logger)
        {
            _fileIo = fileIo;
            _logger = logger;

            Session = new SessionCommand(this);
            Player = new PlayerCommand(this);
            Machine = new MachineCommand(this);
        }

        public Task<ISessionData> GetSessionData()
        {
            return ObtainReadlockAndReturnData<ISessionData>(CachedData);
        }

        public Task<IPlayerData> GetPlayerData()
        {
            return ObtainReadlockAndReturnData<IPlayerData>(CachedData);
        }

        public Task<IMachineData> GetMachineData()
        {
            return ObtainReadlockAndReturnData<IMachineData>(CachedData);
        }

        #region Initialization
        public override async Task Init()
        {
            await base.Init().ConfigureAwait(false);
            await CheckForOldCacheFilesAndDelete().ConfigureAwait(false);
        }

        private async Task CheckForOldCacheFilesAndDelete()
        {
            FilePath[] oldFilepaths = {
                FilePath.SessionData,
                FilePath.PlayerData,
                FilePath.LegalCache
            };

            foreach(FilePath path in oldFilepaths)
            {
                var result = await _fileIo.Delete(path).ConfigureAwait(false);

                // A missing file counts as already deleted and is not logged; any other failure is
                // logged when a logger was given, and the loop still tries the remaining paths.
                if(result.Success == false && result.ErrorCode != DiskIOError.FileNotFound)
                {
                    _logger?.Log($"Failed to delete old cache file: {result.Message}, {result.ErrorCode}", LogLevel.L3_Error);
                }
            }
        }

        #endregion
    }
}

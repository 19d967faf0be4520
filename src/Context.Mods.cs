/*
 * The mods services of the context: the cache (loaded at Init), the backend API, the downloader
 * over the Platypatch repositories, subscriptions, publishing, sync and the operation coordinator,
 * joined into the mods service.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Service.Mods;

namespace PRILALIO.SDK
{
    public partial class Context
    {
        public IModsService Mods { get; private set; }

        private ModsCache modsCache;

        private async Task InitModsServices()
        {
            modsCache = new ModsCache(Namespace, PathFactory, FileIO, Logger);
            var requestFactory = new RequestBuilderAndResponseParserFactory(this);
            var events = (IInternalEventHub)Events;
            // The key ring of the Platypatch repositories starts from the environment's root key; on the
            // Local backend (this machine, whose repositories no root key certifies) signatures are not checked.
            IMessageValidator messageValidator = Config.Environment == BackendEnvironment.Local ? new BypassMessageValidator() : new MessageValidator();
            var fileDownloader = new FileDownloader(requestFactory, FileIO, Config.ChunkSize.Value);
            var remoteRepositoryFactory = new RemoteRepositoryFactory(requestFactory,
                new RepoPgpContext(Config.Environment.Value, messageValidator), fileDownloader, PathFactory,
                new FileIntegrityVerifier(Logger), messageValidator);
            var executor = new Executor(remoteRepositoryFactory, new LocalRepoManagerFactory(FileIO), FileIO,
                new PatchManagerFactory(FileIO), PathFactory, events, Logger);
            var backendApi = new ModsBackendApiService(this);
            var downloader = new ModsDownloaderService(this, PathFactory, backendApi, fileDownloader, executor, Logger);
            var subscription = new ModsSubscriptionService(this, modsCache, PathFactory, backendApi, downloader);
            var publish = new ModsPublishService(this, PathFactory, modsCache, backendApi, FileIO, events);
            var sync = new PlaysetAndModsSyncService(this, PathFactory, downloader, subscription, modsCache, backendApi);
            var coordinator = new PlaysetsAndModsOperationCoordinator(events);
            Mods = new ModsService(this, PathFactory, downloader, subscription, sync, publish, modsCache, backendApi, coordinator);
            await modsCache.Init().ConfigureAwait(false);
        }
    }
}

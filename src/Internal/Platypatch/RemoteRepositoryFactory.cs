/*
 * Creates RemoteRepository instances that share one set of injected dependencies, and returns each
 * one only after it is initialized. Create builds the repository for a given name and awaits
 * Initialize, so the repository key is already in the key ring when callers get the repository
 * back. Any fetch error during initialization surfaces from Create.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    [Preserve]
    internal class RemoteRepositoryFactory : IRemoteRepositoryFactory
    {
        [Preserve]
        public RemoteRepositoryFactory(IRequestBuilderAndResponseParserFactory requestBuilderAndResponseParserFactory, IRepoPgpContext repoPgpContext, IFileDownloader fileDownloader, IPathFactory pathFactory, IFileIntegrityVerifier fileIntegrityVerifier, IMessageValidator messageValidator)
        {
            _requestBuilderAndResponseParserFactory = requestBuilderAndResponseParserFactory;
            _repoPgpContext = repoPgpContext;
            _fileDownloader = fileDownloader;
            _pathFactory = pathFactory;
            _fileIntegrityVerifier = fileIntegrityVerifier;
            _messageValidator = messageValidator;
        }

        /// <summary>
        /// Every repository receives the same _repoPgpContext, so each Create call adds another
        /// repository key to one shared key ring.
        /// </summary>
        public async Task<IRemoteRepository> Create(string repositoryName)
        {
            var remoteRepo = new RemoteRepository(repositoryName, _requestBuilderAndResponseParserFactory ,  _repoPgpContext, _fileDownloader, _pathFactory, _fileIntegrityVerifier, _messageValidator);
            await remoteRepo.Initialize().ConfigureAwait(false);
            
            return remoteRepo;
        }

        private readonly IRequestBuilderAndResponseParserFactory _requestBuilderAndResponseParserFactory;
        private readonly IRepoPgpContext _repoPgpContext;
        private readonly IFileDownloader _fileDownloader;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIntegrityVerifier _fileIntegrityVerifier;
        private readonly IMessageValidator _messageValidator;
    }
}

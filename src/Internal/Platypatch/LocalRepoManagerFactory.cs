/*
 * Makes local repository managers that keep their state through the kit's file IO.
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class LocalRepoManagerFactory : ILocalRepoManagerFactory
    {
        private readonly Util.IFileIO _fileIo;

        public LocalRepoManagerFactory(Util.IFileIO fileIo)
        {
            _fileIo = fileIo;
        }

        public ILocalRepoManager Create(string absoluteDestination, string appName, string version)
        {
            return new LocalRepoManager(_fileIo, absoluteDestination, appName, version);
        }
    }
}

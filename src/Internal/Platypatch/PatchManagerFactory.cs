/*
 * Opens patch zips as patch managers that write through the kit's file IO.
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class PatchManagerFactory : IPatchManagerFactory
    {
        private readonly Util.IFileIO _fileIo;

        public PatchManagerFactory(Util.IFileIO fileIo)
        {
            _fileIo = fileIo;
        }

        public IPatchManager Create(string patchZipFilePath)
        {
            return new PatchManager(_fileIo, patchZipFilePath);
        }
    }
}

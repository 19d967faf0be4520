/*
 * Opens a downloaded patch zip as a patch manager.
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IPatchManagerFactory
    {
        IPatchManager Create(string patchZipFilePath);
    }
}

/*
 * Makes the manager of one local installation: its folder, the app installed there and the
 * version a job installs (null when no version applies, as for an uninstall).
 */
namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface ILocalRepoManagerFactory
    {
        ILocalRepoManager Create(string absoluteDestination, string appName, string version);
    }
}

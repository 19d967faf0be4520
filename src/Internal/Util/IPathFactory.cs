/*
 * Turns file names of the kit into full paths under the configured root folders.
 */
namespace PRILALIO.SDK.Internal.Util
{
    internal interface IPathFactory
    {
        string GetPath(string path);
        string GetAchievementsPath(string path);
        string GetCloudSavesPath(string path = "");
    }
}

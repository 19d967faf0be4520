/*
 * Clears the subscribed-mods folder of every top-level entry that is not a folder named as two
 * integers joined by '_'. Stray folders are deleted first, then every loose file. Delete failures
 * are logged, and the returned status succeeds only if every delete succeeded.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;
using System.IO;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
    internal static class CleanupSubscribed
    {
        internal static async Task<FileIOStatus> CleanupSubscribedModsFolder(Context context, string modsPath, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            context.Log("Mods.CleanupSubscribedModsFolder", LogLevel.L0_Info, fd);
            var cleanupSuccess = true;
            // A failed directory listing returns its own status at once, before anything is
            // deleted.
            var listDirectoriesStatus = await context.FileIO.ListDirectories(modsPath).ConfigureAwait(false);
            if (!listDirectoriesStatus.Status.Success)
            {
                return listDirectoriesStatus.Status;
            }

            foreach (var directory in listDirectoriesStatus.Result)
            {
                var names = new DirectoryInfo(directory).Name.Split('_');
                var modId = 0;
                // A folder survives only when its name splits on '_' into exactly two integers.
                // For example, "42_3" stays, while "42_1.0", "Temp_42_3" and "readme" are deleted
                // recursively.
                if (names.Length != 2 || !int.TryParse(names[0], out modId) || !int.TryParse(names[1], out modId))
                {
                    var deleteDirStatus = await context.FileIO.DeleteDirectory(directory, true).ConfigureAwait(false);
                    if (!deleteDirStatus.Success)
                    {
	                    context.Log(deleteDirStatus.Message, LogLevel.L2_Warning);
                    }
                    // A failed delete clears the overall flag but does not stop the loop.
                    cleanupSuccess &= deleteDirStatus.Success;
                }
            }

            // Files are listed only after folder cleanup; a listing failure here returns that
            // status and drops the flag collected so far.
            var listFilesStatus = await context.FileIO.ListFiles(modsPath).ConfigureAwait(false);
            if (!listFilesStatus.Status.Success)
            {
                return listFilesStatus.Status;
            }

            foreach (var file in listFilesStatus.Result)
            {
                var deleteFilesStatus = await context.FileIO.Delete(file).ConfigureAwait(false);
                if (!deleteFilesStatus.Success)
                {
	                context.Log(deleteFilesStatus.Message, LogLevel.L2_Warning);
                }
                cleanupSuccess &= deleteFilesStatus.Success;
            }

            return new FileIOStatus
            {
                Success = cleanupSuccess
            };
        }
    }
}

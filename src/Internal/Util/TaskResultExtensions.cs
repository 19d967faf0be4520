/*
 * Joins started calls into one result: waits for all of them and returns the first failure in
 * their given order, or success when none failed (also when there were none).
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class TaskResultExtensions
    {
        internal static async Task<Result> GetResultFromTasks(this Task<Result>[] tasks)
        {
            foreach (var t in await Task.WhenAll(tasks).ConfigureAwait(false))
            {
                if (!t.Success)
                {
                    return t;
                }
            }

            return new Result
            {
                Success = true
            };
        }
    }
}

/*
 * Builds a plain Result for a cancel request. Passing true gives success with no error; false
 * gives an Error of category Cancelled.ByUser with a fixed message and an empty third argument.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using static PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Internal.Results
{
    internal static class ResultFactory
    {
        public static Contracts.Result CreateCancellationResult(bool success = false)
        {
            return new Contracts.Result
            {
                Success = success,
                Error = success
                        ? null
                        : new Error(Cancelled.ByUser, "Cancellation was requested by the user.", string.Empty)
            };
        }
    }
}

/*
 * Turns a file-operation status into the SDK's Result type.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    internal static class ResultMappers
    {
        /// <summary>
        /// Converts a FileIO Status to an internal result
        /// </summary>
        public static Result ToResult(this FileIOStatus fileIoStatus)
        {
            // Error is null on success. On failure it wraps the status code mapped by
            // ToInternalError, the status message and an empty third field.
            Result result = new Result
            {
                Success = fileIoStatus.Success,
                Error = fileIoStatus.Success
                    ? null
                    : new Error(fileIoStatus.ErrorCode.ToInternalError(), fileIoStatus.Message, string.Empty)
            };
            return result;
        }

        /// <summary>
        /// Converts a FileIO Status to an internal result
        /// </summary>
        public static T ToResult<T>(this FileIOStatus fileIoStatus) where T : Result
        {
            // Builds the plain Result first, then converts it to the requested subtype with
            // CastTo.
            return fileIoStatus.ToResult().CastTo<T>();
        }
    }
}

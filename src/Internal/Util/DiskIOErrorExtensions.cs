/*
 * Maps a disk failure to the SDK's internal error: disk full, no permission, else a file IO error.
 */
using System;
using PRILALIO.SDK.Internal.Enums;
using Error = PRILALIO.SDK.Contracts.Enums.Errors;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class DiskIOErrorExtensions
    {
public static Enum
ToInternalError(this DiskIOError error){switch(error){case
DiskIOError.OutOfSpace:return Error.InternalError.DiskFullError;case
DiskIOError.NotAllowed:return
Error.InternalError.DiskPermissionError;default:return
Error.InternalError.FileIOError;}}
    }
}

/*
 * Result subtype for mod cache failures that adds a FileIOStatus, and can copy RequestId, Success
 * and Error from an existing Result.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods;

internal class ModsCacheError : Result
{
    public ModsCacheError(){}
    public FileIOStatus FileIoStatus { get; set; }
    
    public ModsCacheError(Result result)
    {
        RequestId = result.RequestId;
        Success = result.Success;
        Error = result.Error;
    }
}

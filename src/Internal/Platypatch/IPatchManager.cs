/*
 * One open patch zip: the operations it lists, and applying them to an installation folder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util.Progress;
using InternalResult = PRILALIO.SDK.Contracts.Result;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IPatchManager : IDisposable
    {
        Task<List<PatchOperation>> GetOperations(FlowData flowData = null);
        Task<InternalResult> ApplyOperations(List<PatchOperation> operations, FolderManifest completeManifest, string absoluteDestination, IProgressController progressController = null, FlowData flowData = null);
    }
}

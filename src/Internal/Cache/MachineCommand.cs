/*
 * Appends a document title to the machine part of the shared cached state by passing a mutation to
 * the update handle and returning its UpdateResult.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Cache
{
    internal class MachineCommand : IMachineCommand
    {
        IUpdateHandle<CachedData> _updateHandle;

        public MachineCommand(IUpdateHandle<CachedData> updateHandle)
        {
            _updateHandle = updateHandle;
        }

        public Task<UpdateResult<IMachineData>> AddViewedDocument(string title)
        {
            // List.Add keeps duplicates, so a title added twice appears twice.
            return _updateHandle.Update<IMachineData>((state) => { state.ViewedDocuments.Add(title); });
        }

    }
}

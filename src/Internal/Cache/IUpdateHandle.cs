/*
 * Applies a change to a cache's data and stores it, returning the new state as T.
 */
using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Cache.Models;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IUpdateHandle<TCache>
    {
        Task<UpdateResult<T>> Update<T>(Action<TCache> stateMutationHook) where T : class;
    }
}

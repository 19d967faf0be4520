/*
 * One page of a sequence: page 1 is the first pageSize items.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRILALIO.SDK.Util
{
    internal static class PagingExtensions
    {
        internal static IEnumerable<T> GetPage<T>(this IEnumerable<T> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }
    }
}

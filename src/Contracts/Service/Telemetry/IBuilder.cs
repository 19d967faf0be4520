/*
 * Contract for a builder whose Build call returns the collected items as a list.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public interface IBuilder<T>
    {
        List<T> Build();
    }
}

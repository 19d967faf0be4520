/*
 * Telemetry: whether it is enabled, the required start and exit events, and sending custom events.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using PRILALIO.SDK.Contracts.Service.Telemetry.Result;

namespace PRILALIO.SDK.Contracts.Service.Telemetry
{
    public interface ITelemetryService
    {
        bool IsEnabled { get; }

        Task<Contracts.Result> Start();

        Task<Contracts.Result> Exit();

        Task<SendResult> Send<T>(IList<T> events) where T : IEvent;

        Task<SendResult> Send<T>(T @event) where T : IEvent;
    }
}

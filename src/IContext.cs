/*
 * What the services read from the context they are made with.
 */
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK
{
    public interface IContext
    {
        Config Config { get; }
        string Namespace { get; }
        Platform Platform { get; }
    }
}

using System;

namespace PRILALIO.SDK.Contracts.Attributes
{
    /// <summary>
    /// Marks a type or member that code stripping must keep (it is reached by reflection, e.g. JSON mapping).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

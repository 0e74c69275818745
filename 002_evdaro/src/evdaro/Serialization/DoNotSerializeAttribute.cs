using System;

namespace evdaro.Serialization
{
    /// <summary>
    /// Marks a property or field that holds run-time data only and is not to be serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DoNotSerializeAttribute : Attribute
    {
    }
}

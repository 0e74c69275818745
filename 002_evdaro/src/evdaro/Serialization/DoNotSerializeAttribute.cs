// DoNotSerializeAttribute: marks a property or field that holds run-time data only and is not to be serialized.
using System;

namespace evdaro.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DoNotSerializeAttribute : Attribute
    {
    }
}

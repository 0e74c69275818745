namespace evdaro.Serialization.Old
{
    /// <summary>
    /// Has the same shape as evdaro.Serialization.ISerializeObject but is a separate type, so one
    /// cannot be passed where the other is expected.
    /// </summary>
    public interface ISerializeObject
    {
        object[] Serialize(object target);

        object Deserialize(object[] data);
    }
}

namespace evdaro.Serialization
{
    /// <summary>
    /// Turns an object into an object array, and builds an object back from such an array.
    /// </summary>
    public interface ISerializeObject
    {
        object[] Serialize(object target);

        object Deserialize(object[] data);
    }
}

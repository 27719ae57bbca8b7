/// <summary>
/// Various methods which are useful along the project.
/// </summary>
internal static class Helpers
{
    /// <summary>
    /// Deserializes a serializer value into an array of booleans.
    /// </summary>
    /// <param name="value">Serialized value to deserialize.</param>
    /// <returns>Booleans deserialized from value.</returns>
    public static bool[] DeserializeUint(uint value)
    {
        // Create a boolean array of the fixed size used when serializing.
        bool[] array = new bool[32];
        for (int i = 0; i < 32; i++)
        {
            array[i] = (value & 1) == 1;
            value >>= 1;
        }
        return array;
    }
}

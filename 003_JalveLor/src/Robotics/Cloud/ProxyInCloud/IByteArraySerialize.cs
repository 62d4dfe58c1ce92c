namespace JalveLor.Robotics.Cloud.ProxyInCloud;

/// <summary>
/// Specifies that a value has custom binary serialize and deserialize methods.
/// </summary>
public interface IByteArraySerialize
{
    /// <summary>
    /// Serialize the implementing type to a byte array.
    /// </summary>
    public byte[] Serialize();

    /// <summary>
    /// Deserialize data from a byte array to properties of the implementing type.
    /// </summary>
    public void Deserialize(byte[] data, int startIndex = 0);
}

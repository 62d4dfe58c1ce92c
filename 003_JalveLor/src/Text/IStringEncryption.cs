namespace JalveLor.Text
{
    /// <summary>
    /// Handles API-key encryption and decryption. It does not encrypt the actual message, 
    /// but the API key that is sent along with the messages.
    /// </summary>
    public interface IStringEncryption {
        /// <summary>
        /// Encrypts a string into an encrypted string.
        /// </summary>
        /// <param name="value">The value to encrypt</param>
        /// <returns>The encrypted, binary, data.</returns>
        string Encrypt(string value);
        
        /// <summary>
        /// Decrypts the data into a decrypted string.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <returns>The original, decrypted, value.</returns>
        string Decrypt(string encryptedData);
    }
}

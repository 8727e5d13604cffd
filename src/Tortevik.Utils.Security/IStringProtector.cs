namespace Tortevik.Utils.Security;

/// <summary>
/// Provides methods for encrypting and decrypting strings.
/// </summary>
public interface IStringProtector {
    /// <summary>
    /// Encrypts the specified value.
    /// </summary>
    /// <param name="value">The value to encrypt.</param>
    /// <returns>The encrypted value.</returns>
    string Encrypt(string value);

    /// <summary>
    /// Attempts to decrypt the specified encrypted value and returns a value indicating whether the operation was successful.
    /// </summary>
    /// <param name="encrypted">The encrypted string to be decrypted.</param>
    /// <param name="decrypted">When this method returns, contains the decrypted string if the decryption was successful; otherwise, <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the decryption was successful; otherwise, <see langword="false"/>.</returns>
    bool TryDecrypt(string encrypted, out string decrypted);
}

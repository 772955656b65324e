using System.Collections.Generic;
using System.Security.Cryptography;

namespace ElvoZa.Security
{
  /// <summary>
  /// Helper of cryptographic features.
  /// </summary>
  public static class Cryptography
  {
    /// <summary>
    /// Single process-wide instance behind every static member. Replacing it through
    /// SetInternalInstance changes the behaviour for all callers at once.
    /// </summary>
    private static ICryptographyInternal _cryptoInstance = new CryptographyInternal();

    /// <summary>
    /// Gets the internal instance of Cryptography.
    /// </summary>
    /// <returns>The cryptography.</returns>
    internal static ICryptographyInternal GetInternalInstance()
    {
      return _cryptoInstance;
    }

    /// <summary>
    /// Sets the internal instance of Cryptography.
    /// </summary>
    /// <returns>The cryptography.</returns>
    internal static void SetInternalInstance(ICryptographyInternal cryptoInstance)
    {
      // There is no null check. Passing null makes every later call on this class throw
      // NullReferenceException.
      _cryptoInstance = cryptoInstance;
    }

    /// <summary>
    /// Hashes using SHA512.
    /// </summary>
    /// <param name="value">The source value.</param>
    /// <param name="salt">The salt.</param>
    /// <returns>The hashed value with SHA512.</returns>
    public static string Hash(string value, string salt)
    {
      // The salt is prepended to the value, so Hash("b", "a") hashes the same bytes as Hash("ab",
      // "").
      return _cryptoInstance.Hash(value, salt);
    }

    /// <summary>
    /// Encrypt the specified value as AES.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted value.</returns>
    public static string Encrypt(string value, string password)
    {
      // The non-generic overloads use AesManaged, so their output only decrypts through the
      // AesManaged or non-generic Decrypt paths.
      return _cryptoInstance.Encrypt(value, password);
    }

    /// <summary>
    /// Encrypt the specified value.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider.</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted value.</returns>
    public static string Encrypt<T>(string value, string password)
      where T : SymmetricAlgorithm, new()
    {
      return _cryptoInstance.Encrypt<T>(value, password);
    }

    /// <summary>
    /// Encrypts a dictionary.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider.
    /// The dictionary is joined with &amp; and allowed characters are escaped.</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted dictionary as text.</returns>
    public static string EncryptDictionary<T>(IDictionary<string, string> value, string password)
      where T : SymmetricAlgorithm, new()
    {
      return _cryptoInstance.EncryptDictionary<T>(value, password);
    }

    /// <summary>
    /// Encrypts the dictionary using AES encryption.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted data.</returns>
    public static string EncryptDictionary(IDictionary<string, string> value, string password)
    {
      return _cryptoInstance.EncryptDictionary(value, password);
    }

    /// <summary>
    /// Decript the specified value.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decoded value.</returns>
    public static string Decrypt(string value, string password)
    {
      // A wrong password or a corrupt ciphertext returns string.Empty instead of throwing. Input
      // that is not valid Base64 still throws FormatException.
      return _cryptoInstance.Decrypt(value, password);
    }

    /// <summary>
    /// Decripts the specified value.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decoded value.</returns>
    public static string Decrypt<T>(string value, string password)
      where T : SymmetricAlgorithm, new()
    {
      return _cryptoInstance.Decrypt<T>(value, password);
    }

    /// <summary>
    /// Decripts a dictionary.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider.
    /// The dictionary is expected as key1=value1&amp;key2=value2....</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decoded dictionary.</returns>
    public static IDictionary<string, string> DecryptDictionary<T>(string value, string password)
      where T : SymmetricAlgorithm, new()
    {
      return _cryptoInstance.DecryptDictionary<T>(value, password);
    }

    /// <summary>
    /// Decryps the dictionary using AES encryption.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decrypted dictionary.</returns>
    public static IDictionary<string, string> DecryptDictionary(string value, string password)
    {
      // Returns null when decryption fails, when the plaintext is blank, or when any pair is
      // malformed. An empty dictionary therefore also comes back as null.
      return _cryptoInstance.DecryptDictionary(value, password);
    }
  }
}

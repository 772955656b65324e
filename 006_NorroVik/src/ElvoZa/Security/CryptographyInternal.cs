using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElvoZa.Security
{
  /// <summary>
  /// Helper of cryptographic features.
  /// </summary>
  internal class CryptographyInternal : ICryptographyInternal
  {
    private const int Iterations = 10;
    private const string Salt = "30b3aui1-286c-4d9T-99a9-ac1ab3XzW9ac";
    private const string Vector = "2d0psec2-9759-4c12-a5e9-345fLkJ1065d";

    /// <summary>
    /// Hashes using SHA512.
    /// </summary>
    /// <param name="value">The source value.</param>
    /// <param name="salt">The salt.</param>
    /// <returns>The hashed value with SHA512.</returns>
    public string Hash(string value, string salt)
    {
      byte[] buffer = Encoding.UTF8.GetBytes(salt + value);
      byte[] hash;
      using (SHA512Managed sha = new SHA512Managed())
      {
        hash = sha.ComputeHash(buffer);
      }

      return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Encrypts the specified value using AES encryption.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted value.</returns>
    public string Encrypt(string value, string password)
    {
      return Encrypt<AesManaged>(value, password);
    }

    /// <summary>
    /// Encrypts the specified value.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider.</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted value.</returns>
    public string Encrypt<T>(string value, string password)
      where T : SymmetricAlgorithm, new()
    {
      byte[] salt = ASCIIEncoding.ASCII.GetBytes(Salt);

      byte[] textBytes = Encoding.UTF8.GetBytes(value);
      byte[] encrypted;

      using (T cipher = new T())
      {
        byte[] keyBytes = new Rfc2898DeriveBytes(password, salt, Iterations).GetBytes(cipher.BlockSize / 8);
        byte[] IVBytes = new Rfc2898DeriveBytes(Vector, salt, Iterations).GetBytes(cipher.BlockSize / 8);

        cipher.Mode = CipherMode.CBC;

        using (ICryptoTransform encryptor = cipher.CreateEncryptor(keyBytes, IVBytes))
        {
          using (MemoryStream cipherStream = new MemoryStream())
          {
            using (CryptoStream crypto = new CryptoStream(cipherStream, encryptor, CryptoStreamMode.Write))
            {
              crypto.Write(textBytes, 0, textBytes.Length);
              crypto.FlushFinalBlock();
              encrypted = cipherStream.ToArray();
            }
          }
        }

        cipher.Clear();
      }

      return Convert.ToBase64String(encrypted);
    }

    /// <summary>
    /// Decripts the specified value using AES encryption.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decoded value.</returns>
    public string Decrypt(string value, string password)
    {
      return Decrypt<AesManaged>(value, password);
    }

    /// <summary>
    /// Decripts the specified value.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decoded value.</returns>
    public string Decrypt<T>(string value, string password)
      where T : SymmetricAlgorithm, new()
    {
      byte[] salt = ASCIIEncoding.ASCII.GetBytes(Salt);

      byte[] encrypted = Convert.FromBase64String(value);
      byte[] decrypted;
      int decryptedByteCount;

      using (T cipher = new T())
      {
        byte[] keyBytes = new Rfc2898DeriveBytes(password, salt, Iterations).GetBytes(cipher.BlockSize / 8);
        byte[] IVBytes = new Rfc2898DeriveBytes(Vector, salt, Iterations).GetBytes(cipher.BlockSize / 8);

        cipher.Mode = CipherMode.CBC;

        try
        {
          using (ICryptoTransform decryptor = cipher.CreateDecryptor(keyBytes, IVBytes))
          {
            using (MemoryStream cipherStream = new MemoryStream(encrypted))
            {
              using (CryptoStream crypto = new CryptoStream(cipherStream, decryptor, CryptoStreamMode.Read))
              {
                decrypted = new byte[encrypted.Length];

                decryptedByteCount = 0;
                int read;
                while ((read = crypto.Read(decrypted, decryptedByteCount, decrypted.Length - decryptedByteCount)) > 0)
                  decryptedByteCount += read;
              }
            }
          }
        }
        catch
        {
          // Failed on decipher to happen, returns empty value
          return string.Empty;
        }

        cipher.Clear();
      }

      return Encoding.UTF8.GetString(decrypted, 0, decryptedByteCount);
    }

    /// <summary>
    /// Encryps the dictionary using AES encryption.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted data.</returns>
    public string EncryptDictionary(IDictionary<string, string> value, string password)
    {
      return EncryptDictionary<AesManaged>(value, password);
    }

    /// <summary>
    /// Encrypts a dictionary.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider.
    /// The dictionary is joined with &amp; and allowed characters are escaped.</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The encrypted dictionary as text.</returns>
    public string EncryptDictionary<T>(IDictionary<string, string> value, string password)
      where T : SymmetricAlgorithm, new()
    {
      var buffer = "";

      foreach (var part in value)
      {
        if (buffer != "") buffer += "&";

        buffer += string.Format("{0}={1}", Uri.EscapeDataString(part.Key), Uri.EscapeDataString(part.Value));
      }

      return Encrypt<T>(buffer, password);
    }

    /// <summary>
    /// Decrypts the dictionary using AES encryption.
    /// </summary>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decrypted dictionary.</returns>
    public IDictionary<string, string> DecryptDictionary(string value, string password)
    {
      return DecryptDictionary<AesManaged>(value, password);
    }

    /// <summary>
    /// Decripts a dictionary.
    /// </summary>
    /// <typeparam name="T">The type of the encryption provider.
    /// The dictionary is expected as key1=value1&amp;key2=value2....</typeparam>
    /// <param name="value">Value.</param>
    /// <param name="password">Password.</param>
    /// <returns>The decoded dictionary.</returns>
    public IDictionary<string, string> DecryptDictionary<T>(string value, string password)
      where T : SymmetricAlgorithm, new()
    {
      var text = Decrypt<T>(value, password);

      if (string.IsNullOrWhiteSpace(text))
        return null;

      var buffer = text.Split('&');

      var result = new Dictionary<string, string>();

      foreach (var part in buffer)
      {
        var keyValue = part.Split('=');

        if (keyValue.Length != 2)
          return null;

        result.Add(Uri.UnescapeDataString(keyValue[0]), Uri.UnescapeDataString(keyValue[1]));
      }

      return result;
    }
  }
}

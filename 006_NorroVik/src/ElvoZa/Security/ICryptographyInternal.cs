/*
 * Declares the operations the static Cryptography helper forwards to, so a different
 * implementation can be installed through SetInternalInstance; in CryptographyInternal the
 * non-generic members use AesManaged, while generic ones accept any SymmetricAlgorithm with a
 * parameterless constructor.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ElvoZa.Security
{
    internal interface ICryptographyInternal
    {
        string Hash(string value, string salt);
        string Encrypt(string value, string password);
        string Encrypt<T>(string value, string password) where T : SymmetricAlgorithm, new();
        string EncryptDictionary(IDictionary<string, string> value, string password);
        string EncryptDictionary<T>(IDictionary<string, string> value, string password) where T : SymmetricAlgorithm, new();
        string Decrypt(string value, string password);
        /// <summary>
        /// In CryptographyInternal a failed decipher yields an empty string, which
        /// DecryptDictionary turns into null.
        /// </summary>
        string Decrypt<T>(string value, string password) where T : SymmetricAlgorithm, new();
        IDictionary<string, string> DecryptDictionary(string value, string password);
        IDictionary<string, string> DecryptDictionary<T>(string value, string password) where T : SymmetricAlgorithm, new();
    }
}

/*
 * Declares the assembly-internal contract for salted hashing and for password-based encryption and
 * decryption of single strings and string dictionaries. Each operation has a generic form whose
 * type argument picks the SymmetricAlgorithm, and the new() constraint rules out abstract types
 * such as Aes.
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

        string Decrypt<T>(string value, string password) where T : SymmetricAlgorithm, new();

        IDictionary<string, string> DecryptDictionary(string value, string password);

        IDictionary<string, string> DecryptDictionary<T>(string value, string password) where T : SymmetricAlgorithm, new();
    }
}

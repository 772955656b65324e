/*
 * Wraps password-based symmetric encryption and salted hashing. Encrypt and Decrypt derive a key
 * from the password and an IV from the constant Vector, both with PBKDF2 over the constant Salt.
 * They then run the chosen SymmetricAlgorithm, AesManaged by default, in CBC mode, moving text
 * through UTF-8 and Base64. The dictionary methods flatten pairs into an escaped key=value&…
 * string before Encrypt and parse it back after Decrypt, so both sides need the same password and
 * algorithm type. Hash stands apart: it returns a Base64 SHA-512 digest of salt followed by value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace ElvoZa.Security
{

    internal class CryptographyInternal : ICryptographyInternal
    {
        /// <summary>
        /// PBKDF2 iteration count for both key and IV derivation; Encrypt and Decrypt must agree on
        /// it, or decryption yields the empty string.
        /// </summary>
        private const int Iterations = 10;
        private const string Salt = "SALT_PLACEHOLDER_VALUE";
        private const string Vector = "VECTOR_PLACEHOLDER_VALUE";

        public string Hash(string value, string salt)
        {
            // Salt is simply prepended, so Hash("b", "a") and Hash("ab", "") give the same digest;
            // the 64-byte result always encodes to 88 Base64 characters.
            byte[] hash = System.Text.Encoding.UTF8.GetBytes(salt + value);
            byte[] hashBytes;
            using (SHA512Managed sha512 = new SHA512Managed())
            {
                hashBytes = sha512.ComputeHash(hash);
            }
            return Convert.ToBase64String(hashBytes);
        }

        public string Encrypt(string value, string password)
        {
            return this.Encrypt<AesManaged>(value, password);
        }

        public string Encrypt<T>(string value, string password)
            where T : SymmetricAlgorithm, new()
        {
            byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(Salt);
            byte[] encrypted = System.Text.Encoding.UTF8.GetBytes(value);
            byte[] encryptedBytes;

            using (T provider = new T())
            {
                Rfc2898DeriveBytes pwdGen = new Rfc2898DeriveBytes(password, saltBytes, Iterations);
                // Key length follows the block size, so AesManaged's 128-bit block gives a 16-byte
                // key, i.e. AES-128.
                byte[] key = pwdGen.GetBytes(provider.BlockSize / 8);

                // The IV comes only from constants, so it is the same on every call and an
                // identical value and password always encrypt to identical output.
                Rfc2898DeriveBytes saltGen = new Rfc2898DeriveBytes(Vector, saltBytes, Iterations);
                byte[] iv = saltGen.GetBytes(provider.BlockSize / 8);

                provider.Mode = CipherMode.CBC;

                // Create encryptor
                using (ICryptoTransform encryptor = provider.CreateEncryptor(key, iv))
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(encrypted, 0, encrypted.Length);
                            // Writes the padded final block before the buffer is read; a 5-byte
                            // value becomes one 16-byte AES block, 24 Base64 characters.
                            csEncrypt.FlushFinalBlock();
                            encryptedBytes = msEncrypt.ToArray();
                        }
                    }
                }
                provider.Clear();
            }
            return Convert.ToBase64String(encryptedBytes);
        }

        public string Decrypt(string value, string password)
        {
            return this.Decrypt<AesManaged>(value, password);
        }

        public string Decrypt<T>(string value, string password)
            where T : SymmetricAlgorithm, new()
        {
            byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(Salt);
            // Malformed Base64 throws here, outside the try, whereas a wrong password or corrupt
            // ciphertext is caught below.
            byte[] encrypted = Convert.FromBase64String(value);
            byte[] decrypted;
            int decryptedByteCount;

            using (T provider = new T())
            {
                Rfc2898DeriveBytes pwdGen = new Rfc2898DeriveBytes(password, saltBytes, Iterations);
                byte[] key = pwdGen.GetBytes(provider.BlockSize / 8);

                Rfc2898DeriveBytes saltGen = new Rfc2898DeriveBytes(Vector, saltBytes, Iterations);
                byte[] iv = saltGen.GetBytes(provider.BlockSize / 8);

                provider.Mode = CipherMode.CBC;

                try
                {
                    // Create decryptor
                    using (ICryptoTransform decryptor = provider.CreateDecryptor(key, iv))
                    {
                        using (MemoryStream msDecrypt = new MemoryStream(encrypted))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {
                                // Plaintext is never longer than the padded ciphertext, so this
                                // buffer fits; the loop gathers partial reads until Read returns
                                // zero at end of stream.
                                decrypted = new byte[encrypted.Length];
                                decryptedByteCount = 0;
                                int read;
                                while ((read = csDecrypt.Read(decrypted, decryptedByteCount, decrypted.Length - decryptedByteCount)) > 0)
                                {
                                    decryptedByteCount += read;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any decryption failure, such as bad padding from a wrong key, returns the
                    // empty string instead of propagating.
                    return string.Empty;
                }
                provider.Clear();
            }
            // Decodes only the bytes actually read, ignoring the unused tail of the oversized
            // buffer.
            return System.Text.Encoding.UTF8.GetString(decrypted, 0, decryptedByteCount);
        }

        public string EncryptDictionary(System.Collections.Generic.IDictionary<string, string> value, string password)
        {
            return this.EncryptDictionary<AesManaged>(value, password);
        }

        public string EncryptDictionary<T>(System.Collections.Generic.IDictionary<string, string> value, string password)
            where T : SymmetricAlgorithm, new()
        {
            string toEncrypt = "";
            foreach (KeyValuePair<string, string> kvp in value)
            {
                // Inserts the separator only between pairs, so a single pair has no leading '&'.
                if (toEncrypt != "")
                {
                    toEncrypt += "&";
                }
                // Escaping keeps '&' and '=' inside keys or values from breaking the format: key
                // "b" with value "x&y" becomes b=x%26y.
                toEncrypt += string.Format("{0}={1}", Uri.EscapeDataString(kvp.Key), Uri.EscapeDataString(kvp.Value));
            }
            return this.Encrypt<T>(toEncrypt, password);
        }

        public IDictionary<string, string> DecryptDictionary(string value, string password)
        {
            return this.DecryptDictionary<AesManaged>(value, password);
        }

        public IDictionary<string, string> DecryptDictionary<T>(string value, string password)
            where T : SymmetricAlgorithm, new()
        {
            var decrypt = this.Decrypt<T>(value, password);
            // Covers both failed decryption and an encrypted empty dictionary; each returns null,
            // not an empty dictionary.
            if (string.IsNullOrWhiteSpace(decrypt))
            {
                return null;
            }

            var querystringVariables = decrypt.Split('&');
            var outputDictionnary = new Dictionary<string, string>();

            foreach (var querystringVariable in querystringVariables)
            {
                var querystringKeySingle = querystringVariable.Split('=');
                // An escaped pair holds exactly one '='; any other shape rejects the whole input
                // with null.
                if (querystringKeySingle.Length != 2)
                {
                    return null;
                }

                // Dictionary.Add throws if the same key appears twice in the decrypted text.
                outputDictionnary.Add(Uri.UnescapeDataString(querystringKeySingle[0]), Uri.UnescapeDataString(querystringKeySingle[1]));
            }
            return outputDictionnary;
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelreNix.Cryptography.AES
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) of a text with a pass phrase: the key is the SHA-256 of the phrase,
    /// each encryption takes a new random IV, written before the cipher text; the result is base64.
    /// </summary>
    public class AESAlgorithmEngine
    {
        private const int IV_LENGTH = 16;

        public string Encrypting(string source, string key)
        {
            using (Aes aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, IV_LENGTH);
                    using (CryptoStream cs = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(source);
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// An empty string when the text was not encrypted with this key.
        /// </summary>
        public string Decrypting(string source, string key)
        {
            try
            {
                byte[] data = Convert.FromBase64String(source);
                if (data.Length <= IV_LENGTH)
                    return string.Empty;
                using (Aes aes = CreateAes(key))
                {
                    byte[] iv = new byte[IV_LENGTH];
                    Array.Copy(data, iv, IV_LENGTH);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, IV_LENGTH, data.Length - IV_LENGTH);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = new AesManaged();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = new SHA256Managed())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}

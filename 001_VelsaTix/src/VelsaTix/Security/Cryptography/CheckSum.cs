using System.IO;
using System.Security.Cryptography;
namespace VelsaTix.Security.Cryptography {
    /// <summary>
    /// Hashes whole files or streams and returns uppercase hex, two characters per byte, or an
    /// empty string on any failure.
    /// </summary>
    public sealed class CheckSum {

        /// <summary>
        /// Compute Md5 for the file
        /// </summary>
        /// <param name="filePath">the file</param>
        public static string GetMd5(string filePath)
        {
            HashAlgorithm hash = new MD5CryptoServiceProvider();
            return GetCheckSum(filePath, hash);
        }

        /// <summary>
        /// Compute Md5 of the stream
        /// </summary>
        /// <param name="stream">the stream</param>
        public static string GetMd5(Stream stream)
        {
            HashAlgorithm hash = new MD5CryptoServiceProvider();
            return GetCheckSum(stream, hash);
        }

        /// <summary>
        /// Compute Sha1 for the file
        /// </summary>
        /// <param name="filePath">the file</param>
        public static string GetSha1(string filePath)
        {
            HashAlgorithm hash = new SHA1CryptoServiceProvider();
            return GetCheckSum(filePath, hash);
        }

        /// <summary>
        /// Compute Sha1 of the stream
        /// </summary>
        /// <param name="stream">the stream</param>
        public static string GetSha1(Stream stream)
        {
            HashAlgorithm hash = new SHA1CryptoServiceProvider();
            return GetCheckSum(stream, hash);
        }

        /// <summary>
        /// Computes a file Sha1 or MD5 (depending on the hash crypto service provider).
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="hash">hash cryptoservice provider</param>
        /// <returns>sha1 or MD5</returns>
        private static string GetCheckSum(string filePath, HashAlgorithm hash)
        {
            // A missing file gives an empty string, the same result as a read or hash error.
            if (!File.Exists(filePath)) return string.Empty;
            FileStream fileStream = null;
            try
            {
                // Open the file.
                fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read);
                // The variable is named sha1, but it holds whichever digest the algorithm
                // produces.
                var sha1 = GetCheckSum(fileStream, hash);
                fileStream.Close();
                return sha1;
            }
            catch
            {
                if (fileStream != null) fileStream.Close();
                return string.Empty;
            }
        }

        /// <summary>
        /// Computes the stream Sha1 or MD5 (depending on the hash crypto service provider).
        /// </summary>
        /// <param name="stream">the given stream</param>
        /// <param name="hash">hash cryptoservice provider</param>
        /// <returns>sha1 or MD5</returns>
        private static string GetCheckSum(Stream stream, HashAlgorithm hash)
        {
            try
            {
                // Rewinding means the whole stream is always hashed, whatever its position. A
                // stream that cannot seek throws here and gives an empty string.
                stream.Seek(0, SeekOrigin.Begin);

                // hash contents of this stream
                var hashValue = hash.ComputeHash(stream);

                string strRes = string.Empty;
                // Pads single hex digits to two; for example, byte 10 gives "0A" rather than "A".
                // An MD5 digest gives 32 characters and SHA-1 gives 40.
                foreach (byte b in hashValue)
                {
                    if (b < 16)
                        strRes += string.Format("0{0}", b.ToString("X"));
                    else
                        strRes += b.ToString("X");
                }
                return strRes;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}

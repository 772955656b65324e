/*
 * Wraps several hash and symmetric algorithms behind one string-in, string-out engine. The
 * constructor maps an AlgorithmType to either a HashAlgorithmEngine or a SymmetricAlgorithmEngine,
 * and the public Encrypt and Decrypt methods forward to whichever one exists. They return an empty
 * string when the call does not fit the chosen kind. On the symmetric path, plain text gets a
 * marker and a five-digit length before encryption, and decryption strips and checks that header.
 * Decrypted data without the header comes back as an empty string. Keys and IVs are built from the
 * caller's string key by padding or truncating it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using VelreNix.Cryptography.AES;
using VelreNix.Cryptography.BlowFish;
using VelreNix.Cryptography.MoonWalk;
using VelreNix.Cryptography.TwoFish;

namespace VelreNix.Cryptography
{
    public class CryptographyEngine
    {
        public enum AlgorithmType
        {
            SHA1,
            SHA256,
            SHA512,
            MD5,
            AES,
            Rijndael,
            TripleDES,
            BlowFish,
            Twofish,
            MoonWalk
        }

        private enum EncryptionType
        {
            Hash,
            Symmetric
        }

        private readonly AlgorithmType _mNAlgorithm;
        private EncryptionType _mNEncryption;
        private HashAlgorithmEngine _mHashEngine;
        private SymmetricAlgorithmEngine _mSymEngine;

        public CryptographyEngine(AlgorithmType algoType)
        {
            _mNAlgorithm = algoType;

            InitializeEngine();
        }

        private void InitializeEngine()
        {
            // Every type starts as Hash, and only the six cipher types are switched to Symmetric.
            // Decrypt and both Encrypt overloads test this flag to decide whether to forward the
            // call or return an empty string.
            _mNEncryption = EncryptionType.Hash;
            if (_mNAlgorithm == AlgorithmType.BlowFish || _mNAlgorithm == AlgorithmType.Rijndael ||
                _mNAlgorithm == AlgorithmType.TripleDES || _mNAlgorithm == AlgorithmType.AES ||
                _mNAlgorithm == AlgorithmType.Twofish || _mNAlgorithm == AlgorithmType.MoonWalk)
            {
                _mNEncryption = EncryptionType.Symmetric;
            }

            _mHashEngine = null;
            _mSymEngine = null;
            // Every AlgorithmType has a case here, so exactly one of the two engine fields ends up
            // non-null, matching the flag set above. The public methods rely on that pairing,
            // since they call the engine without a null check.
            switch (_mNAlgorithm)
            {
                case AlgorithmType.AES:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.AES);
                    break;
                case AlgorithmType.BlowFish:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.BlowFish);
                    break;
                case AlgorithmType.Rijndael:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.Rijndael);
                    break;
                case AlgorithmType.TripleDES:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.TripleDES);
                    break;
                case AlgorithmType.Twofish:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.Twofish);
                    break;
                case AlgorithmType.MoonWalk:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.MoonWalk);
                    break;
                case AlgorithmType.SHA1:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.SHA1);
                    break;
                case AlgorithmType.SHA256:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.SHA256);
                    break;
                case AlgorithmType.SHA512:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.SHA512);
                    break;
                case AlgorithmType.MD5:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.MD5);
                    break;
            }
        }

        public string Decrypt(string data, string secretKey)
        {
            if (_mNEncryption == EncryptionType.Hash)
                return string.Empty;

            return _mSymEngine.Decrypting(data, secretKey);
        }

        public string Encrypt(string data, string secretKey)
        {
            if (_mNEncryption == EncryptionType.Hash)
                return string.Empty;

            return _mSymEngine.Encrypting(data, secretKey);
        }

        /// <summary>
        /// This one-argument overload is the hashing entry point. On a symmetric engine it returns
        /// an empty string, just as the two-argument overloads do on a hash engine.
        /// </summary>
        public string Encrypt(string data)
        {
            if (_mNEncryption == EncryptionType.Symmetric)
                return string.Empty;
            return _mHashEngine.Encoding(data);
        }

        /// <summary>
        /// Holds one configured cipher per instance and turns strings into Base64 ciphertext and
        /// back. AES and MoonWalk are delegated to their own classes; every other method goes
        /// through the SymmetricAlgorithm in _mSymmetricBaseAlgo.
        /// </summary>
        internal class SymmetricAlgorithmEngine
        {
            /// <summary>
            /// This marker is written in front of every plain text before encryption and checked
            /// after decryption. The five-digit length field follows it directly.
            /// </summary>
            private const string PrefixOnData = "FishOrNot2Fish";
            private const int ReservedCharsForSize = 5;

            private readonly SymmetricAlgorithm _mSymmetricBaseAlgo;
            private readonly AESAlgorithmEngine _mAESAlgo;
            private readonly MoonWalkAlgorithm _mMoonWalkAlgo;
            private readonly EncodingMethod _mEncMethod = EncodingMethod.Rijndael;

            public enum EncodingMethod
            {
                AES,
                Rijndael,
                TripleDES,
                BlowFish,
                Twofish,
                MoonWalk
            }

            public SymmetricAlgorithmEngine(EncodingMethod method)
            {
                // Only the field needed for this method is created and the others stay null, which
                // is what the null checks in Encrypting and Decrypting test.
                _mEncMethod = method;
                switch (_mEncMethod)
                {
                    case EncodingMethod.AES:
                        _mAESAlgo = new AESAlgorithmEngine();
                        break;
                    case EncodingMethod.Rijndael:
                        _mSymmetricBaseAlgo = new RijndaelManaged();
                        break;
                    case EncodingMethod.TripleDES:
                        _mSymmetricBaseAlgo = new TripleDESCryptoServiceProvider();
                        break;
                    case EncodingMethod.BlowFish:
                        _mSymmetricBaseAlgo = new BlowfishAlgorithm
                                                  {
                                                      Mode = CipherMode.CBC,
                                                      KeySize = 40
                                                  };
                        // The random key and IV only give the Blowfish instance a starting state.
                        // Each Encrypting or Decrypting call replaces them with values derived
                        // from the caller's key.
                        _mSymmetricBaseAlgo.GenerateKey();
                        _mSymmetricBaseAlgo.GenerateIV();
                        break;
                    case EncodingMethod.Twofish:
                        _mSymmetricBaseAlgo = new Twofish {Mode = CipherMode.CBC};
                        break;
                    case EncodingMethod.MoonWalk:
                        _mMoonWalkAlgo = new MoonWalkAlgorithm();
                        break;
                }
            }

            /// <summary>
            /// Picks the smallest legal key size that holds the whole key, then pads or cuts the
            /// key to that size. The loop starts at MinSize and steps by SkipSize until the key
            /// fits or MaxSize is reached. With Rijndael's 128–256 bit range in 64-bit steps: a
            /// 3-character key (24 bits) stays at 128 and is padded with spaces to 16 bytes. A
            /// 20-character key (160 bits) moves to 192 and is padded to 24 bytes. A 40-character
            /// key (320 bits) stops at 256 and is cut to 32 bytes.
            /// </summary>
            private byte[] KeyToBytes(string key)
            {
                string useableKey;
                if (_mSymmetricBaseAlgo.LegalKeySizes.Length > 0)
                {
                    //Size in bits
                    int nSize = _mSymmetricBaseAlgo.LegalKeySizes[0].MinSize;

                    /* key sizes are in bits. We need to adjust that to bytes */
                    for (;
                         key.Length*8 > nSize &&
                         (_mSymmetricBaseAlgo.LegalKeySizes[0].SkipSize > 0 &&
                          nSize < _mSymmetricBaseAlgo.LegalKeySizes[0].MaxSize);
                         nSize += _mSymmetricBaseAlgo.LegalKeySizes[0].SkipSize)
                        ;

                    useableKey = key.Length*8 > nSize ? key.Substring(0, nSize/8) : key.PadRight(nSize/8, ' ');
                }
                else
                {
                    useableKey = key;
                }

                // ASCII encoding maps each character to one byte, so the character counts above
                // equal byte counts; characters outside ASCII become '?'.
                return Encoding.ASCII.GetBytes(useableKey);
            }

            private byte[] KeyToIv(string key)
            {
                // The IV comes from the same key string, padded with spaces or cut to the
                // algorithm's current IV length in bytes (16 for a 128-bit block). The same key
                // therefore yields the same IV on every call.
                string useableKey = key.Length > _mSymmetricBaseAlgo.IV.Length
                                        ? key.Substring(0, _mSymmetricBaseAlgo.IV.Length)
                                        : key.PadRight(_mSymmetricBaseAlgo.IV.Length, ' ');
                return Encoding.ASCII.GetBytes(useableKey);
            }

            public string Encrypting(string source, string key)
            {
                // MoonWalk is handled before the general argument checks. An empty key yields an
                // empty string; otherwise the result comes from the MoonWalk class, which is given
                // only the key.
                if (_mEncMethod == EncodingMethod.MoonWalk)
                {
                    if (key.Length == 0)
                        return string.Empty;
                    return _mMoonWalkAlgo.GetEncryptionAlgorithm(key);
                }

                if ((source == null) || (key == null) || (source.Length == 0) || (key.Length == 0))
                    return string.Empty;

                if (_mEncMethod != EncodingMethod.AES && _mSymmetricBaseAlgo == null)
                    return string.Empty;

                if (_mEncMethod == EncodingMethod.AES && _mAESAlgo == null)
                    return string.Empty;

                // The header is added here for both the AES path and the stream path, so both
                // decrypt paths can strip it with RevFormatSource.
                string cryptingEncrypt = FormatSource(source);

                //Aes coding
                if (_mEncMethod == EncodingMethod.AES)
                    return _mAESAlgo.Encrypting(cryptingEncrypt, key);

                //Converting the string data into Array of Bytes.
                byte[] src = Encoding.ASCII.GetBytes(cryptingEncrypt);
                var ms = new MemoryStream();
                ms.Write(src, 0, src.Length);
                ms.Position = 0;

                var outStream = new MemoryStream();

                //setup the Encode instance,
                _mSymmetricBaseAlgo.Key = KeyToBytes(key);
                _mSymmetricBaseAlgo.IV = KeyToIv(key);

                var cs = new CryptoStream(outStream, _mSymmetricBaseAlgo.CreateEncryptor(), CryptoStreamMode.Write);

                long nLen = ms.Length;
                int nI = 0;
                var staticData = new byte[3];

                // Plain bytes are fed to the CryptoStream three at a time. Close flushes the final
                // padded block, which is why outStream is read only after it.
                while (nI < nLen)
                {
                    int nRead = ms.Read(staticData, 0, staticData.Length);
                    cs.Write(staticData, 0, nRead);
                    nI += nRead;
                }
                cs.Close();

                byte[] btaData = outStream.ToArray();

                return Convert.ToBase64String(btaData);
            }

            private static string FormatSource(string source)
            {
                // Builds the format "FishOrNot2Fish{0,5:00000}", which writes the source length as
                // a zero-padded five-digit number. A 42-character source becomes the marker, then
                // "00042", then the text. Only lengths up to 99999 fit the five digits that
                // RevFormatSource reads back.
                string sFormat = PrefixOnData + "{0," + 5 + ":00000}";
                sFormat = String.Format(sFormat, (source.Length)) + source;
                return sFormat;
            }

            private static string RevFormatSource(string value)
            {
                // Text no longer than the marker, or not starting with it, is rejected; this is
                // how output from a wrong key or from foreign data becomes an empty string.
                if (value.Length <= PrefixOnData.Length)
                    return string.Empty;

                if (value.Substring(0, PrefixOnData.Length) != PrefixOnData)
                    return string.Empty;

                value = value.Remove(0, PrefixOnData.Length);
                string sSize = value.Substring(0, 5);
                try
                {
                    // Reads the five-digit length and returns exactly that many characters after
                    // it, dropping anything beyond. A non-numeric field, or text shorter than the
                    // stated length, throws and ends in the empty string below.
                    int nSize = Convert.ToInt32(sSize);
                    value = value.Substring(5, nSize);
                    return value;
                }
                catch
                {
                }
                return string.Empty;
            }

            public string Decrypting(string source, string key)
            {
                // Unlike Encrypting, the null and empty checks here come first for every method,
                // including MoonWalk, which then receives both source and key.
                if ((source == null) || (key == null) || (source.Length == 0) || (key.Length == 0))
                    return string.Empty;

                if (_mEncMethod == EncodingMethod.MoonWalk)
                    return _mMoonWalkAlgo.Decrypt(source, key);

                if (_mEncMethod != EncodingMethod.AES && _mSymmetricBaseAlgo == null)
                    return string.Empty;

                if (_mEncMethod == EncodingMethod.AES && _mAESAlgo == null)
                    return string.Empty;

                //Aes coding
                string cryptingDecrypt;

                if (_mEncMethod == EncodingMethod.AES)
                {
                    cryptingDecrypt = _mAESAlgo.Decrypting(source, key);
                    return RevFormatSource(cryptingDecrypt);
                }

                //setup the Decode instance
                _mSymmetricBaseAlgo.Key = KeyToBytes(key);
                _mSymmetricBaseAlgo.IV = KeyToIv(key);

                byte[] btaData;
                try
                {
                    btaData = Convert.FromBase64String(source);
                }
                catch
                {
                    return string.Empty;
                }
                var msIn = new MemoryStream(btaData);
                var cs = new CryptoStream(msIn, _mSymmetricBaseAlgo.CreateDecryptor(), CryptoStreamMode.Read);
                long nLen = msIn.Length;
                int nI = 0;
                var staticData = new byte[3];

                var msOutput = new MemoryStream();

                try
                {
                    // nLen is the ciphertext length, which is never less than the plain length
                    // once padding is removed. The loop therefore stops when Read returns 0 at the
                    // end of the stream.
                    while (nI < nLen)
                    {
                        int nRead = cs.Read(staticData, 0, staticData.Length);
                        if (nRead == 0)
                        {
                            break;
                        }
                        msOutput.Write(staticData, 0, nRead);
                        nI += nRead;
                    }
                    cs.Close();

                    btaData = msOutput.ToArray();

                    var aE = new ASCIIEncoding();
                    cryptingDecrypt = aE.GetString(btaData);

                    return RevFormatSource(cryptingDecrypt);
                }
                catch
                {
                    // Exceptions from reading or closing the decrypting stream, such as a padding
                    // error, yield an empty string.
                    return string.Empty;
                }
            }
        }

        internal class HashAlgorithmEngine
        {
            public enum EncodingMethod
            {
                SHA1,
                SHA256,
                SHA512,
                MD5
            }

            private readonly HashAlgorithm _mHashBaseAlgo;

            public HashAlgorithmEngine(EncodingMethod method)
            {
                switch (method)
                {
                    case EncodingMethod.SHA1:
                        _mHashBaseAlgo = new SHA1CryptoServiceProvider();
                        break;
                    case EncodingMethod.SHA256:
                        _mHashBaseAlgo = new SHA256Managed();
                        break;
                    case EncodingMethod.SHA512:
                        _mHashBaseAlgo = new SHA512Managed();
                        break;
                    case EncodingMethod.MD5:
                        _mHashBaseAlgo = new MD5CryptoServiceProvider();
                        break;
                }
            }

            public string Encoding(string source)
            {
                // The text is taken as ASCII bytes and the digest is returned as Base64; for
                // example, the 32-byte SHA256 digest becomes a 44-character string.
                byte[] cryptingEncrypt = System.Text.Encoding.ASCII.GetBytes(source);
                byte[] cryptingResult = _mHashBaseAlgo.ComputeHash(cryptingEncrypt);
                return Convert.ToBase64String(cryptingResult, 0, cryptingResult.Length);
            }
        }
    }
}

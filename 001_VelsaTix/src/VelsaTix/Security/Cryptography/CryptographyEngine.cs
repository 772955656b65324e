/*
 * Wraps a choice of hash function or symmetric cipher behind one facade. The constructor maps the
 * chosen AlgorithmType to either a nested hash engine or a nested symmetric engine. The public
 * Encrypt and Decrypt overloads then route to whichever engine was built, and return an empty
 * string when a call does not fit the algorithm family. The symmetric engine prefixes plaintext
 * with a marker and a five-digit length before ciphering, then checks and strips that header after
 * deciphering. Header mismatches and decode failures give an empty string. The SymmetricAlgorithm
 * path and the hash path return Base64 text.
 */
#region Using Directives
using System;
using VelreNix.Cryptography.AES;
using VelreNix.Cryptography.BlowFish;
using VelsaTix.Security.Cryptography.MoonWalk;
using VelsaTix.Security.Cryptography.TwoFish;
using System.Security.Cryptography;
using System.IO;
using System.Text;
#endregion

namespace VelsaTix.Security.Cryptography
{
    #region CryptographyEngine class
    /// <summary>
    /// Class used as a Cryptography Engine
    /// </summary>
    public class CryptographyEngine
    {
        #region Enums

        /// <summary>
        /// Sha1, Sha256, Sha512 and Md5 lead to the hash engine, and the other six values lead to
        /// the symmetric engine, as decided in InitializeEngine.
        /// </summary>
        public enum AlgorithmType
        {
            Sha1,
            Sha256,
            Sha512,
            Md5,
            Aes,
            Rijndael,
            TripleDes,
            BlowFish,
            Twofish,
            MoonWalk
        }

        /// <summary>
        /// This is the family of the chosen algorithm, and each public method checks it before
        /// touching an engine field.
        /// </summary>
        private enum EncryptionType
        {
            Hash,
            Symmetric
        }

        #endregion

        #region Private attributes

        /// <summary>
        /// After InitializeEngine, exactly one of these two fields is non-null. The family check in
        /// every public method keeps calls away from the null one.
        /// </summary>
        private HashAlgorithmEngine _mHashEngine;
        private SymmetricAlgorithmEngine _mSymEngine;

        /// <summary>
        /// This Sha1 default is always replaced, because the only constructor assigns the caller's
        /// choice.
        /// </summary>
        private readonly AlgorithmType _mNAlgorithm = AlgorithmType.Sha1;
        private EncryptionType _mNEncryption = EncryptionType.Hash;
        #endregion

        /// <summary>
        /// Choose an algorithm for CryptographyEngine
        /// </summary>
        /// <param name="algoType">The type of encryption method</param>
        public CryptographyEngine(AlgorithmType algoType)
        {
            _mNAlgorithm = algoType;
            InitializeEngine();
        }

        /// <summary>
        /// First classifies the algorithm as hash or symmetric, then builds the single matching
        /// engine. Every AlgorithmType value has a case in the switch.
        /// </summary>
        private void InitializeEngine()
        {
            _mNEncryption = EncryptionType.Hash;

            // These six cipher types match the six symmetric cases in the switch below. A new
            // cipher must be added in both places, or it will be routed as a hash while only
            // _mSymEngine is set.
            if (_mNAlgorithm == AlgorithmType.BlowFish || _mNAlgorithm == AlgorithmType.Rijndael
                || _mNAlgorithm == AlgorithmType.TripleDes || _mNAlgorithm == AlgorithmType.Aes
                || _mNAlgorithm == AlgorithmType.Twofish || _mNAlgorithm == AlgorithmType.MoonWalk)
            { _mNEncryption = EncryptionType.Symmetric; }

            // Both engines are reset so that only the one chosen by the switch is non-null
            // afterwards.
            _mHashEngine = null;
            _mSymEngine = null;

            switch (_mNAlgorithm)
            {

                case AlgorithmType.Aes: _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.Aes);
                    break;

                case AlgorithmType.BlowFish:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.BlowFish);
                    break;

                case AlgorithmType.Rijndael:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.Rijndael);
                    break;

                case AlgorithmType.TripleDes:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.TripleDes);
                    break;

                case AlgorithmType.Twofish:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.Twofish);
                    break;

                case AlgorithmType.MoonWalk:
                    _mSymEngine = new SymmetricAlgorithmEngine(SymmetricAlgorithmEngine.EncodingMethod.MoonWalk);
                    break;

                case AlgorithmType.Sha1:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.Sha1);
                    break;

                case AlgorithmType.Sha256:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.Sha256);
                    break;

                case AlgorithmType.Sha512:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.Sha512);
                    break;

                case AlgorithmType.Md5:
                    _mHashEngine = new HashAlgorithmEngine(HashAlgorithmEngine.EncodingMethod.Md5);
                    break;

            }
        }

        /// <summary>
        /// Decrypt a crypted value for symmetric algorithms (Aes, MoonWalk, BlowFish, Rijndael, Twofish, TripleDes)
        /// </summary>
        /// <param name="data">The value to decrypt</param>
        /// <param name="secretKey">The key for decrypt</param>
        public string Decrypt(string data, string secretKey)
        {
            // A hash instance returns an empty string here instead of calling through the null
            // _mSymEngine.
            return (_mNEncryption == EncryptionType.Symmetric) ? _mSymEngine.Decrypting(data, secretKey) : string.Empty;
        }

        /// <summary>
        /// Encrypt a value for symmetric algorithms (Aes, MoonWalk, BlowFish, Rijndael, Twofish, TripleDes)
        /// </summary>
        /// <param name="data">The value to encrypt</param>
        /// <param name="secretKey">The key for encrypt</param>
        public string Encrypt(string data, string secretKey)
        {
            // Calling this two-argument overload on a hash instance returns an empty string, not a
            // digest.
            return (_mNEncryption == EncryptionType.Symmetric) ? _mSymEngine.Encrypting(data, secretKey) : string.Empty;
        }

        /// <summary>
        /// Hash a value for hash algorithms (Sha1, Sha256, Sha512, Md5)
        /// </summary>
        /// <param name="data">The value to encrypt</param>
        public string Encrypt(string data)
        {
            // A symmetric instance returns an empty string. For a hash instance the digest is
            // returned as Base64, for example Sha256 gives 32 bytes, which is 44 characters.
            return (_mNEncryption == EncryptionType.Symmetric) ? string.Empty : _mHashEngine.Encoding(data);
        }

        #region Symetric Encrypt Engine
        /// <summary>
        /// Symetric encrypt and decrypt engine
        /// <rule>It requires a crypted key and a symetric algorithm.</rule>
        /// </summary>
        internal class SymmetricAlgorithmEngine
        {
            /// <summary>
            /// This marker is put in front of every plaintext before encryption. Decrypted text
            /// that does not start with it is treated as a failure and becomes an empty string.
            /// </summary>
            private const string PrefixOnData = "FishOrNot2Fish";
            // taille encodé sur 5 chiffres
            private const int ReservedCharsForSize = 5;
            /// <summary>
            /// Only the field for the chosen method is set. Aes and MoonWalk use their own objects,
            /// and every other method goes through the SymmetricAlgorithm.
            /// </summary>
            private readonly SymmetricAlgorithm _symmetricBaseAlgo;
            private readonly AESAlgorithmEngine _aesAlgo;
            private readonly MoonWalkAlgorithm _moonWalkAlgo;

            public enum EncodingMethod
            {
                Aes,
                Rijndael,
                TripleDes,
                BlowFish,
                Twofish,
                MoonWalk
            }

            private readonly EncodingMethod _encryptionMethod = EncodingMethod.Rijndael;

            /// <summary>
            /// Creates the cipher object for the chosen method and leaves the other two fields
            /// null.
            /// </summary>
            public SymmetricAlgorithmEngine(EncodingMethod method)
            {
                _encryptionMethod = method;
                switch (_encryptionMethod)
                {
                    case EncodingMethod.Aes:
                        _aesAlgo = new AESAlgorithmEngine();
                        break;
                    case EncodingMethod.Rijndael:
                        _symmetricBaseAlgo = new RijndaelManaged();
                        break;
                    case EncodingMethod.TripleDes:
                        _symmetricBaseAlgo = new TripleDESCryptoServiceProvider();
                        break;
                    case EncodingMethod.BlowFish:
                        // The random key and IV generated here are overwritten by KeyToBytes and
                        // KeyToIv before each encryptor or decryptor is created.
                        _symmetricBaseAlgo = new BlowfishAlgorithm {Mode = CipherMode.CBC, KeySize = 40};
                        _symmetricBaseAlgo.GenerateKey();
                        _symmetricBaseAlgo.GenerateIV();
                        break;
                    case EncodingMethod.Twofish:
                        // CBC is set because Twofish.CreateEncryptor only takes the IV in CBC
                        // mode.
                        _symmetricBaseAlgo = new Twofish {Mode = CipherMode.CBC};
                        break;
                    case EncodingMethod.MoonWalk:
                        _moonWalkAlgo = new MoonWalkAlgorithm();
                        break;
                }
            }

            /// <summary>
            /// Starts at the first legal range's MinSize and grows by SkipSize until the key's bit
            /// count fits or MaxSize is reached. The key is then cut or space-padded to that many
            /// bytes. For example, with Twofish (128 to 256 in steps of 64), a 20-character key has
            /// 160 bits, so the size goes from 128 to 192 and the key is padded to 24 characters. A
            /// 40-character key stops at 256 and is cut to 32 characters. When SkipSize is 0,
            /// MinSize is used.
            /// </summary>
            private byte[] KeyToBytes(string key)
            {
                string strKey;
                if (_symmetricBaseAlgo.LegalKeySizes.Length > 0)
                {
                    // vérifie que le key size est bien dedans
                    int actualSize = _symmetricBaseAlgo.LegalKeySizes[0].MinSize;
                    while ((key.Length * 8) > actualSize &&
                           _symmetricBaseAlgo.LegalKeySizes[0].SkipSize > 0
                           &&
                           actualSize < _symmetricBaseAlgo.LegalKeySizes[0].MaxSize)
                    {
                        actualSize += _symmetricBaseAlgo.LegalKeySizes[0].SkipSize;
                    }
                    strKey = (key.Length*8 > actualSize) ? key.Substring(0, actualSize/8) : key.PadRight(actualSize/8, ' ');
                } else
                {
                    strKey = key;
                }

                return Encoding.ASCII.GetBytes(strKey);
            }

            /// <summary>
            /// The IV is taken from the same key string, cut or space-padded to the algorithm's
            /// current IV length. With a 16-byte IV, the first 16 key characters are used. ASCII
            /// gives one byte per character, so the lengths match.
            /// </summary>
            private byte[] KeyToIv(string key)
            {
                return Encoding.ASCII.GetBytes((key.Length > _symmetricBaseAlgo.IV.Length) ? key.Substring(0, _symmetricBaseAlgo.IV.Length) : key.PadRight(_symmetricBaseAlgo.IV.Length, ' '));
            }

            #region Public Methods

            /// <summary>
            /// For ciphers other than MoonWalk, prepends the header, ciphers the ASCII bytes, and
            /// returns Base64. Null or empty input gives an empty string.
            /// </summary>
            public string Encrypting(string source, string key)
            {
                if (_encryptionMethod == EncodingMethod.MoonWalk)
                {
                    // This branch runs before the null and empty checks, and passes only the key
                    // to the MoonWalk object. The source text is not used here.
                    return key.Length == 0 ? string.Empty : _moonWalkAlgo.GetEncryptionAlgorithm(key);
                }

                if (source == null || key == null || source.Length == 0 || key.Length == 0)
                {
                    return string.Empty;
                }
                if (_encryptionMethod != EncodingMethod.Aes && _symmetricBaseAlgo == null) return string.Empty;
                if (_encryptionMethod == EncodingMethod.Aes && _aesAlgo == null) return string.Empty;
                // Aes text also gets the header, so Decrypting can put Aes output through
                // RevFormatSource the same way as the other ciphers.
                var strSource = FormatSource(source);

                if (_encryptionMethod == EncodingMethod.Aes)
                {
                    return _aesAlgo.Encrypting(strSource, key);
                }

                var data = Encoding.ASCII.GetBytes(strSource);

                var msOrigData = new MemoryStream();
                msOrigData.Write(data, 0, data.Length);
                msOrigData.Position = 0;

                var msEncodedData = new MemoryStream();
                // Key and IV are recomputed from the given key on every call, so no key state
                // carries over between calls.
                _symmetricBaseAlgo.Key = KeyToBytes(key);
                _symmetricBaseAlgo.IV = KeyToIv(key);

                var cs = new CryptoStream(msEncodedData, _symmetricBaseAlgo.CreateEncryptor(),
                        CryptoStreamMode.Write);

                long remain = msOrigData.Length;
                var i = 0;
                var keyBuffer = new byte[3];

                // Data is copied in 3-byte chunks. CryptoStream buffers whole blocks, so the chunk
                // size does not change the ciphertext.
                while (i < remain)
                {
                    int byRead = msOrigData.Read(keyBuffer, 0, keyBuffer.Length);
                    cs.Write(keyBuffer, 0, byRead);
                    i += byRead;
                }

                // Closing flushes the final padded block into msEncodedData, so reading the array
                // before this would lose the last block.
                cs.Close();

                var result = msEncodedData.ToArray();

                return Convert.ToBase64String(result);
            }

            private static string FormatSource(string source)
            {
                // Builds the format string with a five-digit zero-padded length. For example,
                // source "abc" becomes "FishOrNot2Fish00003abc". RevFormatSource reads exactly
                // five digits, so lengths above 99999 do not round-trip.
                var strSource = PrefixOnData + "{0," + ReservedCharsForSize.ToString() + ":00000}";

                strSource = string.Format(strSource, source.Length) + source;
                
                return strSource;
            }

            /// <summary>
            /// Reverses FormatSource. If the marker is missing, the length is not numeric, or fewer
            /// characters remain than the stated length, it returns an empty string.
            /// </summary>
            private static string RevFormatSource(string value)
            {
                if (value.Length <= PrefixOnData.Length)
                    return string.Empty;
                if (value.Substring(0, PrefixOnData.Length) != PrefixOnData)
                    return string.Empty;
                var strSource = value.Remove(0, PrefixOnData.Length);

                var strsSize = strSource.Substring(0, ReservedCharsForSize);

                try
                {
                    var nsSize = Convert.ToInt32(strsSize);
                    // Only the stated number of characters is kept, so any trailing bytes after
                    // the text, such as zero padding from the cipher, are dropped.
                    strSource = strSource.Substring(ReservedCharsForSize, nsSize);
                    return strSource;
                } catch
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Reverses Encrypting: takes Base64 input, deciphers with the key-derived key and IV,
            /// then checks and strips the header. Any failure gives an empty string.
            /// </summary>
            public string Decrypting(string source, string key)
            {
                if (source == null || key == null || source.Length == 0 || key.Length == 0)
                {
                    return string.Empty;
                }

                if (_encryptionMethod == EncodingMethod.MoonWalk)
                {
                    // Unlike Encrypting, the MoonWalk branch here runs after the empty checks and
                    // passes both source and key.
                    return _moonWalkAlgo.Decrypt(source, key);
                }

                if (_encryptionMethod != EncodingMethod.Aes && _symmetricBaseAlgo == null) return string.Empty;
                if (_encryptionMethod == EncodingMethod.Aes && _aesAlgo == null) return string.Empty;

                if (_encryptionMethod == EncodingMethod.Aes)
                {
                    var clearData = _aesAlgo.Decrypting(source, key);
                    return RevFormatSource(clearData);
                }

                _symmetricBaseAlgo.Key = KeyToBytes(key);
                _symmetricBaseAlgo.IV = KeyToIv(key);

                byte[] data;
                try
                {
                    // Text that is not valid Base64 gives an empty string instead of throwing.
                    data = Convert.FromBase64String(source);
                } catch
                {
                    return string.Empty;
                }

                var msEncodedData = new MemoryStream(data);
                var cryptoStream = new CryptoStream(msEncodedData, _symmetricBaseAlgo.CreateDecryptor(), CryptoStreamMode.Read);

                long remain = msEncodedData.Length;
                var i = 0;
                var keyBuffer = new byte[3];
                var msClearData = new MemoryStream();
                try
                {
                    // The ciphertext length is the upper bound. The byRead check ends the loop
                    // when the decryptor has no more output, which can happen sooner once padding
                    // is removed.
                    while (i < remain)
                    {
                        int byRead = cryptoStream.Read(keyBuffer, 0, keyBuffer.Length);
                        if (byRead == 0)
                            break;
                        msClearData.Write(keyBuffer, 0, byRead);
                        i += byRead;
                    }
                    cryptoStream.Close();

                    var clearData = msClearData.ToArray();
                    var asciiEncoding = new ASCIIEncoding();
                    var strClearData = asciiEncoding.GetString(clearData);
                    return RevFormatSource(strClearData);
                }
                catch (Exception)
                {
                    return string.Empty;   
                }
            }
            #endregion
        }
        #endregion

        #region Hash Encrypt Engine

        /// <summary>
        /// Hash encrypt engine
        /// <rule>This engine only manage Hash base method.</rule>
        /// </summary>
        internal class HashAlgorithmEngine
        {
            public enum EncodingMethod
            {
                Sha1,
                Sha256,
                Sha512,
                Md5
            }

            /// <summary>
            /// This stays null only if the constructor receives a value outside the four cases.
            /// </summary>
            private readonly HashAlgorithm _mHashBaseAlgo;

            public HashAlgorithmEngine(EncodingMethod method)
            {
                switch (method)
                {
                    case EncodingMethod.Sha1:
                        _mHashBaseAlgo = new SHA1CryptoServiceProvider();
                        break;

                    case EncodingMethod.Sha256:
                        _mHashBaseAlgo = new SHA256Managed();
                        break;

                    case EncodingMethod.Sha512:
                        _mHashBaseAlgo = new SHA512Managed();
                        break;

                    case EncodingMethod.Md5:
                        _mHashBaseAlgo = new MD5CryptoServiceProvider();
                        break;
                }
            }

            /// <summary>
            /// Hashes the ASCII bytes of source and returns the digest as Base64. For example, Md5
            /// gives 16 bytes, which is 24 characters.
            /// </summary>
            public string Encoding(string source)
            {
                var binSource = System.Text.Encoding.ASCII.GetBytes(source);
                var binHashSource = _mHashBaseAlgo.ComputeHash(binSource);
                return Convert.ToBase64String(binHashSource, 0, binHashSource.Length);
            }
        }

        #endregion
    }

    #endregion
}

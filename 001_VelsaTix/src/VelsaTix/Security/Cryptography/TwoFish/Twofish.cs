/*
 * Adapts a Twofish block transform to the SymmetricAlgorithm model. The constructor fixes 128-bit
 * blocks, 128-, 192- or 256-bit keys, zero padding and ECB mode. Each Create method passes the
 * current key, IV and mode to a TwofishEncryption transform for its direction. Only ECB and CBC
 * are accepted, and the Generate methods fill Key and IV with random bytes.
 */
#region Using Directives

using System.Security.Cryptography;
using VelreNix.Cryptography.TwoFish;

#endregion

namespace VelsaTix.Security.Cryptography.TwoFish
{
    #region Twofish class
    public sealed class Twofish : SymmetricAlgorithm
    {
        #region Constructors
        public Twofish()
        {
            // Minimum 128, maximum 256 and step 64 allow 128, 192 and 256 bits. The engine's
            // KeyToBytes reads this first entry to size keys.
            LegalKeySizesValue = new[]
                                     {
                                         new KeySizes(128, 256, 64) // 128, 256 by 64
                                     };
            LegalBlockSizesValue = new[]
                                       {
                                           new KeySizes(128, 128, 0)
                                       };
            BlockSize = 128;
            KeySize = 128;
            Padding = PaddingMode.Zeros;
            Mode = CipherMode.ECB;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The key is assigned before the transform is built, so KeySize matches it. The IV is
        /// replaced only in CBC, and ECB leaves IVValue as it was.
        /// </summary>
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            Key = key;
            if (Mode == CipherMode.CBC)
                IV = iv;
            return new TwofishEncryption(KeySize, ref KeyValue, ref IVValue, ModeValue,
                                         TwofishBase.EncryptionDirection.Encrypting);

        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            Key = key;
            if (Mode == CipherMode.CBC)
                IV = iv;
            return new TwofishEncryption(KeySize, ref KeyValue, ref IVValue, ModeValue,
                                         TwofishBase.EncryptionDirection.Decrypting);
        }

        public override void GenerateIV()
        {
            // Sixteen bytes matches the fixed 128-bit block size.
            var iv = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }
            IV = iv;
        }

        public override void GenerateKey()
        {
            // The key is sized from the current KeySize, for example 128 bits gives 16 random
            // bytes.
            var key = new byte[KeySize / 8];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            Key = key;
        }
        #endregion

        #region Public properties
        public override CipherMode Mode
        {
            set
            {
                // Any mode other than CBC or ECB throws before ModeValue is changed, so the
                // previous mode is kept.
                switch (value)
                {
                    case CipherMode.CBC:
                    case CipherMode.ECB:
                        break;
                    default:
                        throw new CryptographicException("Specified CipherMode is not supported.");
                }
                ModeValue = value;
            }
        }

        #endregion
    }
    #endregion
}

/*
 * Adapts a Twofish block cipher to the .NET SymmetricAlgorithm contract, so callers get
 * ICryptoTransform objects from the usual encryptor and decryptor factory methods. The class
 * itself holds and checks the key, IV and mode. The block transforms come from TwofishEncryption,
 * which receives the current key size, key, IV and mode on each factory call.
 */
using System.Security.Cryptography;

namespace VelreNix.Cryptography.TwoFish
{
    public sealed class Twofish : System.Security.Cryptography.SymmetricAlgorithm
    {
        public Twofish()
            : base()
        {
            // Keys may be 128, 192 or 256 bits (128 to 256 in steps of 64), while the block size
            // is fixed at 128 bits.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };

            BlockSize = 128;
            KeySize = 128;

            // Defaults are ECB with zero padding, and the Mode setter below allows only CBC as the
            // alternative.
            Padding = PaddingMode.Zeros;
            Mode = CipherMode.ECB;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            // Assigning through Key runs the base class size check, so a key whose bit length is
            // not a legal size is rejected before any transform is built; the iv argument is only
            // applied in CBC mode.
            Key = key;

            if (Mode == CipherMode.CBC)
            {
                IV = iv;
            }

            return new TwofishEncryption(this.KeySize, ref this.KeyValue, ref this.IVValue, this.ModeValue, TwofishBase.EncryptionDirection.Encrypting);
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            Key = key;

            if (Mode == CipherMode.CBC)
            {
                IV = iv;
            }

            return new TwofishEncryption(this.KeySize, ref this.KeyValue, ref this.IVValue, this.ModeValue, TwofishBase.EncryptionDirection.Decrypting);
        }

        public override void GenerateIV()
        {
            // 16 bytes matches the 128-bit block size.
            byte[] iv = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }
            this.IV = iv;
        }

        public override void GenerateKey()
        {
            // Key length follows the current KeySize, e.g. 256 bits gives 32 random bytes.
            byte[] key = new byte[this.KeySize / 8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            this.Key = key;
        }

        /// <summary>
        /// Only the setter is overridden; any mode other than CBC or ECB throws
        /// CryptographicException and leaves the previous mode in place.
        /// </summary>
        public override CipherMode Mode
        {
            set
            {
                switch (value)
                {
                    case CipherMode.CBC:
                    case CipherMode.ECB:
                        this.ModeValue = value;
                        break;
                    default:
                        throw new CryptographicException("Specified CipherMode is not supported.");
                }
            }
        }
    }
}

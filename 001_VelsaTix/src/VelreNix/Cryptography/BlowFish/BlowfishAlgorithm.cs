/*
 * Exposes Blowfish through SymmetricAlgorithm: the base keeps Key, IV, Mode and Padding, and each
 * CreateEncryptor or CreateDecryptor builds a fresh engine in a BlockCipherTransform with the
 * current Mode and Padding, so a Mode other than ECB or CBC fails there.
 */
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;

namespace VelreNix.Cryptography.BlowFish
{
    /// <summary>
    /// Blowfish as a SymmetricAlgorithm: 64-bit blocks, keys of 32 to 448 bits, ECB or CBC.
    /// The cipher itself is BouncyCastle's.
    /// </summary>
    public sealed class BlowfishAlgorithm : SymmetricAlgorithm
    {
        public BlowfishAlgorithm()
        {
            // Key sizes run from 32 to 448 bits in steps of 8; the default of 128 bits makes
            // GenerateKey give 16 bytes.
            LegalKeySizesValue = new[] { new KeySizes(32, 448, 8) };
            LegalBlockSizesValue = new[] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.PKCS7;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new BlockCipherTransform(new BlowfishEngine(), Mode, rgbKey, rgbIV, true, Padding);
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new BlockCipherTransform(new BlowfishEngine(), Mode, rgbKey, rgbIV, false, Padding);
        }

        public override void GenerateKey()
        {
            KeyValue = new byte[KeySizeValue / 8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(KeyValue);
        }

        public override void GenerateIV()
        {
            // One 8-byte block, the IV length that CBC reads.
            IVValue = new byte[BlockSizeValue / 8];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(IVValue);
        }
    }
}

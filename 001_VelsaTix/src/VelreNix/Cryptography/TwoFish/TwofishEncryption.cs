using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;

namespace VelreNix.Cryptography.TwoFish
{
    /// <summary>
    /// What the Twofish transforms share: the direction they work in.
    /// </summary>
    public class TwofishBase
    {
        public enum EncryptionDirection
        {
            Encrypting,
            Decrypting
        }
    }

    /// <summary>
    /// The Twofish block transform that the Twofish algorithm hands to CryptoStream: 128-bit
    /// blocks, ECB or CBC, the last block filled with zeros. The cipher itself is BouncyCastle's.
    /// </summary>
    public sealed class TwofishEncryption : TwofishBase, ICryptoTransform
    {
        private readonly ICryptoTransform _transform;

        public TwofishEncryption(int keyLen, ref byte[] key, ref byte[] iv, CipherMode cMode, EncryptionDirection direction)
        {
            byte[] usedKey = new byte[keyLen / 8];
            System.Array.Copy(key, usedKey, System.Math.Min(key.Length, usedKey.Length));
            _transform = new BlockCipherTransform(new TwofishEngine(), cMode, usedKey, iv,
                                                  direction == EncryptionDirection.Encrypting, PaddingMode.Zeros);
        }

        public int InputBlockSize { get { return _transform.InputBlockSize; } }
        public int OutputBlockSize { get { return _transform.OutputBlockSize; } }
        public bool CanTransformMultipleBlocks { get { return _transform.CanTransformMultipleBlocks; } }
        public bool CanReuseTransform { get { return _transform.CanReuseTransform; } }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            return _transform.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            return _transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
        }

        public void Dispose()
        {
            _transform.Dispose();
        }
    }
}

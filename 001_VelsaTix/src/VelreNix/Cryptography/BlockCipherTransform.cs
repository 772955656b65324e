/*
 * Adapts a BouncyCastle block cipher to ICryptoTransform, so that CryptoStream can drive it. The
 * constructor sets the cipher up once for one direction: ECB uses the raw engine, and CBC wraps
 * the engine and gives it the IV. TransformBlock passes whole blocks through the cipher, and
 * TransformFinalBlock adds the padding or checks and removes it. Both methods share the cipher's
 * chaining state and, when decrypting PKCS7, one held-back block, so calls must come in data order
 * with TransformFinalBlock last.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace VelreNix.Cryptography
{
    /// <summary>
    /// An ICryptoTransform over a block cipher of BouncyCastle, in ECB or CBC mode, with PKCS7,
    /// zero or no padding, so that CryptoStream can drive the ciphers that .NET lacks.
    /// </summary>
    internal sealed class BlockCipherTransform : ICryptoTransform
    {
        private readonly IBlockCipher _cipher;
        private readonly bool _encrypt;
        private readonly PaddingMode _padding;
        private readonly int _size;
        /// <summary>
        /// The last decrypted block of the previous TransformBlock, or null. It is set only for
        /// PKCS7 decryption, and is written out either by the next TransformBlock or in the result
        /// of TransformFinalBlock.
        /// </summary>
        private byte[] _held;

        public BlockCipherTransform(IBlockCipher engine, CipherMode mode, byte[] key, byte[] iv, bool encrypt, PaddingMode padding)
        {
            if (mode != CipherMode.CBC && mode != CipherMode.ECB)
                throw new CryptographicException("Specified CipherMode is not supported.");
            _cipher = mode == CipherMode.CBC ? new CbcBlockCipher(engine) : engine;
            ICipherParameters parameters = new KeyParameter(key);
            if (mode == CipherMode.CBC)
                parameters = new ParametersWithIV(parameters, iv, 0, engine.GetBlockSize());
            _cipher.Init(encrypt, parameters);
            _encrypt = encrypt;
            _padding = padding;
            _size = _cipher.GetBlockSize();
        }

        public int InputBlockSize { get { return _size; } }
        public int OutputBlockSize { get { return _size; } }
        public bool CanTransformMultipleBlocks { get { return true; } }
        public bool CanReuseTransform { get { return false; } }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            int written = 0;
            // A PKCS7 decryption keeps its last block back until it knows whether it is the final one.
            bool holdLast = !_encrypt && _padding == PaddingMode.PKCS7;
            // With 8-byte blocks, a first call with 24 bytes returns 16 and holds the third block.
            // A next call with 16 bytes writes the held block and the first new one (16 bytes) and
            // holds the second.
            if (holdLast && _held != null)
            {
                Buffer.BlockCopy(_held, 0, outputBuffer, outputOffset, _size);
                written += _size;
                _held = null;
            }
            for (int i = 0; i + _size <= inputCount; i += _size)
            {
                if (holdLast && i + _size == inputCount)
                {
                    _held = new byte[_size];
                    _cipher.ProcessBlock(inputBuffer, inputOffset + i, _held, 0);
                }
                else
                {
                    _cipher.ProcessBlock(inputBuffer, inputOffset + i, outputBuffer, outputOffset + written);
                    written += _size;
                }
            }
            return written;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            byte[] data;
            if (_encrypt)
            {
                int pad = 0;
                // PKCS7 always adds 1 to a full block: with 8-byte blocks, 13 bytes get three
                // bytes of value 3, and 16 bytes get a whole block of 8s.
                if (_padding == PaddingMode.PKCS7)
                    pad = _size - inputCount % _size;
                else if (inputCount % _size != 0)
                {
                    // A partial last block: None refuses it, and any other mode fills it up with
                    // the zeros the new array already holds.
                    if (_padding == PaddingMode.None)
                        throw new CryptographicException("The data is not a whole number of blocks.");
                    pad = _size - inputCount % _size;
                }
                data = new byte[inputCount + pad];
                Buffer.BlockCopy(inputBuffer, inputOffset, data, 0, inputCount);
                if (_padding == PaddingMode.PKCS7)
                    for (int i = inputCount; i < data.Length; i++)
                        data[i] = (byte)pad;
                for (int i = 0; i < data.Length; i += _size)
                    _cipher.ProcessBlock(data, i, data, i);
                return data;
            }

            if (inputCount % _size != 0)
                throw new CryptographicException("The data to decrypt is not a whole number of blocks.");
            int heldLength = _held == null ? 0 : _size;
            data = new byte[heldLength + inputCount];
            if (_held != null)
                Buffer.BlockCopy(_held, 0, data, 0, _size);
            _held = null;
            for (int i = 0; i < inputCount; i += _size)
                _cipher.ProcessBlock(inputBuffer, inputOffset + i, data, heldLength + i);
            // Zeros and None come back as decrypted, trailing zeros included; nothing held and
            // nothing given returns an empty array.
            if (_padding != PaddingMode.PKCS7 || data.Length == 0)
                return data;
            // The last byte n must be from 1 to the block size, and the last n bytes must all
            // equal n; for example, data ending 03 03 03 loses those three bytes.
            int n = data[data.Length - 1];
            if (n < 1 || n > _size)
                throw new CryptographicException("Padding is invalid and cannot be removed.");
            for (int i = data.Length - n; i < data.Length; i++)
                if (data[i] != n)
                    throw new CryptographicException("Padding is invalid and cannot be removed.");
            byte[] result = new byte[data.Length - n];
            Buffer.BlockCopy(data, 0, result, 0, result.Length);
            return result;
        }

        public void Dispose()
        {
        }
    }
}

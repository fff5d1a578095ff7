using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ECOPES.Engine.Encryption
{
    public partial class EncryptionEngine
    {
        #region Random

        /// <summary>
        /// Generate a sequence of random <see cref="byte"/> for salt, password and initial vector
        /// </summary>
        /// <param name="size">Size of output sequence</param>
        /// <param name="randomBytes">Sequence generated</param>
        public static void GenerateRandomBytes(int size, out byte[] randomBytes)
        {
            // The array length equals size; a size of zero gives an empty array.
            randomBytes = new byte[size];
            using (RandomNumberGenerator provider = RandomNumberGenerator.Create())
            {
                provider.GetBytes(randomBytes);
            }
        }

        #endregion

        #region Hash

        /// <summary>
        /// Hash a plain <see cref="byte"/> sequence with random salt to prevent rainbow table
        /// </summary>
        /// <param name="password">Plain <see cref="byte"/> sequence to be hashed</param>
        /// <param name="salt">Salt used in PRNG</param>
        /// <param name="iteration">Number of hashing loops</param>
        /// <param name="bitLength">Bit length of encrypted output</param>
        /// <param name="cipher">Encrypted output</param>
        public static void HashPassword(byte[] password, byte[] salt, int iteration, int bitLength, out byte[] cipher)
        {
            // PBKDF2 with SHA-512; the same password, salt and iteration count always give the
            // same bytes.
            using (Rfc2898DeriveBytes rfc2898 = new Rfc2898DeriveBytes(password, salt, iteration, HashAlgorithmName.SHA512))
            {
                // bitLength is in bits, so 256 gives 32 bytes; values not divisible by 8 are cut
                // down.
                cipher = rfc2898.GetBytes(bitLength / 8);
            }
        }

        #endregion

        #region HMAC

        /// <summary>
        /// Generate <see cref="HMACSHA512"/>
        /// </summary>
        /// <param name="plain">Message</param>
        /// <param name="key">Key</param>
        /// <returns><see cref="byte"/> sequence to be verified</returns>
        public static byte[] HMAC(byte[] plain, byte[] key)
        {
            // Any key length is accepted; longer keys are hashed down by HMAC itself.
            using (HMACSHA512 hmac = new HMACSHA512(key))
            {
                // The output is always 64 bytes.
                return hmac.ComputeHash(plain);
            }
        }

        #endregion

        #region RSA

        /// <summary>
        /// Genenrate RSA key pair
        /// </summary>
        /// <param name="publicKey">A <see cref="byte"/> sequence of public key</param>
        /// <param name="privateKey">A <see cref="byte"/> sequence of private key</param>
        /// <param name="bitLength">Bit length of RSA</param>
        public static void GenerateRsaKeyPair(out byte[] publicKey, out byte[] privateKey, int bitLength = 0)
        {
            // Plaintext export must be allowed, or the Export calls below would throw.
            CngKeyCreationParameters parameters = new CngKeyCreationParameters
            {
                ExportPolicy = CngExportPolicies.AllowPlaintextExport
            };
            // Zero keeps the provider's default key length.
            if (bitLength != 0)
            {
                // The CNG "Length" property takes the bit count as little-endian int bytes.
                parameters.Parameters.Add(new CngProperty("Length", BitConverter.GetBytes(bitLength), CngPropertyOptions.None));
            }

            using (CngKey key = CngKey.Create(CngAlgorithm.Rsa, null, parameters))
            {
                publicKey = key.Export(CngKeyBlobFormat.GenericPublicBlob);
                privateKey = key.Export(CngKeyBlobFormat.GenericPrivateBlob);
            }
        }

        /// <summary>
        /// Extract public key from a private one
        /// </summary>
        /// <param name="privateKey">A <see cref="byte"/> sequence of private key</param>
        /// <returns>A <see cref="byte"/> sequence of public key</returns>
        public static byte[] ExtractPublicKey(byte[] privateKey)
        {
            using (CngKey key = CngKey.Import(privateKey, CngKeyBlobFormat.GenericPrivateBlob))
            {
                return key.Export(CngKeyBlobFormat.GenericPublicBlob);
            }
        }

        /// <summary>
        /// Encrypt a plain text using RSA public key
        /// </summary>
        /// <param name="plain">A <see cref="byte"/> sequence of plain text</param>
        /// <param name="publicKey">A <see cref="byte"/> sequence of public key</param>
        /// <returns>A <see cref="byte"/> sequence of cipher</returns>
        /// <exception cref="CryptographicException">Data to be encrypted is too long</exception>
        public static byte[] RsaEncrypt(byte[] plain, byte[] publicKey)
        {
            // The key must be a generic public blob, as produced by GenerateRsaKeyPair or
            // ExtractPublicKey.
            using (CngKey key = CngKey.Import(publicKey, CngKeyBlobFormat.GenericPublicBlob))
            using (RSACng rsa = new RSACng(key))
            {
                // OAEP with SHA-384 limits the plain text to key bytes minus 98, so 414 bytes for
                // a 4096-bit key.
                return rsa.Encrypt(plain, RSAEncryptionPadding.OaepSHA384);
            }
        }

        /// <summary>
        /// Decrypt a cipher using RSA private key
        /// </summary>
        /// <param name="cipher">A <see cref="byte"/> sequence of cipher</param>
        /// <param name="privateKey">A <see cref="byte"/> sequence of private key</param>
        /// <param name="plain">A <see cref="byte"/> sequence of plain text</param>
        /// <exception cref="CryptographicException">Data to be decrypted is invalid</exception>
        public static void RsaDecrypt(byte[] cipher, byte[] privateKey, out byte[] plain)
        {
            using (CngKey key = CngKey.Import(privateKey, CngKeyBlobFormat.GenericPrivateBlob))
            {
                using (RSACng rsa = new RSACng(key))
                {
                    // The padding must match RsaEncrypt, or decryption throws.
                    plain = rsa.Decrypt(cipher, RSAEncryptionPadding.OaepSHA384);
                }
            }
        }

        #endregion

        #region AES

        /// <summary>
        /// Encrypt a plain text using symmetric encryption with a <see cref="byte"/> sequence key
        /// </summary>
        /// <param name="plain">Plain text</param>
        /// <param name="encryptionKey">Key used in Rijndael algorithm</param>
        /// <param name="initialVector"><see cref="byte"/> sequence used to initialize Rijndael algorithm</param>
        /// <returns>A <see cref="byte"/> array that contains encrypted sequence</returns>
        public static byte[] AesEncrypt(byte[] plain, byte[] encryptionKey, byte[] initialVector)
        {
            // Uses the default CBC mode with PKCS7 padding; the key and IV sizes must be valid for
            // AES.
            using (AesCng alg = new AesCng())
            {
                ICryptoTransform encryptor = alg.CreateEncryptor(encryptionKey, initialVector);
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (CryptoStream cryStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the CryptoStream flushes the final padded block before the
                        // buffer is read.
                        cryStream.Write(plain, 0, plain.Length);
                    }
                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Decrypt a cipher using symmetric decryption with a <see cref="byte"/> sequence key
        /// </summary>
        /// <param name="cipher">Cipher text</param>
        /// <param name="encryptionKey">Key used in Rijndael algorithm</param>
        /// <param name="initialVector"><see cref="byte"/> sequence used to initialize Rijndael algorithm</param>
        /// <param name="plain">A <see cref="byte"/> array that contains decrypted sequence</param>
        /// <exception cref="CryptographicException">Cipher is incorrect</exception>
        public static void AesDecrypt(byte[] cipher, byte[] encryptionKey, byte[] initialVector, out byte[] plain)
        {
            // The buffer is sized to the cipher and cut to the bytes read, so the padding leaves
            // no trailing zero bytes.
            plain = new byte[cipher.Length];
            int total = 0;

            using (AesCng alg = new AesCng())
            {
                ICryptoTransform decryptor = alg.CreateDecryptor(encryptionKey, initialVector);

                using (MemoryStream memStream = new MemoryStream(cipher))
                {
                    using (CryptoStream cryStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                    {
                        // Reads until the stream ends, since one Read may return fewer bytes.
                        int read;
                        while ((read = cryStream.Read(plain, total, plain.Length - total)) > 0) total += read;
                    }
                }
            }
            Array.Resize(ref plain, total);
        }

        #endregion
    }
}

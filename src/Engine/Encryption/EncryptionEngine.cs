/*
 * Size constants for salts, initial vectors, AES and HMAC keys, and the base and step of RSA key
 * lengths.
 */
namespace ECOPES.Engine.Encryption
{
    public partial class EncryptionEngine
    {
        public const int SALT_SIZE = 32;
        public const int INITIAL_VECTOR_SIZE = 16;
        public const int AES_KEY_SIZE = 32;

        public const int HMAC_KEY_SIZE = 128;

        public const int RSA_LENGTH_BASE = 4096;
        public const int RSA_LENGTH_STEP = 64;
    }
}

/*
 * Encrypts and decrypts entity byte-array properties with AES through reflection, one property per
 * name listed in the type's StructureAttribute. Each entity keeps one aesInitialVector array of
 * consecutive 16-byte IVs, where slice i belongs to the i-th listed property, so that list order
 * must stay fixed for stored data to decrypt. The matching plaintext property on a record has the
 * entity name minus its last four characters. TransformEncryption moves a single-property entity
 * from an RSA companion cipher to AES, and Shorten cuts keys to 32 bytes.
 */
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using System;
using System.Reflection;
using System.Text;

namespace ECOPES.Model.Extension
{
    public static class EncryptionExtension
    {
        private const int IV_SIZE = 16;
        private const int AES_KEY_SIZE = 32;

        public static Entity EncryptFrom<Entity, Raw>(this Entity entity, Raw raw, byte[] key)//新生成的iv直接上到原属性的aesIv，避免输入空字串反解
        {
            // A random IV slice is drawn for every listed property up front; for example, three
            // properties give 48 bytes, and property 1 uses bytes 16 to 31.
            var propertyNames = EncryptionExtension.GetStructurePropertyNames<Entity>();

            EncryptionEngine.GenerateRandomBytes(IV_SIZE * propertyNames.Length, out byte[] iv);
            var recordType = typeof(Raw);
            var entityType = typeof(Entity);
            var oldIv = (byte[])entityType.GetProperty("aesInitialVector").GetValue(entity);
            // If no slot ends up holding a non-empty cipher, the IV property is set to an empty
            // array rather than the random bytes.
            bool hasEncryption = false;
            for (int i = 0; i < propertyNames.Length; i++)
            {
                var propertyName = propertyNames[i];
                var value = (string)recordType.GetProperty(propertyName.Original()).GetValue(raw);
                // A null value leaves the entity property untouched, so a reused entity keeps its
                // old cipher, and its old IV slice goes into the new IV array with it.
                if (value == null)
                {
                    var oldCipher = (byte[])entityType.GetProperty(propertyName).GetValue(entity);
                    if (oldCipher != null && oldCipher.Length > 0)
                    {
                        Array.Copy(oldIv, i * IV_SIZE, iv, i * IV_SIZE, IV_SIZE);
                        hasEncryption = true;
                    }
                    continue;
                }
                // An empty string is stored as a zero-length cipher without encryption, and both
                // decrypt methods map that back to an empty value without reading its IV slice.
                if (value == "") entityType.GetProperty(propertyName).SetValue(entity, new byte[0]);
                else
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    var _iv = new byte[IV_SIZE];
                    Array.Copy(iv, i * IV_SIZE, _iv, 0, IV_SIZE);
                    var cipher = EncryptionEngine.AesEncrypt(plain, key, _iv);
                    entityType.GetProperty(propertyName).SetValue(entity, cipher);
                    hasEncryption = true;
                }
            }
            entityType.GetProperty("aesInitialVector").SetValue(entity, hasEncryption ? iv : new byte[0]);
            return entity;
        }

        /// <summary>
        /// Encrypts raw bytes into one property. A null propertyName means the type's only listed
        /// property. A missing IV or cipher property throws ArgumentNullException.
        /// </summary>
        public static Entity EncryptFromProperty<Entity>(this Entity entity, byte[] plain, byte[] key, string propertyName = null)
        {
            propertyName = propertyName ?? GetDefaultPropertyName<Entity>();
            var ivProperty = typeof(Entity).GetProperty("aesInitialVector");
            var cipherProperty = typeof(Entity).GetProperty(propertyName);
            if (ivProperty == null || cipherProperty == null) throw new ArgumentNullException($"Incomplete Entity {typeof(Entity).Name} property.");

            // Empty input writes a zero-length cipher and returns before the IV array is touched.
            if (plain.Length == 0) { cipherProperty.SetValue(entity, new byte[0]); return entity; }

            // Only the property's own IV slice is renewed, so the other properties stay
            // decryptable.
            var propertyNames = GetStructurePropertyNames<Entity>();
            // A name absent from the attribute list gives -1 from IndexOf, which is clamped to
            // slot 0.
            var ivIndex = Math.Max(Array.IndexOf(propertyNames, propertyName), 0);
            var ivs = new byte[IV_SIZE * propertyNames.Length];
            var oldIvs = (byte[])ivProperty.GetValue(entity);
            // The old IVs are copied into a buffer sized for the current property list. They are
            // truncated if longer, and zero-padded if shorter or missing.
            if (oldIvs != null) Array.Copy(oldIvs, ivs, Math.Min(oldIvs.Length, ivs.Length));
            EncryptionEngine.GenerateRandomBytes(IV_SIZE, out byte[] iv);
            var cipher = EncryptionEngine.AesEncrypt(plain, key, iv);
            Array.Copy(iv, 0, ivs, ivIndex * IV_SIZE, IV_SIZE);
            ivProperty.SetValue(entity, ivs);
            cipherProperty.SetValue(entity, cipher);
            return entity;
        }

        /// <summary>
        /// Fills the record's strings from the entity's ciphers. A null cipher leaves the record
        /// property as it was.
        /// </summary>
        public static Raw DecryptFrom<Raw, Entity>(this Raw raw, Entity entity, byte[] key)
        {
            var propertyNames = EncryptionExtension.GetStructurePropertyNames<Entity>();
            var iv = (byte[])typeof(Entity).GetProperty("aesInitialVector").GetValue(entity);
            for (int i = 0; i < propertyNames.Length; i++)
            {
                var propertyName = propertyNames[i];
                var cipher = (byte[])typeof(Entity).GetProperty(propertyName).GetValue(entity);
                if (cipher == null) continue;
                if (cipher.Length == 0) typeof(Raw).GetProperty(propertyName.Original()).SetValue(raw, "");
                else
                {
                    var _iv = new byte[IV_SIZE];
                    Array.Copy(iv, i * IV_SIZE, _iv, 0, IV_SIZE);
                    EncryptionEngine.AesDecrypt(cipher, key, _iv, out byte[] plain);
                    typeof(Raw).GetProperty(propertyName.Original()).SetValue(raw, plain.AsString());
                }
            }
            return raw;
        }

        public static void DecryptProperty<Entity>(this Entity entity, string propertyName, byte[] key, out byte[] plain)
        {
            int ivIndex;
            // With no name, the type must list exactly one property and slot 0 is used. A given
            // name must appear in the list, or ArgumentException is thrown.
            if (propertyName == null) { propertyName = GetDefaultPropertyName<Entity>(); ivIndex = 0; }
            else
            {
                ivIndex = Array.IndexOf(GetStructurePropertyNames<Entity>(), propertyName);
                if (ivIndex == -1) throw new ArgumentException($"Entity {typeof(Entity).Name} does not have {propertyName} property.");
            }
            var cipher = (byte[])typeof(Entity).GetProperty(propertyName).GetValue(entity);
            // Null and empty ciphers come back as null and an empty array without reading the IV
            // array.
            if (cipher == null) { plain = null; return; }
            if (cipher.Length == 0) { plain = new byte[0]; return; }
            var aesInitialVector = (byte[])typeof(Entity).GetProperty("aesInitialVector").GetValue(entity);
            var iv = new byte[IV_SIZE];
            Array.Copy(aesInitialVector, ivIndex * IV_SIZE, iv, 0, IV_SIZE);
            EncryptionEngine.AesDecrypt(cipher, key, iv, out plain);
        }

        /// <summary>
        /// Returns whether the entity changed. Without an RSA cipher, it only decrypts with AES and
        /// returns false. If AES decryption succeeds, the RSA cipher is cleared. If it throws
        /// CryptographicException, or there is no AES cipher, the RSA cipher is decrypted and the
        /// result is re-encrypted with AES under a new IV.
        /// </summary>
        public static bool TransformEncryption<Entity>(this Entity entity, byte[] aesKey, byte[] rsaPrivateKey, out byte[] plain) where Entity : class, new()
        {
            var defaultPropertyName = GetDefaultPropertyName<Entity>();
            var cipherProperty = typeof(Entity).GetProperty(defaultPropertyName);
            var rsaCipherProperty = typeof(Entity).GetProperty(defaultPropertyName.Original() + "_rsa");
            var cipher = (byte[])cipherProperty.GetValue(entity);
            var rsaCipher = (byte[])rsaCipherProperty.GetValue(entity);
            if (rsaCipher == null) { entity.DecryptProperty(defaultPropertyName, aesKey, out plain); return false; }
            if (cipher != null)
            {
                try
                {
                    entity.DecryptProperty(defaultPropertyName, aesKey, out plain);
                    rsaCipherProperty.SetValue(entity, null); return true;
                }
                catch (System.Security.Cryptography.CryptographicException) { }
            }
            EncryptionEngine.RsaDecrypt(rsaCipher, rsaPrivateKey, out plain);

            entity.EncryptFromProperty(plain, aesKey, defaultPropertyName);
            return true;
        }

        /// <summary>
        /// Returns the same array when it already has the target length. Otherwise it copies the
        /// first length bytes (for example, 64 down to 32) and zeroes the whole original, which
        /// other holders of that array then see. An origin shorter than length makes Array.Copy
        /// throw.
        /// </summary>
        public static void Shorten(this byte[] origin, out byte[] fresh, int length = AES_KEY_SIZE)
        {
            if (origin.Length == length) { fresh = origin; return; }
            var newBytes = new byte[length];
            Array.Copy(origin, newBytes, length);
            Array.Clear(origin, 0, origin.Length);
            fresh = newBytes;
        }

        /// <summary>
        /// Trailing NUL characters are stripped so zero bytes at the end of a decrypted buffer do
        /// not reach the string.
        /// </summary>
        public static string AsString(this byte[] plain) => Encoding.UTF8.GetString(plain).TrimEnd('\0');

        /// <summary>
        /// Only an attribute declared directly on the type counts, not an inherited one.
        /// </summary>
        public static string[] GetStructurePropertyNames<Entity>() =>
            ((StructureAttribute)Attribute.GetCustomAttribute(typeof(Entity), typeof(StructureAttribute), false))?.propertyNames
                ?? throw new ArgumentNullException($"No `StructureAttribute` for Entity {typeof(Entity).Name}.");

        private static string GetDefaultPropertyName<Entity>()
        {
            var names = GetStructurePropertyNames<Entity>();
            if (names.Length != 1) throw new ArgumentException($"Multiple `propertyNames` found in Entity {typeof(Entity).Name}.");
            return names[0];
        }

        /// <summary>
        /// Drops the last four characters; a name shorter than four characters throws.
        /// </summary>
        private static string Original(this string propertyName) => propertyName[0..^4];
    }
}

/*
 * Bulk and single-entity decryption built on EncryptionExtension, turning any decryption failure
 * into a null result, plus an obsolete builder of an update statement.
 */
using ECOPES.Entity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ECOPES.Model.Extension
{
    public static class ModelExtension
    {
        public static Record[] DecryptAll<Entity, Record, TKey>(this IList<Entity> entitys, byte[] exactKey, Record[] results, string[] otherPropertyNames, Func<Record, TKey> order = null) where Record : class, new()
        {
            var records = new ConcurrentBag<Record>();
            bool hasDecryptionError = false;
            // Entities are decrypted in parallel. The shared flag is only ever set to true, so one
            // failure makes the whole call return null.
            Parallel.ForEach(entitys, (entity) =>
            {
                Record record;
                record = entity.DecryptOne(new Record(), exactKey, otherPropertyNames);
                if (record == null) { hasDecryptionError = true; return; }
                else records.Add(record);
            });

            if (hasDecryptionError) return null;

            // Without an order function, the array follows the ConcurrentBag's enumeration order,
            // not the input list order.
            var sortedResult = order == null ? records.ToArray() : records.OrderBy(order).ToArray();
            return results = sortedResult;
        }

        public static Record DecryptOne<Entity, Record>(this Entity entity, Record record, byte[] exactKey, string[] otherPropertyNames) where Record : class, new()
        {
            // The property copy runs outside the try, so only failures inside DecryptFrom become
            // null.
            record = entity.CopyPropertiesTo(record, otherPropertyNames);
            try
            {
                return record.DecryptFrom(entity, exactKey);
            }
            catch { return null; }
        }

        public static string DecryptOne<Entity>(this Entity entity, byte[] exactKey, string propertyName = null)
        {
            byte[] plain;
            try
            {
                entity.DecryptProperty(propertyName, exactKey, out plain);
            }
            catch { return null; }
            // A null cipher yields an empty string. Any exception, such as a missing property or a
            // bad key, yields null.
            return plain?.AsString() ?? "";
        }

        [Obsolete]
        public static (string sql, object[] parameters) EncryptForUpdate<Entity, Record>(this Record record, Entity entity, byte[] exactKey)
        {
            entity.EncryptFrom(record, exactKey);

            var propertyNames = EncryptionExtension.GetStructurePropertyNames<Entity>();
            int length = propertyNames.Length;
            var type = typeof(Entity);

            // Slot 0 holds the IV array and slots 1 to n hold the ciphers in attribute order. For
            // properties a and b and id 5, the text is " SET {aesInitialVector: @0, a: @1, b: @2}
            // WHERE $._id = 5".
            var assignments = new string[length + 1];
            var parameters = new object[length + 1];

            for (int i = 0; i < length; i++)
            {
                assignments[i + 1] = $"{propertyNames[i]}: @{i + 1}";
                parameters[i + 1] = type.GetProperty(propertyNames[i]).GetValue(entity);
            }

            assignments[0] = $"aesInitialVector: @0";
            parameters[0] = type.GetProperty("aesInitialVector").GetValue(entity);
            var _id = (int)type.GetProperty("id").GetValue(entity);
            return ($" SET {{{string.Join(", ", assignments)}}} WHERE $._id = {_id}", parameters);
        }
    }
}

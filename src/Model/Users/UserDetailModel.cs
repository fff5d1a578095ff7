using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Record.Users;
using ECOPES.Repository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECOPES.Record;

namespace ECOPES.Model.Users
{
    /// <summary>
    /// Holds encrypted user detail rows and decrypts them into full records or name-only briefs.
    /// </summary>
    public class UserDetailModel : IBaseModel<UserDetail, UserDetailModel>
    {
        public UserDetail[] data { get; private set; } = null;

        public UserDetail datum => data.Single();

        public static Command UpsertCommand(UserDetail[] userDetails, User user = null)
            => new(Manipulations.Upsert<UserDetail>, "", UseId(userDetails, user));

        public static Command SelectCommand(int id, bool everyone = false)
            => Command.Create(Manipulations.Find<UserDetail>, SupervisorModel.IsCoach(id) || !everyone ? $" $._id = {id} " : null);

        public static Command DeleteCommand(int id)
            => Command.Create(Manipulations.Delete<UserDetail>, $" $._id = {id} ");

        private static Lazy<IEnumerable<object>> UseId(UserDetail[] userDetails, User user = null)
            => new(() =>
            {
                if (user != null)
                    Array.ForEach(userDetails, d => d.id = user.id);
                return userDetails;
            });


        public UserDetail GenerateSingle(UserDetailRecord userDetailRecord, byte[] userDetailKey)
        {
            if (userDetailKey == null)
                throw new ArgumentNullException("`userDetailKey` must not be null!");
            var userDetail = new UserDetail { id = userDetailRecord.id }.EncryptFrom(userDetailRecord, userDetailKey);
            data = new[] { userDetail };
            return userDetail;
        }

        /// <summary>
        /// Decrypts the single UserDetail with <paramref name="exactKey"/>.
        /// </summary>
        /// <returns>Only decrypted fields are set. `null` if failed to decrypt.</returns>
        public UserDetailRecord RetrieveSingle(byte[] exactKey)
        {
            var userDetail = data.Single();
            try
            {
                return new UserDetailRecord().DecryptFrom(userDetail, exactKey);
            }
            catch
            {
                // Any decryption failure is turned into null.
                return null;
            }
        }

        /// <summary>
        /// Get a dict of `UserBrief` with the corresponding userId as the key from `this`' data.
        /// After retrieval, the PK (userId) of `this`' data becomes the PK of `dict`.
        /// </summary>
        /// <returns>`Null` if failed to decrypt.</returns>
        /// <exception cref="InvalidOperationException"/>
        public Dictionary<int, UserBrief> RetrieveBriefs(int selfId)
        {
            var dict = RetrieveBriefs();
            if (dict == null) return null;
            // The caller's own brief moves to key 0. A missing selfId throws KeyNotFoundException.
            var selfBrief = dict[selfId];
            dict.Remove(selfId);
            dict[0] = selfBrief;
            return dict;
        }

        /// <summary>
        /// Get a dict of `UserBrief` with the corresponding userId as the key from `this`' data.
        /// After retrieval, the PK (userId) of `this`' data becomes the PK of `dict`.
        /// </summary>
        /// <returns>`Null` if failed to decrypt.</returns>
        /// <exception cref="InvalidOperationException"/>
        private Dictionary<int, UserBrief> RetrieveBriefs()
        {
            if (data?.Length is not (int count and > 0))
                throw new InvalidOperationException("Supply data in `UserDetailModel` first!");
            // Replaces the session NAME keys with 32-byte versions before decrypting. Calling this
            // again shortens keys that are already shortened.
            PrepareExactKeys();
            if (count == 1)
            {
                var id = data[0].id;
                var userDetailExactKey = Session.userKeys[(id, UserDetail.KEY_SEQUENCE)];
                var decName = data[0].DecryptOne(userDetailExactKey, nameof(UserDetail.name_aes));
                return decName == null
                    ? null
                    : new Dictionary<int, UserBrief>
                    {
                        [id] = new()
                        {
                            id = id,
                            name = decName,
                        }
                    };
            }
            else
            {
                var userBriefs = new ConcurrentBag<UserBrief>();
                bool hasDecryptionError = false;
                // One failed name makes the whole result null instead of returning a partial
                // dictionary.
                Parallel.ForEach(data, (userDetail) =>
                {
                    var userDetailExactKey = Session.userKeys[(userDetail.id, UserDetail.KEY_SEQUENCE)];
                    var decName = userDetail.DecryptOne(userDetailExactKey, nameof(userDetail.name_aes));
                    if (decName == null)
                    {
                        hasDecryptionError = true;
                        return;
                    }
                    userBriefs.Add(new()
                    {
                        id = userDetail.id,
                        name = decName,
                    });
                });
                // ToDictionary throws if two rows share an id.
                return hasDecryptionError ? null : userBriefs.ToDictionary(b => b.id);
            }
        }

        /// <summary>
        /// Exact userDetail key is the original key shortened to 32 bytes.
        /// </summary>
        private void PrepareExactKeys()
        {
            foreach (UserDetail userDetail in data)
            {
                (int id, int sequence) = (userDetail.id, UserDetail.KEY_SEQUENCE);
                var fullKey = Session.userKeys[(id, sequence)];
                // Shorten is given a length of 32, e.g. a 128-byte stored key becomes the 32-byte
                // decryption key.
                fullKey.Shorten(out var shortKey, Engine.Encryption.EncryptionEngine.AES_KEY_SIZE);
                Session.userKeys[(id, sequence)] = shortKey;
            }
        }

        public UserDetailModel SupplyData(IEnumerable<object> data)
        {
            this.data = data.Cast<UserDetail>().ToArray();
            return this;
        }
    }
}

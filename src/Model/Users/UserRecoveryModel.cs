/*
 * Keeps per-user key recovery rows, each holding a user key encrypted with one public key: list
 * position 0 is the user's own key and position i belongs to SupervisorModel.SUPERVISOR_ID[i - 1].
 * Rows come from GenerateUserKeyRecoverys or from a single SupplyData call. RetrieveSupervisedKeys
 * decrypts them into userKeys, GetVerificationKeyAndRemove hands out the HMAC key, and ClearKey
 * zeroes whatever is left.
 */
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;

namespace ECOPES.Model.Users
{
    public class UserRecoveryModel : IBaseModel<UserRecovery, UserRecoveryModel>
    {
        /// <summary>
        /// Position 0 is the user's own public key and position i is the key of SUPERVISOR_ID[i -
        /// 1]. GenerateUserKeyRecoverys refuses to run until the setter has filled this.
        /// </summary>
        private ReadOnlyCollection<byte[]> _allPublicKeys;
        private readonly List<UserRecovery> _data = new();

        public byte[][] allPublicKeys
        {
            set
            {
                if (value.Length != 1 + SupervisorModel.SUPERVISOR_COUNT)
                { throw new ArgumentException("The length of `allPublicKeys` must be `SUPERVISOR_COUNT` + 1 in UserRecoveryModel!"); }
                if (value.Any(v => v == null))
                { throw new ArgumentException("All elements in `allPublicKeys` must not be null in UserRecoveryModel!"); }
                _allPublicKeys = Array.AsReadOnly(value);
            }
        }

        /// <summary>
        /// Passed as excludes, this skips every supervisor slot, so only the row for the user's own
        /// id is produced, unless that id is itself a supervisor id.
        /// </summary>
        public static HashSet<int> SELF_ONLY { get; } = [.. SupervisorModel.SUPERVISOR_ID];

        /// <summary>
        /// Also excludes id 0. With a master key, an exclude set equal to this one makes
        /// GenerateUserKeyRecoverys create a bare self row that only holds the master-key copy.
        /// </summary>
        public static HashSet<int> NO_ONE { get; } = [0, .. SupervisorModel.SUPERVISOR_ID];

        public UserRecovery[] data => _data.NonNull().ToArray();

        private const int TOTAL = 2; // Do NOT set it to 3 or higher!
        /// <summary>
        /// Rows with this sequence carry a private encryption key. RetrieveSupervisedKeys zeroes
        /// them instead of keeping them, and SelectCommand with onlyOne fetches only them.
        /// </summary>
        private const int KEY_SEQUENCE_PRIVATE_KEY = 1;

        /// <summary>
        /// Stays null until RetrieveSupervisedKeys fills it, so ClearKey and
        /// GetVerificationKeyAndRemove need that call first.
        /// </summary>
        public Dictionary<(int userId, int keySequence), byte[]> userKeys { get; private set; } = null;

        public static Command UpsertCommand(IList<UserRecovery> userRecoverys, User user = null)
            => new(Manipulations.Upsert<UserRecovery>, default, UseId(userRecoverys, user));

        public static Command UpsertCommand(UserRecovery[] userRecoverys, ProgrammeEvaluation programmeEvaluation)
            => new(Manipulations.Upsert<UserRecovery>, default, new Lazy<IEnumerable<object>>(() =>
            {
                // Runs when the Lazy is first read and adds the evaluation id to each row's
                // sequence in place, so the caller's array is changed.
                Array.ForEach(userRecoverys, r => r.sequence += programmeEvaluation.id);
                return userRecoverys;
            }));

        public static Command DeleteCommand(int userId, int? sequence)
            => Command.Create(Manipulations.Delete<UserRecovery>, $" $.userId = {userId} " + (sequence.HasValue ? $" AND $.sequence = {sequence} " : ""));

        public static Command DeleteCommand(int supervisorId, IList<UserRecovery> userRecoverys)
            => Command.Create(Manipulations.Delete<UserRecovery>, $" $.supervisorId = {supervisorId} ", null,
                new Option { fromPrevious = (resultSets, setNumber) => Verify(userRecoverys, resultSets, setNumber - 1) });

        public static Command SelectCommand(int supervisorId, bool onlyOne = false)
            => Command.Create(Manipulations.Find<UserRecovery>, $" $.supervisorId = {supervisorId} " + (onlyOne ? $" AND $.sequence = {KEY_SEQUENCE_PRIVATE_KEY} " : ""));

        private static Lazy<IEnumerable<object>> UseId(IList<UserRecovery> userRecoverys, User user = null)
            => new(() =>
            {
                if (user == null)
                    return userRecoverys;
                int id = user.id;
                foreach (var userRecovery in userRecoverys!)
                {
                    userRecovery.userId = id;
                    // A supervisorId of 0 marks the user's own row, which is pointed at the user's
                    // id.
                    userRecovery.supervisorId = userRecovery.supervisorId == 0 ? id : userRecovery.supervisorId;
                }
                return userRecoverys;
            });

        private static string Verify(IList<UserRecovery> userRecoverys, List<object[]> resultSets, int setNumber)
        {
            var outputUserRecoverys = resultSets[setNumber].Cast<UserRecovery>();
            // Keys are compared as sets of (userId, sequence, supervisorId), so duplicates and
            // order are ignored.
            var outputIdKeys = outputUserRecoverys.Select(r => (r.userId, r.sequence, r.supervisorId)).ToHashSet();
            var inputIdKeys = userRecoverys.Select(r => (r.userId, r.sequence, r.supervisorId)).ToHashSet();
            if (!outputIdKeys.SetEquals(inputIdKeys))
                throw new DataIntegrityException("Error: Must delete identical keys as pending inserting UserRecovery items.");
            return string.Empty;
        }

        /// <summary>
        /// Assigns `UserRecoverys` and return them.
        /// </summary>
        /// <param name="masterKey">
        /// A master key (if any); the self row at index 0 also gets a copy of the key encrypted with it.
        /// </param>
        public UserRecovery[] GenerateUserKeyRecoverys(int userId, int sequence, byte[] userKey, HashSet<int> excludes = null, byte[] masterKey = null)
        {
            if (_allPublicKeys == null)
                throw new InvalidOperationException("Public keys have not been provided!");

            if (userKey == null)
                throw new ArgumentNullException("`userKey` must not be null!");

            // Example with two supervisors: three slots are built. Slot 0 is encrypted with
            // _allPublicKeys[0] for the user, and slots 1 and 2 use the supervisors' keys. An
            // excluded id leaves its slot null, and the null is added to _data too.
            UserRecovery[] userRecoverys = new UserRecovery[1 + SupervisorModel.SUPERVISOR_COUNT];

            for (int i = 0; i < userRecoverys.Length; i++)
            {
                int superId = i == 0 ? userId : SupervisorModel.SUPERVISOR_ID[i - 1];
                if (excludes?.Contains(superId) == true)
                    continue;

                byte[] encryptedUserKey = EncryptionEngine.RsaEncrypt(userKey, _allPublicKeys[i]);
                userRecoverys[i] = new UserRecovery
                {
                    sequence = sequence,
                    userId = userId,
                    supervisorId = superId,
                    userKey_rsa = encryptedUserKey
                };
            }

            if (masterKey != null)
            {
                // The master-key copy is stored in slot 0. When the self slot was excluded through
                // NO_ONE, a row without an RSA copy is created to carry it.
                if (userRecoverys[0] == null && excludes.SetEquals(NO_ONE))
                    userRecoverys[0] = new()
                    {
                        sequence = sequence,
                        userId = userId,
                        supervisorId = userId
                    };
                userRecoverys[0].EncryptFromProperty(userKey, masterKey);
            }

            _data.AddRange(userRecoverys);
            return userRecoverys;
        }

        /// <returns>
        /// False if not necessary to retrieve (i.e. not for coach or admin), null if error.
        /// </returns>
        public bool? RetrievePrivateEncryptionKeyIfNeeded(int? userId, byte[] masterKey, out byte[] privateEncryptionKey)
        {
            privateEncryptionKey = null;

            var queryable = _data.AsParallel();
            // With no user id and no row holding an RSA-encrypted key, there is nothing to
            // recover, so the method returns false.
            if (!userId.HasValue)
                if (queryable.Count(r => r.userKey_rsa != null) == 0)
                    return false;
            // A null or zero id falls back to the supervisorId of a row from _data. Single throws,
            // uncaught, when zero or several rows match.
            var realUserId = userId.HasValue && userId != 0 ? userId.Value : queryable.First().supervisorId;
            var userRecovery = queryable.Where(r => r.sequence == KEY_SEQUENCE_PRIVATE_KEY && r.userId == realUserId).Single();
            try
            {
                userRecovery.DecryptProperty(default, masterKey, out privateEncryptionKey);
            }
            catch (Exception)
            {
                return null;
            }
            return true;
        }

        /// <summary>
        /// Only for coach with master key!!
        /// </summary>
        public void RemovePrivateEncryptionKeyRecovery()
        {
            // Only the user's own private-key row, where userId equals supervisorId, is dropped.
            _data.RemoveAll(r => r.sequence == KEY_SEQUENCE_PRIVATE_KEY && r.userId == r.supervisorId);
        }

        /// <summary>
        /// Gets userKey and remaining verifcationalKey.
        /// </summary>
        /// <returns>The UserRecovery items whose encryption was changed, to be saved again. Null if failed to decrypt <paramref name="rsaPrivateKey"/>.</returns>
        public List<UserRecovery> RetrieveSupervisedKeys(byte[] masterKey, byte[] rsaPrivateKey)
        {
            userKeys = new(_data.Count);
            var userRecoverys = new List<UserRecovery>();
            foreach (var userRecovery in _data!)
            {
                byte[] key = null;
                bool isRefreshed;
                try
                {
                    // A true result means the row was re-encrypted and belongs in the returned
                    // list to be saved again.
                    isRefreshed = userRecovery.TransformEncryption(masterKey, rsaPrivateKey, out key);
                }
                catch (Exception)
                {
                    // One failed row aborts the whole pass: keys already collected are zeroed and
                    // null is returned.
                    userRecoverys = null;
                    ClearKey();
                    break;
                }
                if (isRefreshed)
                    userRecoverys.Add(userRecovery);

                // Private keys are wiped at once. Other keys go into userKeys, where a repeated
                // (userId, sequence) pair makes Add throw.
                if (userRecovery.sequence == KEY_SEQUENCE_PRIVATE_KEY)
                    Array.Clear(key, 0, key.Length);
                else
                    userKeys.Add((userRecovery.userId, userRecovery.sequence), key);
            };
            return userRecoverys;
        }

        public void GetVerificationKeyAndRemove(int userId, out byte[] HMACkey)
        {
            var pair = (userId, UserVerification.KEY_SEQUENCE_HMAC);
            HMACkey = userKeys[pair];
            // Removing the entry hands the array to the caller, so a later ClearKey leaves it
            // intact. A missing pair throws KeyNotFoundException.
            userKeys.Remove(pair);
        }

        public UserRecoveryModel SupplyData(IEnumerable<object> data)
        {
            if (_data.Count > 0)
                throw new InvalidOperationException("Data has already been supplied!");
            _data.AddRange(data.Cast<UserRecovery>());
            return this;
        }

        UserRecovery IBaseModel<UserRecovery, UserRecoveryModel>.datum { get => throw new NotImplementedException("Use `data` only."); }

        public void ClearKey()
        {
            // Zeroes each array in place but leaves the entries in userKeys.
            foreach (var key in userKeys)
            {
                var bytes = key.Value;
                Array.Clear(bytes, 0, bytes.Length);
            }
        }
    }
}

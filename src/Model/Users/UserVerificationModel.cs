/*
 * Produces and checks HMAC digests that bind a user's HMAC key to each supervisor's public key,
 * and also to the user's own key when the user is a coach. It also derives an activation code from
 * the supervisors' public keys alone. allPublicKeys must be set before Generate, Verify or
 * GenerateActivationCode, and Verify also needs rows from Generate or SupplyData. Key position 0
 * is the user's own key and position i belongs to SupervisorModel.SUPERVISOR_ID[i - 1].
 */
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Record;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;

namespace ECOPES.Model.Users
{
    public class UserVerificationModel : IBaseModel<UserVerification, UserVerificationModel>
    {
        private ReadOnlyCollection<byte[]> _allPublicKeys;
        private readonly int userId;
        /// <summary>
        /// Decides whether slot 0, the user's own public key, takes part in Generate and Verify.
        /// </summary>
        private readonly bool isCoach;

        public UserVerification[] data { get; private set; } = null;

        public byte[][] allPublicKeys
        {
            set
            {
                if (value.Length != 1 + SupervisorModel.SUPERVISOR_COUNT)
                { throw new ArgumentException("The length of `allPublicKeys` must be `SUPERVISOR_COUNT` + 1 in UserVerificationModel!"); }
                if (value.Any(v => v == null))
                { throw new ArgumentException("All elements in `allPublicKeys` must not be null in UserVerificationModel!"); }
                _allPublicKeys = Array.AsReadOnly(value);
            }
        }


        private const int TOTAL = 2; // Do NOT set it to 3 or higher!
        /// <summary>
        /// Verify passes the HMAC key through Shorten with this length, and GenerateActivationCode
        /// uses it as the size of its key buffer.
        /// </summary>
        private const int KEY_LENGTH = 128;
        private const string ACTIVATION_KEY = "<ACTIVATION_KEY>";
        /// <summary>
        /// Builds a throwaway model for user 0 with the session's public keys. Only the supervisor
        /// keys affect the resulting code.
        /// </summary>
        public static string ActivationCode => new UserVerificationModel(0) { allPublicKeys = Session.allPublicKeys }.GenerateActivationCode();

        public static Command UpsertCommand(IList<UserVerification> userVerifications, User user = null)
            => new(Manipulations.Upsert<UserVerification>, "", UseId(userVerifications, user));

        public static Command DeleteCommand(int id)
            => Command.Create(Manipulations.Delete<UserVerification>, $" $.userId = {id} ");

        public static Command SelectCommand(int id)
            => Command.Create(Manipulations.Find<UserVerification>, $" $.userId = {id} ");

        private static Lazy<IEnumerable<object>> UseId(IList<UserVerification> userVerifications, User user = null)
            => new(() =>
            {
                if (user == null)
                    return userVerifications;
                int id = user.id;
                foreach (var userVerification in userVerifications!)
                {
                    userVerification.userId = id;
                    userVerification.supervisorId = userVerification.supervisorId == 0 ? id : userVerification.supervisorId;
                }
                return userVerifications;
            });

        public UserVerificationModel(int pendingUserId)
        {
            userId = pendingUserId;
            isCoach = SupervisorModel.IsCoach(pendingUserId);
        }

        /// <summary>
        /// Digests HMACkey with the supervisors' public keys, and with the user's own public key as well if it is a coach.
        /// </summary>
        /// <returns>A list of UserVerification.</returns>
        public List<UserVerification> Generate(byte[] HMACkey)
        {
            var userVerifications = new List<UserVerification>(1 + SupervisorModel.SUPERVISOR_COUNT);
            // A coach starts at slot 0 and gets 1 + SUPERVISOR_COUNT rows. Anyone else starts at
            // slot 1 and gets SUPERVISOR_COUNT rows.
            for (int i = isCoach ? 0 : 1; i < 1 + SupervisorModel.SUPERVISOR_COUNT; i++)
            {
                byte[] digest = EncryptionEngine.HMAC(_allPublicKeys[i], HMACkey);
                int superId = i == 0 ? userId : SupervisorModel.SUPERVISOR_ID[i - 1];
                userVerifications.Add(new()
                {
                    userId = userId,
                    supervisorId = superId,
                    digest = digest
                });
            }
            data = userVerifications.ToArray();
            return userVerifications;
        }

        public bool? Verify(byte[] HMACkey)
        {
            bool noData = !(data?.Length > 0);
            if (noData)
                throw new InvalidOperationException("Supply data first!");
            if (!(_allPublicKeys?.Count > 0))
                throw new InvalidOperationException("Provide public keys first!");
            HMACkey.Shorten(out HMACkey, KEY_LENGTH);
            // Rows are looked up by supervisorId. Two rows with the same supervisorId make
            // ToDictionary throw, and rows for other ids are ignored.
            var digestForEachSupervisor = data.ToDictionary(v => v.supervisorId);
            for (int i = isCoach ? 0 : 1; i < 1 + SupervisorModel.SUPERVISOR_COUNT; i++)
            {
                int superId = i == 0 ? userId : SupervisorModel.SUPERVISOR_ID[i - 1];
                // A missing row yields null and a differing digest yields false; the result is
                // true only when every expected slot matches. For example, a non-coach with two
                // supervisors has only slots 1 and 2 checked.
                if (!digestForEachSupervisor.TryGetValue(superId, out var userVerification))
                    return null;
                var digest = EncryptionEngine.HMAC(_allPublicKeys[i], HMACkey);
                if (!userVerification.digest.SequenceEqual(digest))
                    return false;
            }
            return true;
        }

        public string GenerateActivationCode()
        {
            // Skipping position 0 makes the code depend only on the concatenated supervisor keys,
            // so it is the same for every user.
            var combinedPublicKeys = _allPublicKeys.Skip(1).SelectMany(k => k).ToArray();
            byte[] activationKey = new byte[KEY_LENGTH];
            // The UTF-8 bytes of ACTIVATION_KEY fill the start of the 128-byte buffer, and the
            // remaining bytes stay zero.
            Encoding.UTF8.GetBytes(ACTIVATION_KEY).CopyTo(activationKey, 0);
            var raw = Convert.ToBase64String(EncryptionEngine.HMAC(combinedPublicKeys, activationKey));
            // Keeps the first 16 Base64 characters and swaps 1, l, /, o and O for ~, @, #, $ and
            // %.
            return raw.Substring(0, 16).Replace('1', '~').Replace('l', '@').Replace('/', '#').Replace('o', '$').Replace('O', '%');
        }

        public UserVerificationModel SupplyData(IEnumerable<object> data)
        {
            this.data = data.Cast<UserVerification>().ToArray();
            return this;
        }

        UserVerification IBaseModel<UserVerification, UserVerificationModel>.datum { get => throw new NotImplementedException("Use `data` only."); }
    }
}

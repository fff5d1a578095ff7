/*
 * Wraps a single User and builds the repository commands that write and read it. Password and
 * master-key hashes come from a per-field random salt and the stored iteration count through
 * EncryptionEngine. The salt must be created by GeneratePasswordHashAndSalt before
 * GeneratePasswordHash or VerifyPassword can run. The RSA private key is encrypted and decrypted
 * through the entity's own helpers. GetResetPasswordContext uses the session's current user to
 * build the list of accounts whose password may be reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Users;
using ECOPES.Repository;
using ECOPES.Model.Extension;
using System.Data;


namespace ECOPES.Model.Users
{
    public class UserModel : IBaseModel<User, UserModel>
    {
        public User datum { get; private set; }

        public User[] data => new User[] { datum };

        static readonly string[] PROPERTY_NAMES = { "id", "username", "role", "creationTime" };

        const int SALT_SIZE = 32;

        const int ITERATION = 210000;

        const int MASTER_KEY_BIT_LENGTH = 256;

        const int PASSWORD_BIT_LENGTH = 512;


        /// <summary>
        /// Creation times are stamped only when the lazy data is first evaluated, and the stamp
        /// overwrites creationTime on the caller's own User objects.
        /// </summary>
        public static Command UpsertCommand(User[] users) 
            => new Command(Manipulations.Upsert<User>, null, ToCurrentTime(users));


        public static Command UpdateCommand(int id, string newUsername) => Command.Create(
            Manipulations.Update<User>,
            "SET {username: @0} WHERE $._id = @1",
            new object[] { newUsername, id }
            );


        public static Command UpdateCommand(User user) => Command.Create(
            Manipulations.Update<User>,
            "SET {saltPassword: @1, saltMasterKey: @2, iteration: @3, passwordHash: @4 " +
            (user.role == Role.COACH ? ", rsaPublicKey: @5, rsaPrivateKey_aes: @6, aesInitialVector: @7" : "") + " } WHERE $._id = @0",
            new object[] { user.id, user.saltPassword, user.saltMasterKey, user.iteration, user.passwordHash, user.rsaPublicKey, user.rsaPrivateKey_aes, user.aesInitialVector }
            );


        public static Command SelectCommand(string username) => Command.Create(
            Manipulations.Find<User>,
            " $.username = @0 ", username
            );


        /// <summary>
        /// Gets a user record, or gets all user records if id is null. 
        /// </summary>
        /// <param name="id">Account id attribute.</param>
        public static Command SelectCommand(int? id) => Command.Create(
            Manipulations.Find<User>,
            id is not null ? $" $._id = {id} " : null
            );


        /// <summary>
        /// The lazy value returns the same array it stamped, not a copy.
        /// </summary>
        static Lazy<IEnumerable<object>> ToCurrentTime(User[] users)
            => new(() => { Array.ForEach(users, user => user.creationTime = DateTime.Now); return users; });


        /// <summary>
        /// Setting iteration here lets GeneratePasswordHash pass its check once a salt exists,
        /// while salts and hashes stay null.
        /// </summary>
        public static UserModel CreateNew(string username, Role role) => new UserModel
        {
            datum = new User
            {
                username = username,
                role = role,
                iteration = ITERATION
            }
        };


        public void GeneratePasswordHashAndSalt(byte[] password, bool isMasterKey, out byte[] hashed)
        {
            // A fresh salt replaces the old one for the chosen field, so any hash made with the
            // previous salt stops matching.
            EncryptionEngine.GenerateRandomBytes(SALT_SIZE, out var saltBytes);

            if (isMasterKey) datum.saltMasterKey = saltBytes;
            else datum.saltPassword = saltBytes;

            GeneratePasswordHash(password, isMasterKey, out hashed);
        }

        
        public bool VerifyPassword(byte[] password)
        {
            // Recomputes with the stored password salt and iteration count. SequenceEqual throws
            // if passwordHash was never set.
            GeneratePasswordHash(password, false, out byte[] hashedInput);

            // vulnerable to timing attack unless prerequisites are guaranteed
            return hashedInput.SequenceEqual(datum.passwordHash);
        }


        public void GeneratePasswordHash(byte[] password, bool isMasterKey, out byte[] hashed)
        {
            byte[] saltBytes = isMasterKey ? datum.saltMasterKey : datum.saltPassword;

            if (saltBytes is null || datum.iteration == 0)
            {
                throw new InvalidOperationException("Salt or iteration has not been set.");
            }

            // The master key uses 256 bits and the password hash 512, so the same password gives
            // different outputs for the two purposes.
            int bitLength = isMasterKey ? MASTER_KEY_BIT_LENGTH : PASSWORD_BIT_LENGTH;

            EncryptionEngine.HashPassword(password, saltBytes, datum.iteration, bitLength, out hashed);
        }


        public void Encrypt(byte[] privateEncryptionKey, byte[] rsaPrivateKey)
        {
            if (privateEncryptionKey is null || rsaPrivateKey is null)
            {
                throw new ArgumentNullException("`privateEncryptionKey` or `rsaPrivateKey` must not be null!");
            }

            // Validation happens here, so the entity helper receives only non-null keys.
            datum.EncryptFromProperty(rsaPrivateKey, privateEncryptionKey);
        }


        public void Decrypt(byte[] privateEncryptionKey, out byte[] rsaPrivateKey)
        {
            if (privateEncryptionKey is null)
            {
                throw new ArgumentNullException("`privateEncryptionKey` must not be null!");
            }

            datum.DecryptProperty(null, privateEncryptionKey, out rsaPrivateKey);
        }


        public void SupplementDatum(byte[] passwordHash, byte[] rsaPublicKey)
        {
            if (passwordHash is null || rsaPublicKey is null) throw new ArgumentNullException("`passwordHash` and `rsaPublicKey` must not be null!");

            datum.passwordHash = passwordHash;

            datum.rsaPublicKey = rsaPublicKey;
        }


        public (string status, string message) Retrieve(string username)
        {
            var repositoryAgent = new RepositoryAgent(new[] { SelectCommand(username) });

            var result = repositoryAgent.Execute(readOnly: true);

            if (!result.IsSuccess()) return result;

            // SingleOrDefault throws if more than one row shares the username. datum is
            // overwritten even when nothing matched.
            this.datum = (User)repositoryAgent.resultSets[0].SingleOrDefault();

            if (datum is null) return Extension.StatusExtension.ERROR;

            return result;
        }


        public void SupplementUserDetailRecord(UserDetailRecord userDetailRecord)
        {
            // Copies only the id, username, role and creationTime properties, matched by name.
            datum.CopyPropertiesTo(userDetailRecord, PROPERTY_NAMES);
        }


        public static ResetPasswordContext GetResetPasswordContext(int targetUserId, out (string, string) status)
        {
            int userId = Session.currentUserId;

            bool isSupervisor = SupervisorModel.SUPERVISOR_ID.Contains(userId);

            // A supervisor selects every user through the null filter. Anyone else selects only
            // their own row.
            var command = SelectCommand(isSupervisor ? null : userId);

            var repository = new RepositoryAgent(new[] { command });

            status = repository.Execute(readOnly: false);

            if (!status.IsSuccess()) return null;

            ResetPasswordContext result = null;

            if (isSupervisor)
            {
                var users = repository.resultSets[0].Cast<User>().ToArray().AsParallel();

                // The inner join drops users without a session brief and briefs without a user.
                // The role comes from the id, not from the stored role.
                var userDetailRecords = Session.userBriefs.Values.AsParallel()
                    .Join(users, b => b.id, u => u.id, (b, u) => new { b, u })
                    .OrderBy(a => a.b.id)
                    .Select(a => new UserDetailRecord 
                    { 
                        id = a.b.id, 
                        name = a.b.name, 
                        username = a.u.username, 
                        role = SupervisorModel.SUPERVISOR_ID.Contains(a.b.id) ? Role.SUPERVISOR : Role.COACH 
                    });

                result = new ResetPasswordContext()
                {
                    userDetailRecords = userDetailRecords.ToArray(),

                    supervisorId = userId,

                    supervisorName = Session.userBriefs[0].name
                };

                // The index is taken in the id-sorted array, so with ids 100, 200 and 301 a target
                // of 301 gives 2.
                int selected = Array.FindIndex(result.userDetailRecords, u => u.id == targetUserId);

                // A target missing from the joined list is reported as ERROR with no context.
                if (selected < 0) { status = Extension.StatusExtension.ERROR; return null; }

                result.selected = selected;
            }
            else
            {
                var user = repository.resultSets[0].Cast<User>().SingleOrDefault();

                if (user is null) { status = Extension.StatusExtension.ERROR; return null; }

                // A coach may only target the account that the query returned for the session
                // user.
                if (targetUserId != user.id)
                    throw new ArgumentException("Coach can only reset his own password!");

                var userDetailRecord = new UserDetailRecord
                {
                    id = targetUserId,
                    name = Session.userBriefs[0].name,
                    username = user.username,
                    role = Role.COACH
                };

                // supervisorId keeps its default here, and supervisorName is null.
                result = new ResetPasswordContext
                {
                    userDetailRecords = new[] { userDetailRecord },
                    selected = 0,
                    supervisorName = null
                };
            }

            return result;
        }


        /// <summary>
        /// Builds a placeholder user, so id 7 becomes username "#7" with the DELETED role.
        /// </summary>
        public static User CreateDeleted(int id) => new User { id = id, username = $"#{id}", role = Role.DELETED };


        public UserModel SupplyData(IEnumerable<object> data)
        {
            // Single throws unless the data holds exactly one item, and Cast throws if that item
            // is not a User.
            datum = data.Cast<User>().Single();

            return this;
        }
    }
}

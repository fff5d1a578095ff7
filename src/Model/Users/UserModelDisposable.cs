/*
 * Creates, unwraps and rewraps the key material behind user creation, login and password reset,
 * and zeroes the key fields on Dispose. The key arrays are instance fields, so state carries
 * between calls: VerifyPassword (for self) or PreparePasswordReset must set userModel and the
 * master key before AcquireDecryptedInformation, ReEncryptSupervisorPrivateEncryptionKey,
 * GenerateCoachPrivateKey or PreparePasswordResetFinalize can use them. Password hashing runs on
 * background tasks alongside RSA and random key generation, and each task is awaited before its
 * result is read. Keys are wrapped into recovery rows under the master key and returned in a
 * UserBundle, while decrypted keys and briefs are published to Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ECOPES.Entity;
using ECOPES.Engine.Encryption;
using static ECOPES.Model.Extension.StatusExtension;
using ECOPES.Record.Users;
using ECOPES.Record;
using ECOPES.Model.Student;
using ECOPES.Model.Extension;

namespace ECOPES.Model.Users;

internal class UserModelDisposable : IDisposable
{
	/// <summary>
	/// Filled through out parameters of the generation and retrieval calls; Dispose zeroes each one
	/// that is non-null.
	/// </summary>
	private byte[] secret_masterKey, secret_rsaPrivateKey, secret_privateEncryptionKey, secret_HMACkey, secret_userDetailKey, secret_operatorMasterKey;
	/// <summary>
	/// Set by AcquireDecryptedInformation from RetrieveSupervisedKeys; null before that call runs
	/// or when that retrieval gives null.
	/// </summary>
	public List<UserRecovery> refreshingUserRecoverys { get; private set; } = null;
	public List<StudentRecovery> refreshingStudentRecoverys { get; private set; } = null;
	/// <summary>
	/// userModel is the account whose keys this instance holds, set by VerifyPassword with forSelf
	/// or by PreparePasswordReset; operatorUserModel is set by VerifyPassword without forSelf.
	/// </summary>
	private UserModel userModel, operatorUserModel;

	/// <summary>
	/// Worked values: HMAC_SIZE is 4096 &gt;&gt; 5 = 128 bytes, and RSA_LENGTH_COACH is 4096 + 5 ×
	/// 64 = 4416. The sequences 1, 2 and 11 name key slots keyed by (id, sequence).
	/// </summary>
	private const int KEY_SIZE = 32, HMAC_SIZE = RSA_LENGTH_BASE >> 5,
	RSA_LENGTH_BASE = 4096, RSA_LENGTH_STEP = 64, RSA_LENGTH_COACH = RSA_LENGTH_BASE + 5 * RSA_LENGTH_STEP,
	PRIVATE_KEY_SEQUENCE = 1, VERIFICATION_SEQUENCE = PRIVATE_KEY_SEQUENCE + 1, USER_DETAIL_SEQUENCE = PRIVATE_KEY_SEQUENCE + 10,
	PROGRAMME_KEY_SEQUENCE_BASE = 1_000_000;

	/// <summary>
	/// Generates a supervisor's password hash, master key, RSA pair and three random keys. It
	/// stores the RSA private key encrypted under the private encryption key and wraps the three
	/// keys into recovery rows for id 0. Copies of the keys are kept in the pending-creation slot
	/// for this supervisor.
	/// </summary>
	internal async Task<UserBundle> PrepareSupervisor(UserDetailRecord userDetailRecord, CreationType creationType, byte[] password)
	{
		// The index sets the RSA length, 4096 + 64 × index (index 2 gives 4224), and picks the
		// Session slot used below.
		int supervisorIndex = SupervisorModel.ToSupervisorIndex(creationType);

		byte[] passwordHash = null;
		var userModel = UserModel.CreateNew(userDetailRecord.username, Role.SUPERVISOR);

		Task passwordHashTask = Task.Run(() => userModel.GeneratePasswordHashAndSalt(password, false, out passwordHash));
		// Both tasks write through out parameters, so passwordHash and secret_masterKey are read
		// only after their own task is awaited.
		Task masterKeyTask = Task.Run(() => userModel.GeneratePasswordHashAndSalt(password, true, out secret_masterKey));

		EncryptionEngine.GenerateRsaKeyPair(out var rsaPublicKey, out secret_rsaPrivateKey, RSA_LENGTH_BASE + (RSA_LENGTH_STEP * supervisorIndex));
		EncryptionEngine.GenerateRandomBytes(KEY_SIZE, out secret_privateEncryptionKey);
		EncryptionEngine.GenerateRandomBytes(HMAC_SIZE, out secret_HMACkey);
		EncryptionEngine.GenerateRandomBytes(KEY_SIZE, out secret_userDetailKey);

		userModel.Encrypt(secret_privateEncryptionKey, secret_rsaPrivateKey);

		var userDetail = new UserDetailModel().GenerateSingle(userDetailRecord, secret_userDetailKey);

		// secret_masterKey is assigned inside masterKeyTask, so the wrapping below must wait for
		// it.
		await masterKeyTask;

		var userRecoveryModel = new UserRecoveryModel() { allPublicKeys = ObtainPublicKeysForSelf(rsaPublicKey) };
		// The fourth argument differs per key: NO_ONE for the private encryption key and SELF_ONLY
		// for the other two. PrepareCoach passes null for the detail key.
		userRecoveryModel.GenerateUserKeyRecoverys(0, PRIVATE_KEY_SEQUENCE, secret_privateEncryptionKey, UserRecoveryModel.NO_ONE, secret_masterKey);
		userRecoveryModel.GenerateUserKeyRecoverys(0, VERIFICATION_SEQUENCE, secret_HMACkey, UserRecoveryModel.SELF_ONLY, secret_masterKey);
		userRecoveryModel.GenerateUserKeyRecoverys(0, USER_DETAIL_SEQUENCE, secret_userDetailKey, UserRecoveryModel.SELF_ONLY, secret_masterKey);

		await passwordHashTask;

		userModel.SupplementDatum(passwordHash, rsaPublicKey);

		// CopyTo needs the pending buffers already allocated with room for 32, 128 and 32 bytes;
		// it throws otherwise.
		secret_privateEncryptionKey.CopyTo(Session.pendingSupervisorCreationKeys[supervisorIndex, 0], 0);
		secret_HMACkey.CopyTo(Session.pendingSupervisorCreationKeys[supervisorIndex, 1], 0);
		secret_userDetailKey.CopyTo(Session.pendingSupervisorCreationKeys[supervisorIndex, 2], 0);

		return new(userModel.datum, userDetail, new List<UserVerification>(), userRecoveryModel.data.ToList());
	}

	/// <summary>
	/// Same flow as PrepareSupervisor with a fixed 4416-bit RSA length, but it also builds
	/// verification rows from the HMAC key. Nothing is copied into Session.
	/// </summary>
	internal async Task<UserBundle> PrepareCoach(UserDetailRecord userDetailRecord, byte[] password)
	{
		byte[] passwordHash = null;
		var userModel = UserModel.CreateNew(userDetailRecord.username, Role.COACH);

		Task passwordHashTask = Task.Run(() => userModel.GeneratePasswordHashAndSalt(password, false, out passwordHash));
		Task masterKeyTask = Task.Run(() => userModel.GeneratePasswordHashAndSalt(password, true, out secret_masterKey));

		EncryptionEngine.GenerateRsaKeyPair(out var rsaPublicKey, out secret_rsaPrivateKey, RSA_LENGTH_COACH);
		EncryptionEngine.GenerateRandomBytes(KEY_SIZE, out secret_privateEncryptionKey);
		EncryptionEngine.GenerateRandomBytes(HMAC_SIZE, out secret_HMACkey);
		EncryptionEngine.GenerateRandomBytes(KEY_SIZE, out secret_userDetailKey);

		userModel.Encrypt(secret_privateEncryptionKey, secret_rsaPrivateKey);

		var allPublicKeys = ObtainPublicKeysForSelf(rsaPublicKey);

		var userVerifications = new UserVerificationModel(0) { allPublicKeys = allPublicKeys }.Generate(secret_HMACkey);
		var userDetail = new UserDetailModel().GenerateSingle(userDetailRecord, secret_userDetailKey);

		await masterKeyTask;

		var userRecoveryModel = new UserRecoveryModel() { allPublicKeys = allPublicKeys };
		userRecoveryModel.GenerateUserKeyRecoverys(0, PRIVATE_KEY_SEQUENCE, secret_privateEncryptionKey, UserRecoveryModel.NO_ONE, secret_masterKey);
		userRecoveryModel.GenerateUserKeyRecoverys(0, VERIFICATION_SEQUENCE, secret_HMACkey, UserRecoveryModel.SELF_ONLY, secret_masterKey);
		userRecoveryModel.GenerateUserKeyRecoverys(0, USER_DETAIL_SEQUENCE, secret_userDetailKey, null, secret_masterKey);

		await passwordHashTask;

		userModel.SupplementDatum(passwordHash, rsaPublicKey);

		return new(userModel.datum, userDetail, userVerifications.ToArray(), userRecoveryModel.data);
	}

	/// <summary>
	/// Re-encrypts the detail record under the user detail key already held in Session.userKeys at
	/// (id, 11). Only the detail and the new username are returned.
	/// </summary>
	public UserBundle PrepareUpdate(UserDetailRecord userDetailRecord)
	{
		var secret_userDetailKey = Session.userKeys[(userDetailRecord.id, USER_DETAIL_SEQUENCE)];

		var userDetail = new UserDetailModel().GenerateSingle(userDetailRecord, secret_userDetailKey);

		return new(null, userDetail, null, null) { newUsername = userDetailRecord.username };
	}

	/// <summary>
	/// Checks the password and derives the master key concurrently. Both tasks are awaited even on
	/// a mismatch. With forSelf the derived key becomes secret_masterKey; otherwise it stays in
	/// secret_operatorMasterKey for ReEncryptSupervisorPrivateEncryptionKey.
	/// </summary>
	internal async Task<bool> VerifyPassword(UserModel userModel, bool forSelf, byte[] password)
	{
		Task<bool> verificationTask = Task.Run(() => userModel.VerifyPassword(password));
		Task masterKeyTask = Task.Run(() => userModel.GeneratePasswordHash(password, true, out secret_operatorMasterKey));

		bool isValid = await verificationTask;
		await masterKeyTask;

		if (!isValid) return false;

		if (forSelf)
		{
			this.userModel = userModel;
			this.secret_masterKey = secret_operatorMasterKey;
			// Nulling this keeps a self-derived key from passing the operator check in
			// ReEncryptSupervisorPrivateEncryptionKey.
			this.secret_operatorMasterKey = null;
		}
		else
		{
			operatorUserModel = userModel;
		}

		return true;
	}

	/// <summary>
	/// Order: unwrap the private encryption key if needed, decrypt the RSA key, unwrap the
	/// supervised keys, check verification with the HMAC key, publish keys to Session, then decrypt
	/// briefs. It returns an error code pair at the first failure, or SUCCESS.
	/// </summary>
	internal (string code, string description) AcquireDecryptedInformation(UserRecoveryModel userRecoveryModel, UserVerificationModel userVerificationModel, UserDetailModel userDetailModel, StudentRecoveryModel studentRecoveryModel, StudentDetailModel studentDetailModel)
	{
		if (userModel == null)
		{
			throw new InvalidOperationException("`this.userModel` must be supplied via `VerifyPassword` first!");
		}

		// When no student recovery needs the private key, null is passed and the user recovery rows
		// decide: with none of them RSA-wrapped, the key is skipped. A null result
		// means decryption failed, true means the key was retrieved, and false means it was not
		// needed.
		var privateKeyRetrievalResult = userRecoveryModel.RetrievePrivateEncryptionKeyIfNeeded(studentRecoveryModel.IsPrivateKeyNeeded ? 0 : null,
		secret_masterKey, out secret_privateEncryptionKey);
		// This runs before the result is checked, so it runs on failure too.
		userRecoveryModel.RemovePrivateEncryptionKeyRecovery();

		if (privateKeyRetrievalResult == null) return ("F012", "Private Encryption Key cannot be decrypted.");
		if ((bool)privateKeyRetrievalResult)
		{
			// KEY_SIZE (32) is the length the key had when it was generated.
			EncryptionExtension.Shorten(secret_privateEncryptionKey, out secret_privateEncryptionKey, KEY_SIZE);
			// When the key was not needed, secret_rsaPrivateKey keeps its earlier value, null on a
			// fresh instance, and that value is passed to both RetrieveSupervisedKeys calls.
			userModel.Decrypt(secret_privateEncryptionKey, out secret_rsaPrivateKey);
		}

		refreshingUserRecoverys = userRecoveryModel.RetrieveSupervisedKeys(secret_masterKey, secret_rsaPrivateKey);
		refreshingStudentRecoverys = studentRecoveryModel.RetrieveSupervisedKeys(secret_masterKey, secret_rsaPrivateKey);

		if (refreshingUserRecoverys == null || refreshingStudentRecoverys == null)
		{
			userRecoveryModel.ClearKey();
			studentRecoveryModel.ClearKey();
			return ("F012", "User or Student Encryption Key cannot be decrypted.");
		}

		var selfId = userModel.datum.id;

		userRecoveryModel.GetVerificationKeyAndRemove(selfId, out secret_HMACkey);

		var allPublicKeys = ObtainPublicKeysForSelf(userModel.datum.rsaPublicKey);

		userVerificationModel.allPublicKeys = allPublicKeys;

		var verificationResult = userVerificationModel.Verify(secret_HMACkey);

		// Verify is three-valued: null means no verification rows and false means the public key
		// did not match.
		if (verificationResult != true) return ("F011", verificationResult == null ? "Verification information cannot be found." : "Public key mismatch.");

		// Keys are published before the briefs are decrypted. Session.Clear below undoes this if
		// either brief set gives null.
		Session.userKeys = userRecoveryModel.userKeys;
		Session.studentKeys = studentRecoveryModel.studentKeys;

		var userBriefs = userDetailModel.RetrieveBriefs(selfId);
		var studentBriefs = studentDetailModel.RetrieveBriefs();

		if (userBriefs == null || studentBriefs == null)
		{
			Session.Clear();
			return ("F012", "User or Student information cannot be decrypted.");
		}

		Session.allPublicKeys = allPublicKeys;
		Session.userBriefs = userBriefs;
		Session.studentBriefs = studentBriefs;

		return SUCCESS;
	}

	/// <summary>
	/// Hashes the new password into a fresh model with no username and sets userModel and
	/// secret_masterKey. This must run before the reset methods that follow it.
	/// </summary>
	internal async Task PreparePasswordReset(byte[] newPassword, bool isSupervisor)
	{
		byte[] passwordHash = null;
		var userModel = UserModel.CreateNew(null, isSupervisor ? Role.SUPERVISOR : Role.COACH);

		Task passwordHashTask = Task.Run(() => userModel.GeneratePasswordHashAndSalt(newPassword, false, out passwordHash));
		Task masterKeyTask = Task.Run(() => userModel.GeneratePasswordHashAndSalt(newPassword, true, out secret_masterKey));

		await passwordHashTask;
		await masterKeyTask;

		userModel.datum.passwordHash = passwordHash;
		this.userModel = userModel;
	}

	/// <summary>
	/// Rewraps each supervisor's private encryption key, read with the operator's master key, under
	/// the new master key. The rows are tagged with the reset supervisor's id. It returns null if
	/// any key cannot be unwrapped.
	/// </summary>
	internal UserBundle ReEncryptSupervisorPrivateEncryptionKey(int id, UserRecoveryModel otherUserRecoveryModel)
	{
		if (operatorUserModel == null || secret_operatorMasterKey == null)
		{
			throw new ArgumentNullException("Operator (logged in user) must provide his own password to reset supervisor's password.");
		}

		if (userModel == null || secret_masterKey == null)
		{
			throw new ArgumentNullException("User Model and `this.secret_masterKey` must be initialized.");
		}

		// Slot 0 of allPublicKeys is self, so a supervisor at position 0 of SUPERVISOR_ID reads
		// slot 1.
		var publicKey = Session.allPublicKeys[SupervisorModel.SUPERVISOR_ID.IndexOf(id) + 1];
		userModel.datum.rsaPublicKey = publicKey;

		var allPublicKeys = ObtainPublicKeysForSelf(publicKey);

		var userRecoveryModel = new UserRecoveryModel() { allPublicKeys = allPublicKeys };

		foreach (var sId in SupervisorModel.SUPERVISOR_ID)
		{
			// Each supervisor's private encryption key is unwrapped with the operator's master key
			// and rewrapped with the new master key, then zeroed straight away. A key that cannot
			// be unwrapped gives null.
			if (otherUserRecoveryModel.RetrievePrivateEncryptionKeyIfNeeded(sId, secret_operatorMasterKey, out secret_privateEncryptionKey) == null) return null;
			userRecoveryModel.GenerateUserKeyRecoverys(sId, PRIVATE_KEY_SEQUENCE, secret_privateEncryptionKey, UserRecoveryModel.NO_ONE, secret_masterKey);
			// Each plaintext key is zeroed as soon as it has been rewrapped. An early null return
			// leaves the current one for Dispose.
			Array.Clear(secret_privateEncryptionKey, 0, secret_privateEncryptionKey.Length);
			secret_privateEncryptionKey = null;
		}

		var userRecoverys = userRecoveryModel.data;

		Array.ForEach(userRecoverys, r => r.supervisorId = id);

		return new(null, null, null, userRecoverys);
	}

	/// <summary>
	/// Gives a coach being reset a new 4416-bit RSA pair and a new private encryption key. Only
	/// that key's recovery row is returned, wrapped under the new master key.
	/// </summary>
	internal UserBundle GenerateCoachPrivateKey(int id)
	{
		if (userModel == null || secret_masterKey == null)
		{
			throw new ArgumentNullException("User Model and `this.secret_masterKey` must be initialized.");
		}

		EncryptionEngine.GenerateRsaKeyPair(out var publicKey, out secret_rsaPrivateKey, RSA_LENGTH_COACH);
		EncryptionEngine.GenerateRandomBytes(KEY_SIZE, out secret_privateEncryptionKey);
		userModel.datum.rsaPublicKey = publicKey;
		userModel.Encrypt(secret_privateEncryptionKey, secret_rsaPrivateKey);

		var userRecoveryModel = new UserRecoveryModel() { allPublicKeys = ObtainPublicKeysForSelf(publicKey) };
		userRecoveryModel.GenerateUserKeyRecoverys(id, PRIVATE_KEY_SEQUENCE, secret_privateEncryptionKey, UserRecoveryModel.NO_ONE, secret_masterKey);

		return new(null, null, null, userRecoveryModel.data);
	}

	/// <summary>
	/// Completes a reset for id. It generates a new HMAC key and verification rows, then rewraps
	/// under the new master key every key the user keeps. Supervisors keep all session keys.
	/// Coaches keep their own user keys and the keys of students they coach. User and student rows
	/// are built in parallel.
	/// </summary>
	internal async Task<UserBundle> PreparePasswordResetFinalize(int id, bool? isSupervisor = null)
	{
		bool _isSupervisor = isSupervisor ?? SupervisorModel.SUPERVISOR_ID.Contains(id);

		// The public key read below was set by ReEncryptSupervisorPrivateEncryptionKey or
		// GenerateCoachPrivateKey, so one of them runs first.
		userModel.datum.id = id;

		EncryptionEngine.GenerateRandomBytes(HMAC_SIZE, out secret_HMACkey);

		var allPublicKeys = ObtainPublicKeysForSelf(userModel.datum.rsaPublicKey);

		var userVerifications = new UserVerificationModel(id) { allPublicKeys = allPublicKeys }.Generate(secret_HMACkey);

		var userRecoveryModel = new UserRecoveryModel() { allPublicKeys = allPublicKeys };
		var studentRecoveryModel = new StudentRecoveryModel() { allPublicKeys = allPublicKeys };

		Dictionary<(int id, int sequence), byte[]> userKeys;
		Dictionary<(int id, int sequence), byte[]> studentKeys;

		if (_isSupervisor)
		{
			// A supervisor keeps every key in the session. The keys are copied, so the verification
			// key added below stays out of Session.userKeys.
			userKeys = new(Session.userKeys);
			studentKeys = Session.studentKeys;
		}
		else
		{
			var coachUserKeys = Session.userKeys.Where(p => p.Key.id == id);

			userKeys = coachUserKeys.ToDictionary(p => p.Key, p => p.Value);

			var studentIds = Session.studentBriefs.Where(p => p.Value.coachId == id).Select(p => p.Key).ToHashSet();

			// Only sequences below 1,000,000 are kept: sequence 5 passes and 1,000,005 is dropped.
			studentKeys = Session.studentKeys.Where(p => studentIds.Contains(p.Key.id) && p.Key.sequence < PROGRAMME_KEY_SEQUENCE_BASE).ToDictionary(p => p.Key, p => p.Value);
		}


		// Dictionary.Add throws if (id, 2) is already present.
		userKeys.Add((id, VERIFICATION_SEQUENCE), secret_HMACkey);

		UserRecovery[] userRecoverys = null;

		// userRecoverys is assigned inside the task and read only after taskUserKey is awaited.
		Task taskUserKey = Task.Run(() =>
		{
			foreach (var pair in userKeys)
			{
				var (userId, userSequence) = pair.Key;
				userRecoveryModel.GenerateUserKeyRecoverys(userId, userSequence, pair.Value, UserRecoveryModel.NO_ONE, secret_masterKey);
			}

			userRecoverys = userRecoveryModel.data;

			if (_isSupervisor)
			{
				Array.ForEach(userRecoverys, r => r.supervisorId = id);
			}
		});

		Task<StudentRecovery[]> taskStudentKey = Task.Run(() => studentRecoveryModel.PrepareStudentKeyRecoverys(id, studentKeys, secret_masterKey));

		await taskUserKey;
		await taskStudentKey;

		return new(userModel.datum, null, userVerifications, userRecoverys.ToList()) { studentRecoverys = studentRecoveryModel.data };
	}

	/// <summary>
	/// Zeroes the key arrays in place without nulling the fields. Buffers that received copies,
	/// such as the pending Session slots, are not touched.
	/// </summary>
	public void Dispose()
	{
		if (secret_masterKey != null) Array.Clear(secret_masterKey, 0, secret_masterKey.Length);
		if (secret_rsaPrivateKey != null) Array.Clear(secret_rsaPrivateKey, 0, secret_rsaPrivateKey.Length);
		if (secret_privateEncryptionKey != null) Array.Clear(secret_privateEncryptionKey, 0, secret_privateEncryptionKey.Length);
		if (secret_HMACkey != null) Array.Clear(secret_HMACkey, 0, secret_HMACkey.Length);
		if (secret_userDetailKey != null) Array.Clear(secret_userDetailKey, 0, secret_userDetailKey.Length);
		if (secret_operatorMasterKey != null) Array.Clear(secret_operatorMasterKey, 0, secret_operatorMasterKey.Length);
	}

	/// <summary>
	/// Shallow-clones the Session list so replacing slot 0 leaves Session.allPublicKeys unchanged.
	/// With no Session list it starts from three empty entries.
	/// </summary>
	private static byte[][] ObtainPublicKeysForSelf(byte[] selfPublicKey)
	{
		byte[][] allPublicKeys = null;

		if (Session.allPublicKeys == null)
		{
			allPublicKeys = Enumerable.Repeat(Array.Empty<byte>(), 3).ToArray();
		}
		else
		{
			allPublicKeys = (byte[][])Session.allPublicKeys.Clone();
		}

		allPublicKeys[0] = selfPublicKey;

		return allPublicKeys;
	}
}

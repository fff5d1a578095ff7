/*
 * Handles account creation, profile editing, password resets, login, coach search and coach
 * deletion. Each operation gathers per-table commands and runs them together through one
 * RepositoryAgent. Instance use takes two steps: Prepare builds a UserBundle through
 * UserModelDisposable and records the creation type, then Save uses that same type to stage a
 * supervisor in GetStartedContext, insert a coach or update the current user. Staged supervisors
 * reach the database only through the static SaveSupervisorToDatabase, which first adds
 * verification and recovery rows built from the session's pending keys and then clears the
 * session. Read paths call Execute(true) and hand result sets to models by position. Deleting a
 * coach also scrubs that coach's entries from the Session caches.
 */
namespace ECOPES.Model.Users;

using ECOPES.Entity;
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Model.Programme;
using ECOPES.Model.Rubric;
using ECOPES.Model.Student;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Users;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class UserModelCollation {

  /// <summary>
  /// Property names copied from CreateAccountRecord to UserDetailRecord in Prepare and copied back
  /// in Retrieve, so both directions use the same set. A property missing here is neither taken
  /// from the form nor returned for editing.
  /// </summary>
  private static readonly string[] PROPERTY_NAMES = [
    "id", "username", "creationTime", 
    "name", "schoolName", "post",
  ];
  /// <summary>
  /// Set by Prepare and read by Save and SaveSupervisorTemporarily, so Prepare must run first on
  /// the same instance.
  /// </summary>
  private CreationType creationType;
  private UserBundle userBundle;
  /// <summary>
  /// Set only on the update path so that UpdateUser can copy the new name into the session after a
  /// successful write.
  /// </summary>
  private UserDetailRecord pendingUserDetailRecord;

  /// <summary>
  /// The UserModelDisposable lives only inside this method, so the bundle it prepares is complete
  /// before Save is called. The supervisor and coach paths use the password; the update path does
  /// not. Any creation type not listed, or an Update whose id is not positive, leaves the switch
  /// and reaches the throw.
  /// </summary>
  public async Task Prepare(CreateAccountRecord createAccountRecord, byte[] password) {
    creationType = createAccountRecord.creationType;
    UserDetailRecord userDetailRecord = createAccountRecord.CopyPropertiesTo(
      new UserDetailRecord(), PROPERTY_NAMES
    );

    using UserModelDisposable userModelDisposable = new();

    switch (creationType) {
    case CreationType.SupervisorOne:
    case CreationType.SupervisorTwo:
      userBundle = await userModelDisposable.PrepareSupervisor(userDetailRecord, creationType, password);
      return;
    case CreationType.Update:
      // A positive id marks an existing account. For example, an Update record with id 0 falls
      // through to the exception below.
      if (createAccountRecord.id > 0) {
        // update
        userBundle = userModelDisposable.PrepareUpdate(userDetailRecord);
        pendingUserDetailRecord = userDetailRecord;
        return;
      }
      break;
    case CreationType.Coach:
      userBundle = await userModelDisposable.PrepareCoach(userDetailRecord, password);
      return;
    }
    throw new InvalidOperationException("Mismatch between `creationType` and `id`.");
  }

  /// <summary>
  /// Returns the (status, detail) pair from the method matching the type recorded by Prepare. Each
  /// type that Prepare accepts has an arm here.
  /// </summary>
  public (string, string?) Save() {
    return creationType switch {
      CreationType.SupervisorOne or CreationType.SupervisorTwo => SaveSupervisorTemporarily(),
      CreationType.Update => UpdateUser(),
      CreationType.Coach => InsertCoach(),
      _ => throw new InvalidOperationException(
        "All CreationTypes should have a corresponding Save method."),
    };
  }

  /// <returns>
  /// First is status; second is detail, which is `null` if no exception is incurred.
  /// </returns>
  private (string, string?) SaveSupervisorTemporarily() {
    // Writes nothing to the database. The bundle only takes a slot in the shared
    // pendingSupervisors array. The duplicate check scans every slot, including the one about to
    // be overwritten, and returns F006 without changing any slot.
    string username = userBundle.user.username;
    UserBundle?[] pendingSupervisors = GetStartedContext.Instance.pendingSupervisors;
    if (pendingSupervisors.Any(bundle => bundle?.user.username == username)) {
      return (STATUS.F006.ToCode(), null);
    }

    // SupervisorOne and SupervisorTwo map to their own slots, so staging one supervisor never
    // displaces the other.
    int index = SupervisorModel.ToSupervisorIndex(creationType);
    pendingSupervisors[index] = userBundle;
    return (STATUS.M0.ToCode(), null);
  }

  /// <summary>
  /// The user row comes first, and ownerUser is passed to the detail, verification and recovery
  /// upserts so that they are tied to the same new user within a single execution.
  /// </summary>
  private (string, string?) InsertCoach() {
    User ownerUser = userBundle.user;

    return new RepositoryAgent([
      UserModel.UpsertCommand([ownerUser]),
      UserDetailModel.UpsertCommand([userBundle.userDetail], ownerUser),
      UserVerificationModel.UpsertCommand(userBundle.userVerifications, ownerUser),
      UserRecoveryModel.UpsertCommand(userBundle.userRecoverys, ownerUser),
    ]).Execute();
  }

  /// <summary>
  /// The username change and the detail upsert run in one agent. The session name is changed only
  /// when that combined execution succeeds.
  /// </summary>
  private (string, string?) UpdateUser() {
    int id = userBundle.userDetail.id;

    (string, string?) status = new RepositoryAgent([
      UserModel.UpdateCommand(id, userBundle.newUsername),
      UserDetailModel.UpsertCommand([userBundle.userDetail], null),
    ]).Execute();

    if (status.IsSuccess()) {
      // Only entry 0 of Session.userBriefs is renamed, and the pending record is then released.
      Session.userBriefs[0].name = pendingUserDetailRecord.name;
      pendingUserDetailRecord = null!;
    }
    return status;
  }
  
  /// <summary>
  /// activationCode is assigned before the write, and SupplementSupervisorCreation has already
  /// cleared the session, so the caller gets the code whatever status the database returns.
  /// Recovery rows from all bundles are sorted by userId and then by sequence before the upsert.
  /// </summary>
  public static (string, string?) SaveSupervisorToDatabase(out string activationCode) {
    activationCode = SupplementSupervisorCreation();

    // The null-forgiving cast relies on SupplementSupervisorCreation, which throws if any slot is
    // still empty.
    UserBundle[] bundles = GetStartedContext.Instance.pendingSupervisors!;
    return new RepositoryAgent([
      UserModel.UpsertCommand(bundles.Select(bundle => bundle.user).ToArray()),
      UserDetailModel.UpsertCommand(bundles.Select(bundle => bundle.userDetail).ToArray()),
      UserVerificationModel.UpsertCommand(bundles.SelectMany(bundle => bundle.userVerifications).ToArray()),
      UserRecoveryModel.UpsertCommand(
        bundles.SelectMany(bundle => bundle.userRecoverys)
        .OrderBy(s => s.userId)
        .ThenBy(s => s.sequence)
        .ToArray()),
    ]).Execute();
  }

  /// <summary>
  /// Refuses to run until every supervisor slot is filled. It then adds verification and recovery
  /// rows to each bundle using that supervisor's row of the pending key table: column 1 for
  /// verification, column 0 for the User key sequence and column 2 for the UserDetail key sequence.
  /// </summary>
  private static string SupplementSupervisorCreation() {
    UserBundle?[] pendingSupervisors = GetStartedContext.Instance.pendingSupervisors;
    byte[]?[,] pendingKeys = Session.pendingSupervisorCreationKeys!;

    if (pendingSupervisors.Any(b => b == null)) {
      throw new InvalidOperationException(
        $"`{nameof(GetStartedContext)}` must have content before saving to the database!");
    }

    // An empty array is placed before the staged supervisors' public keys, so the keys start at
    // index 1. With two supervisors the array has three entries, and the key for slot 0 sits at
    // index 1.
    byte[]?[] allPublicKeys = pendingSupervisors.Select(b => b!.user.rsaPublicKey).Prepend(new byte[0]).ToArray();
    UserVerificationModel userVerificationModel = null!;

    for (int index = 0; index < SupervisorModel.SUPERVISOR_COUNT; ++index) {
      // user verification and recovery of supervisors
      int id = SupervisorModel.SUPERVISOR_ID[index];
      // Each bundle is given its fixed id from SUPERVISOR_ID, and the rows generated below are
      // appended to the bundle this call returns.
      UserBundle? pendingCreation = SupervisorModel.WithSupervisorId(pendingSupervisors[index]!, id);

      userVerificationModel = new(id) { allPublicKeys = allPublicKeys! };
      List<UserVerification> userVerifications = userVerificationModel.Generate(pendingKeys[index, 1]!);
      pendingCreation.userVerifications!.AddRange(userVerifications);

      UserRecoveryModel userRecoveryModel = new() { allPublicKeys = allPublicKeys! };
      // The supervisor's own id is excluded from both recovery calls, and both calls
      // share this one set.
      HashSet<int> excludedIds = [id];
      userRecoveryModel.GenerateUserKeyRecoverys(id, User.KEY_SEQUENCE, pendingKeys[index, 0]!, excludedIds);
      userRecoveryModel.GenerateUserKeyRecoverys(id, UserDetail.KEY_SEQUENCE, pendingKeys[index, 2]!, excludedIds);
      pendingCreation.userRecoverys!.AddRange(userRecoveryModel.data);
    }
    

    // The activation code comes from the verification model built in the final loop pass.
    string activationCode = userVerificationModel.GenerateActivationCode();
    // The session, including the pending keys, is cleared only after every key it holds has been
    // used above.
    Session.Clear();
    return activationCode;
  }

  #region Password Operations


  /// <summary>
  /// Verification is required when the operator is a supervisor; in that case a missing
  /// supervisorPassword throws. The password history is checked and written only when users reset
  /// their own password. Whether the target is a supervisor decides between re-encrypting the
  /// existing private key and generating a new coach private key.
  /// </summary>
  public static async Task<(string, string?)> ResetPassword(int id, byte[] newPassword, byte[]? supervisorPassword) {
    bool isSelf = id == Session.currentUserId;
    bool isSupervisor = SupervisorModel.SUPERVISOR_ID.Contains(id);
    bool requiresVerification = SupervisorModel.SUPERVISOR_ID.Contains(Session.currentUserId);

    if (requiresVerification && (supervisorPassword == null)) {
      throw new ArgumentNullException("Supervisor Password must be provided when resetting password!");
    }
    
    (string, string?) status;
    // Reads the operator's user row and recovery rows and the target's password history. Any read
    // failure returns that status before any cryptographic work.
    var (userModel, operatorUserRecoveryModel, userPasswordHistoryModel) =
      RetrieveResetPasswordPreparation(id, out status);
    if (!status.IsSuccess()) return status;

    UserBundle? newPasswordBundle = null;

    using (UserModelDisposable userModelDisposable = new()) {
      // All three tasks start before any is awaited, so verification, the history check and new
      // password generation overlap. Checks that do not apply simply resolve to true.
      Task<bool> verificationTask = requiresVerification
        ? userModelDisposable.VerifyPassword(userModel, forSelf: false, supervisorPassword!)
        : Task.Run(() => true);
      Task<bool> passwordHistoryTask = isSelf
        ? userPasswordHistoryModel.Verify(newPassword!)
        : Task.Run(() => true);
      Task passwordGenerationTask = userModelDisposable.PreparePasswordReset(newPassword!, isSupervisor);
      if (!await verificationTask) {
        return STATUS.E0.ToStatus($"Wrong");
      }
      if (!await passwordHistoryTask) {
        return STATUS.E0.ToStatus($"History");
      }
      await passwordGenerationTask;

      if (isSupervisor) {
        // The supervisor's private encryption key is re-encrypted using the operator's recovery
        // rows. A null result means it could not be decrypted, and F012 is returned.
        newPasswordBundle = userModelDisposable.ReEncryptSupervisorPrivateEncryptionKey(id, operatorUserRecoveryModel);
        if (newPasswordBundle == null) return STATUS.F012.ToStatus("Private Encryption Key cannot be decrypted.");
      } else {
        newPasswordBundle = userModelDisposable.GenerateCoachPrivateKey(id);
      }

      // These recovery rows are kept aside because PreparePasswordResetFinalize replaces
      // newPasswordBundle. They are then appended to the replacement's list.
      IList<UserRecovery> userRecoverysOfPrivateEncryptionKey = newPasswordBundle.userRecoverys!;
      newPasswordBundle = await userModelDisposable.PreparePasswordResetFinalize(id, isSupervisor);
      newPasswordBundle.userRecoverys!.AddRange(userRecoverysOfPrivateEncryptionKey);
    }

    // Old verification rows are deleted before the new ones are inserted. Recovery and student
    // recovery each follow select, delete, then upsert, and the user row is updated last. The
    // capacity of 12 covers these nine commands plus the three history commands.
    List<Command> commands = new(12) {
      UserVerificationModel.DeleteCommand(id),
      UserVerificationModel.UpsertCommand(newPasswordBundle.userVerifications!),

      UserRecoveryModel.SelectCommand(id, onlyOne: false),
      UserRecoveryModel.DeleteCommand(id, newPasswordBundle.userRecoverys),
      UserRecoveryModel.UpsertCommand(newPasswordBundle.userRecoverys),

      StudentRecoveryModel.SelectCommand(id),
      StudentRecoveryModel.DeleteCommand(id, newPasswordBundle.studentRecoverys),
      StudentRecoveryModel.UpsertCommand(newPasswordBundle.studentRecoverys),

      UserModel.UpdateCommand(newPasswordBundle.user),
    };
    // The new history entry is the datum built by the earlier history check. It is inserted and
    // then followed by the update and delete history commands for this id.
    if (isSelf) {
      // insert and update password history
      UserPasswordHistory newPasswordHistory = userPasswordHistoryModel.datum;
      commands.Add(UserPasswordHistoryModel.InsertCommand(newPasswordHistory));
      commands.Add(UserPasswordHistoryModel.UpdateCommand(id));
      commands.Add(UserPasswordHistoryModel.DeleteCommand(id, true));
    }

    return new RepositoryAgent(commands).Execute();
  }

  private static (UserModel?, UserRecoveryModel?, UserPasswordHistoryModel?) RetrieveResetPasswordPreparation(
    int id, out (string, string?) status) {
    int operatorId = Session.currentUserId;
    RepositoryAgent repositoryAgent = new ([
      UserModel.SelectCommand(operatorId),
      UserRecoveryModel.SelectCommand(operatorId, true),
      UserPasswordHistoryModel.SelectCommand(id),
    ]);
    status = repositoryAgent.Execute(true);
    if (!status.IsSuccess()) {
      return (null, null, null);
    }

    // Result sets follow the command order: 0 is the operator's user, 1 the operator's recovery
    // rows, 2 the target's history. The history model also receives the user datum.
    UserModel userModel = new UserModel().SupplyData(repositoryAgent.resultSets![0]);
    UserRecoveryModel userRecoveryModel = new UserRecoveryModel().SupplyData(repositoryAgent.resultSets![1]);
    UserPasswordHistoryModel userPasswordHistoryModel = new UserPasswordHistoryModel()
      .SupplyData(repositoryAgent.resultSets![2]).SupplyExtraDatum(userModel.datum);

    return (userModel, userRecoveryModel, userPasswordHistoryModel);
  }
  #endregion

  #region GetStarted
  /// <summary>
  /// A wrong password returns the generic ERROR status. After decryption, any recovery rows the
  /// disposable marked for refreshing are written back once it has been disposed. When there are
  /// none, SUCCESS is returned without a write.
  /// </summary>
  public static async Task<(string, string?)> Login(string username, byte[] password) {
    UserModel userModel = new();
    (string, string?) status = userModel.Retrieve(username);
    if (!status.IsSuccess()) {
      return status;
    }

    // Capacity 2 matches the two upserts that may be added below.
    List<Command> restoringCommands = new(2);

    using (UserModelDisposable userModelDisposable = new()) {
      if (!(await userModelDisposable.VerifyPassword(userModel, forSelf: true, password))) {
        return StatusExtension.ERROR;
      }

      (UserRecoveryModel? userRecoveryModel,
      UserVerificationModel? userVerificationModel,
      UserDetailModel? userDetailModel,
      StudentRecoveryModel? studentRecoveryModel,
      StudentDetailModel? studentDetailModel) = RetrieveUserAndStudentInformation(userModel.datum.id, out status);
      if (!status.IsSuccess()) {
        return status;
      }

      status = userModelDisposable.AcquireDecryptedInformation(
        userRecoveryModel!, userVerificationModel!, userDetailModel!,
        studentRecoveryModel!, studentDetailModel!);
      if (!status.IsSuccess()) {
        return status;
      }

      if (userModelDisposable.refreshingUserRecoverys.Count > 0) {
        restoringCommands.Add(UserRecoveryModel.UpsertCommand(userModelDisposable.refreshingUserRecoverys));
      }
      if (userModelDisposable.refreshingStudentRecoverys.Count > 0) {
        restoringCommands.Add(StudentRecoveryModel.UpsertCommand(userModelDisposable.refreshingStudentRecoverys));
      }
    }

    if (restoringCommands.Count > 0) {
      return new RepositoryAgent(restoringCommands).Execute();
    }

    return StatusExtension.SUCCESS;
  }

  /// <summary>
  /// Loads all five tables for the user in one execution. Result set positions match the order of
  /// the commands, and the models below rely on that order.
  /// </summary>
  private static (UserRecoveryModel?, UserVerificationModel?, UserDetailModel?,
    StudentRecoveryModel?, StudentDetailModel?)
    RetrieveUserAndStudentInformation(int id, out (string, string?) status) {
    RepositoryAgent repositoryAgent = new([
      UserRecoveryModel.SelectCommand(id, onlyOne: false),
      UserVerificationModel.SelectCommand(id),
      UserDetailModel.SelectCommand(id, everyone: true),
      StudentRecoveryModel.SelectCommand(id),
      StudentDetailModel.SelectCommand(id, []),
    ]);
    status = repositoryAgent.Execute(true);
    if (!status.IsSuccess()) {
      return (null, null, null, null, null);
    }

    UserRecoveryModel userRecoveryModel = new UserRecoveryModel().SupplyData(repositoryAgent.resultSets![0]);
    UserVerificationModel userVerificationModel = new UserVerificationModel(id).SupplyData(repositoryAgent.resultSets![1]);
    UserDetailModel userDetailModel = new UserDetailModel().SupplyData(repositoryAgent.resultSets![2]);
    StudentRecoveryModel studentRecoveryModel = new StudentRecoveryModel().SupplyData(repositoryAgent.resultSets![3]);
    StudentDetailModel studentDetailModel = new StudentDetailModel().SupplyData(repositoryAgent.resultSets![4]);

    return (userRecoveryModel, userVerificationModel, userDetailModel,
      studentRecoveryModel, studentDetailModel);
  }

  #endregion

  /// <summary>
  /// Reverses Prepare for editing. The detail is decrypted with the session key stored under (id,
  /// UserDetail.KEY_SEQUENCE); failure gives F012. The record is marked Update so that Prepare and
  /// Save follow the update path, which then needs a positive id.
  /// </summary>
  public static CreateAccountRecord? Retrieve(int id, out (string, string?) status) {
    RepositoryAgent repositoryAgent = new([
      UserModel.SelectCommand(id), UserDetailModel.SelectCommand(id)
    ]);
    status = repositoryAgent.Execute(true);
    if (!status.IsSuccess()) {
      return null;
    }

    UserDetailRecord userDetailRecord = new UserDetailModel().SupplyData(repositoryAgent.resultSets![1])
      .RetrieveSingle(Session.userKeys![(id, UserDetail.KEY_SEQUENCE)]);
    if (userDetailRecord == null) {
      status = STATUS.F012.ToStatus("User Detail cannot be decrypted.");
      return null;
    }
    new UserModel().SupplyData(repositoryAgent.resultSets[0]).SupplementUserDetailRecord(userDetailRecord);
    
    CreateAccountRecord createAccountRecord = userDetailRecord.CopyPropertiesTo(
      new CreateAccountRecord() { creationType = CreationType.Update},
      PROPERTY_NAMES);

    return createAccountRecord;
  }
  
  /// <summary>
  /// Only users with ids above 1000 appear. An empty search lists every such coach, with null
  /// students when a coach has none. Otherwise only students whose name contains the text, compared
  /// ordinally and case-sensitively, are kept. Coaches without a match are dropped, and null is
  /// returned when no student matches. For a coach viewer the ids are set to 0. Coaches are ordered
  /// by id, but no ordering is applied to students within a coach.
  /// </summary>
  public static CoachAndStudentsRecord[]? FilterCoachAndStudents(string searchText) {
    bool isCoach = SupervisorModel.IsCoach(Session.currentUserId);

    if (searchText == "") {
      CoachAndStudentsRecord[] allCoachAndStudentsRecords = Session.userBriefs!.Values.AsParallel()
        .Where(coach => coach.id > 1000)
        .GroupJoin(Session.studentBriefs!.Values.AsParallel(),
          coach => coach.id, student => student.coachId, 
          (coach, coachedStudents) => new { coach, coachedStudents }
        )
        .OrderBy(a => a.coach.id)
        .Select(a => new CoachAndStudentsRecord() {
          id = isCoach ? 0 : a.coach.id,
          name = a.coach.name,
          _studentBriefContexts = a.coachedStudents.Any()
            ? a.coachedStudents.Select(
              s => s.CopyPropertiesTo(new StudentBriefContext() { isCoach = isCoach }, StudentDetailModel.PROPERTY_NAMES_BRIEF))
              .ToArray()
            : null
        })
        .ToArray();
      return allCoachAndStudentsRecords;
    }

    var matchedStudents = Session.studentBriefs!.Values.AsParallel()
      .Where(s => s.studentName.Contains(searchText));
    if (matchedStudents.Count() == 0) {
      return null;
    }

    // Example: the search "Li" matching student "Lily" coached by 1003 yields one record with id
    // 1003 (0 for a coach viewer) holding one student context.
    CoachAndStudentsRecord[] coachAndStudentsRecords = Session.userBriefs!.Values.AsParallel()
      .Where(coach => coach.id > 1000)
      .Join(matchedStudents, 
        coach => coach.id, student => student.coachId, 
        (coach, student) => new { coach, student }
      )
      .GroupBy(a => a.coach.id)
      .OrderBy(coachedStudents => coachedStudents.Key)
      .Select(coachedStudents => new CoachAndStudentsRecord() {
        id = isCoach ? 0 : coachedStudents.Key,
        name = coachedStudents.First().coach.name,
        _studentBriefContexts = coachedStudents.Select(
          g => g.student.CopyPropertiesTo(new StudentBriefContext() { isCoach = isCoach }, StudentDetailModel.PROPERTY_NAMES_BRIEF))
          .ToArray(),
      })
      .ToArray();
    return coachAndStudentsRecords;
  }

  /// <summary>
  /// The user row is upserted as a deleted marker instead of being removed, while the detail,
  /// verification, recovery and password history rows are deleted. The same lastCoachedStudents
  /// list is passed to the student select and to the final UpsertDeletedCommand. Session entries
  /// are cleared only after the whole batch succeeds.
  /// </summary>
  public static (string, string?) DeleteCoach(int id) {
    List<object> lastCoachedStudents = [];

    (string, string?) status = new RepositoryAgent([
      UserModel.UpsertCommand([UserModel.CreateDeleted(id)]),
      UserDetailModel.DeleteCommand(id),
      UserVerificationModel.DeleteCommand(id),
      UserRecoveryModel.DeleteCommand(id, (int?)null),
      UserPasswordHistoryModel.DeleteCommand(id, false),

      StudentDetailModel.SelectCommand(id, lastCoachedStudents),
      StudentRecoveryModel.DeleteBulkCommand(5),
      StudentRubricModel.DeleteBulkCommand(5),
      StudentRubricQuestionnaireModel.DeleteBulkCommand(5),
      StudentRubricQuestionModel.DeleteBulkCommand(5),
      CoachingGoalSettingModel.DeleteBulkCommand(5),
      CoachingSmallGoalModel.DeleteBulkCommand(5),
      CoachingSessionModel.DeleteBulkCommand(5),
      CoachingPlanModel.DeleteBulkCommand(5),
      CoachingEvaluationModel.DeleteBulkCommand(5),
      CoachingRewardPlanModel.DeleteBulkCommand(5),
      ProgrammeStudentModel.DeleteBulkCommand(5),
      StudentDetailModel.UpsertDeletedCommand(lastCoachedStudents),
    ]).Execute();
    if (!status.IsSuccess()) {
      return status;
    }

    ClearSession(id);
    return status;
  }
  /// <summary>
  /// Keys are copied to arrays before removal because entries cannot be removed while enumerating
  /// the dictionary. Each key's bytes are zeroed before its entry is removed. Student ids are
  /// collected before the briefs are removed, because the coachId lookup depends on those briefs.
  /// </summary>
  private static void ClearSession(int id) {
    Session.userBriefs!.Remove(id);
    foreach (var k in Session.userKeys!.Keys.Where(k => k.id == id).ToArray()) {
      byte[] userKey = Session.userKeys[k];
      Array.Clear(userKey, 0, userKey.Length);
      Session.userKeys.Remove(k);
    }

    var clearingStudentIds = Session.studentBriefs!
      .Where(p => p.Value.coachId == id)
      .Select(p => p.Key)
      .ToHashSet();
      
    var clearingKeys = Session.studentKeys!.Keys
      .Where(k => clearingStudentIds.Contains(k.id))
      .ToArray();
  
    foreach (var studentId in clearingStudentIds) {
      Session.studentBriefs!.Remove(studentId);
    }
    foreach (var k in clearingKeys) {
      byte[] studentKey = Session.studentKeys![k];
      Array.Clear(studentKey, 0, studentKey.Length);
      Session.studentKeys.Remove(k);
    }
  }
}

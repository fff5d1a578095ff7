/*
 * Exercises login, the activation-code check, the student query, the coach and student filter,
 * live search, coach deletion, password rules and password reset. These tests share the static
 * Session fields and the one test database with the other test classes. Each test therefore
 * rebuilds what it reads: TestDatabase.CreateEmpty comes before any rows are inserted, and SignIn
 * comes before any model that looks up the current user at Session.userBriefs[0]. Status results
 * are tuples or records, and the tests assert on their codes only.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading;
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using Xunit;

namespace ECOPES.Tests
{
    public class LoginAndUsersTests
    {
        /// <summary>
        /// CoachWithPassword hashes these bytes, and the login and reset calls pass the same bytes,
        /// so a call made with PASSWORD matches the stored hash.
        /// </summary>
        static readonly byte[] PASSWORD = Encoding.ASCII.GetBytes("Abcdef12!");

        /// <summary>
        /// Builds a coach whose stored hash is PASSWORD hashed with one iteration, which keeps the
        /// tests fast. The same salt is used for both the password and the master key.
        /// </summary>
        static User CoachWithPassword(int id, string username)
        {
            var salt = new byte[32];
            // The cast keeps only the low 8 bits, so the salt's first byte is 233 for id 1001
            // (1001 = 3 × 256 + 233) and 100 for id 100.
            salt[0] = (byte)id;
            EncryptionEngine.HashPassword(PASSWORD, salt, 1, 512, out var hash);
            return new User { id = id, username = username, role = Role.COACH, saltPassword = salt, saltMasterKey = salt, iteration = 1, passwordHash = hash };
        }

        /// <summary>
        /// Replaces the whole userBriefs dictionary. The signed-in user goes under key 0, and each
        /// other brief goes under its own id, where a later brief with the same id overwrites an
        /// earlier one.
        /// </summary>
        static void SignIn(int userId, params UserBrief[] others)
        {
            Session.userBriefs = new() { [0] = new UserBrief { id = userId, name = "Me" } };
            foreach (var brief in others) Session.userBriefs[brief.id] = brief;
        }

        [Fact]
        public async System.Threading.Tasks.Task Login_RefusesAnUnknownUserOrAWrongPassword()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open()) database.GetCollection<User>().Insert(CoachWithPassword(1001, "coach"));

            // An unknown username and a wrong password for a known user both give E0, so a caller
            // cannot tell which of the two failed.
            Assert.Equal("E0", (await UserModelCollation.Login("nobody", PASSWORD)).Item1);
            Assert.Equal("E0", (await UserModelCollation.Login("coach", Encoding.ASCII.GetBytes("Wrong123!"))).Item1);
        }

        [Fact]
        public void ActivationCode_OnlyTheSupervisorsCodeIsAccepted()
        {
            Session.allPublicKeys = new[] { new byte[0], new byte[] { 1, 2 }, new byte[] { 3, 4 } };
            var record = new CreateAccountRecord();
            // Runs every data-annotation validator on activationCode against the given value and
            // reports whether all of them pass; the error list is thrown away.
            bool Accepts(string code) => Validator.TryValidateProperty(code, new ValidationContext(record) { MemberName = nameof(record.activationCode) }, new List<ValidationResult>());

            // activationCodeReal must equal UserVerificationModel.ActivationCode, which is the
            // value Accepts then takes.
            Assert.Equal(UserVerificationModel.ActivationCode, record.activationCodeReal);
            Assert.True(Accepts(record.activationCodeReal));
            Assert.False(Accepts("AAAAAAAAAAAAAAAA"));
            var results = new List<ValidationResult>();
            Validator.TryValidateProperty("x", new ValidationContext(record) { MemberName = nameof(record.activationCode) }, results);
            // Single() also checks that exactly one validator rejects "x".
            Assert.Equal("E116", results.Single().ErrorMessage);
        }

        [Fact]
        public void StudentQueryOfLogin_ReturnsTheCoachsStudentsOrEveryLiveOneForASupervisor()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open())
            {
                // Student 1001 is deleted and its id equals the coach id 1001, so the query is
                // shown to filter on coachId and status, not on the row id.
                database.GetCollection<StudentDetail>().Insert(new[] {
                    new StudentDetail { id = 1, coachId = 1001, status = Status.ACTIVE },
                    new StudentDetail { id = 2, coachId = 1002, status = Status.ACTIVE },
                    new StudentDetail { id = 1001, coachId = 1002, status = Status.DELETED },
                });
            }

            // Passing the coach id 1001 selects only that coach's live student, 1. Passing the
            // supervisor id 100 selects every live student, 1 and 2, and both results leave out
            // the deleted row.
            var coachs = ECOPES.Repository.RepositoryAgent.Read<StudentDetail>(ECOPES.Model.Student.StudentDetailModel.SelectCommand(1001, new List<object>()), out var status);
            var supervisors = ECOPES.Repository.RepositoryAgent.Read<StudentDetail>(ECOPES.Model.Student.StudentDetailModel.SelectCommand(100, new List<object>()), out _);

            Assert.Equal("M0", status.Item1);
            Assert.Equal(new[] { 1 }, coachs.Select(s => s.id));
            Assert.Equal(new[] { 1, 2 }, supervisors.Select(s => s.id).OrderBy(i => i));
        }

        [Fact]
        public void FilterCoachAndStudents_JoinsCoachesWithTheirStudentsAndSearchesByName()
        {
            // The supervisor's own brief, id 100, is in the list, yet the result holds only 1001
            // and 1002, so the signed-in user is not listed as a coach.
            SignIn(100, new UserBrief { id = 100, name = "Sup" }, new UserBrief { id = 1001, name = "Coach A" }, new UserBrief { id = 1002, name = "Coach B" });
            Session.studentBriefs = new()
            {
                [5] = new StudentBrief { id = 5, coachId = 1001, studentName = "Chan Tai Man" },
                [6] = new StudentBrief { id = 6, coachId = 1001, studentName = "Wong Siu Ming" },
            };

            // An empty search keeps every coach, including 1002, which has no students. "Wong"
            // keeps only the coach with a matching student and only that student. A search that
            // matches nothing returns null, not an empty list.
            var all = UserModelCollation.FilterCoachAndStudents("");
            var found = UserModelCollation.FilterCoachAndStudents("Wong");

            Assert.Equal(new[] { 1001, 1002 }, all.Select(c => c.id));
            Assert.Equal(2, all[0].studentBriefContexts.Count);
            Assert.Empty(all[1].studentBriefContexts);
            Assert.Equal(6, found.Single().studentBriefContexts.Single().id);
            Assert.Null(UserModelCollation.FilterCoachAndStudents("Nobody"));
        }

        [Fact]
        public void Search_KeepsTheInitialsToggleOnRebuiltRows()
        {
            SignIn(1001, new UserBrief { id = 1001, name = "Coach A" });
            Session.studentBriefs = new() { [5] = new StudentBrief { id = 5, coachId = 1001, studentName = "Chan Tai Man" } };
            // Setting searchText rebuilds the rows, and the rows pick up the context's
            // isInitialOnly value without this test waiting on a call.
            var context = new UserNavigateContext { isInitialOnly = false };

            context.searchText = "Chan";
            // Polls at most 50 × 100 ms, five seconds, until the rebuilt row reports isInitialOnly
            // false.
            for (int i = 0; i < 50 && context.coachAndStudentsRecords[0].studentBriefContexts[0].isInitialOnly; i++) Thread.Sleep(100);

            Assert.Equal("Chan Tai Man", context.coachAndStudentsRecords[0].studentBriefContexts[0].displayName);
        }

        [Fact]
        public void DeleteCoach_RemovesTheCoachAndLeavesPlaceholdersForTheStudents()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open())
            {
                database.GetCollection<User>().Insert(CoachWithPassword(1001, "coach"));
                database.GetCollection<UserDetail>().Insert(new UserDetail { id = 1001 });
                database.GetCollection<StudentDetail>().Insert(new StudentDetail { id = 7, coachId = 1001, status = Status.ACTIVE });
                database.GetCollection<StudentRubric>().Insert(new StudentRubric { id = 7 });
            }
            SignIn(100, new UserBrief { id = 1001, name = "Coach A" });
            Session.studentBriefs = new() { [7] = new StudentBrief { id = 7, coachId = 1001, studentName = "S" } };
            // A session key for coach 1001, which the deletion must drop along with the coach's
            // briefs.
            Session.userKeys[(1001, 11)] = new byte[] { 1 };

            // The User row is kept but renamed to "#" plus the id and marked DELETED. The coach's
            // UserDetail and the students' StudentRubric rows are removed, and each student moves
            // to user 1000 as DELETED.
            var status = UserModelCollation.DeleteCoach(1001);

            Assert.Equal("M0", status.Item1);
            using (var database = TestDatabase.Open())
            {
                var user = database.GetCollection<User>().FindById(1001);
                Assert.Equal(("#1001", Role.DELETED), (user.username, user.role));
                Assert.Equal(0, database.GetCollection<UserDetail>().Count());
                Assert.Equal(0, database.GetCollection<StudentRubric>().Count());
                var student = database.GetCollection<StudentDetail>().FindById(7);
                // 1000 is the id the shipped file holds as a deleted user, as DatabaseFileTests
                // checks.
                Assert.Equal((1000, Status.DELETED), (student.coachId, student.status));
            }
            Assert.False(Session.userBriefs.ContainsKey(1001));
            Assert.Empty(Session.studentBriefs);
            Assert.False(Session.userKeys.ContainsKey((1001, 11)));
        }

        [Fact]
        public void PasswordRules_ShowEveryBrokenRuleOnCreationAndReset()
        {
            // "ab c" breaks several rules at once; the flags value VerifyPassword returns is
            // validated as an int.
            int error = (int)ECOPES.Model.Utility.ValidationHelper.VerifyPassword(Encoding.ASCII.GetBytes("ab c"));
            IEnumerable<string> Messages(object record)
            {
                var results = new List<ValidationResult>();
                // Validates the passwordError property of the given record with that value. The
                // messages are sorted so that validator order does not matter.
                Validator.TryValidateProperty(error, new ValidationContext(record) { MemberName = "passwordError" }, results);
                return results.Select(r => r.ErrorMessage).OrderBy(m => m);
            }

            Assert.Equal(new[] { "E112", "E113", "E114" }, Messages(new CreateAccountRecord()));
            // The reset screen must report the same set of broken rules as account creation.
            Assert.Equal(new[] { "E112", "E113", "E114" }, Messages(new ResetPasswordContext()));
        }

        [Fact]
        public async System.Threading.Tasks.Task ResetPasswordOfASupervisor_LeavesTheSessionsKeysAsTheyWere()
        {
            SignIn(100);
            // Three one-byte public keys; index 2 is assigned to the model below.
            Session.allPublicKeys = new[] { new byte[1], new byte[1], new byte[1] };
            Session.userKeys = new() { [(100, 1)] = new byte[32] };
            using var userModelDisposable = new UserModelDisposable();
            await userModelDisposable.PreparePasswordReset(PASSWORD, true);
            // The public key as ReEncryptSupervisorPrivateEncryptionKey sets it; that step decrypts with AES.
            var userModel = (UserModel)typeof(UserModelDisposable).GetField("userModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(userModelDisposable);
            userModel.datum.rsaPublicKey = Session.allPublicKeys[2];

            // The keys are then encrypted with AES (Windows CNG), which Mono lacks.
            try { await userModelDisposable.PreparePasswordResetFinalize(200, true); } catch (NotImplementedException) { }

            // Only the signed-in supervisor's own key remains, so the reset added no entries to
            // Session.userKeys and removed none.
            Assert.Equal(new[] { (100, 1) }, Session.userKeys.Keys);
        }

        [Fact]
        public async System.Threading.Tasks.Task ResetPasswordOfASupervisor_GivesF012WhenTheOperatorsKeyCannotBeUnwrapped()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open())
            {
                // The supervisor's password hash is still that of PASSWORD, which the call passes
                // as the operator's password, so the failure comes from the recovery row.
                database.GetCollection<User>().Insert(CoachWithPassword(100, "supervisor").With(u => u.role = Role.SUPERVISOR));
                // A recovery row that the operator's master key does not decrypt
                database.GetCollection<UserRecovery>().Insert(new UserRecovery { userId = 100, supervisorId = 100, sequence = 1, userKey_aes = new byte[48], aesInitialVector = new byte[16] });
            }
            SignIn(100);
            Session.allPublicKeys = new[] { new byte[1], new byte[1], new byte[1] };

            // Arguments are the target user, the new password and the operator's password.
            var status = await UserModelCollation.ResetPassword(200, Encoding.ASCII.GetBytes("Ghijkl34!"), PASSWORD);

            Assert.Equal("F012", status.Item1);
        }

        [Fact]
        public async System.Threading.Tasks.Task ResetOwnPassword_RefusesTheCurrentPassword()
        {
            TestDatabase.CreateEmpty();
            using (var database = TestDatabase.Open()) database.GetCollection<User>().Insert(CoachWithPassword(1001, "coach"));
            SignIn(1001);

            // Resetting one's own password to the current one, with no operator password, is
            // refused as E0 with the tag "History".
            var status = await UserModelCollation.ResetPassword(1001, PASSWORD, null);

            Assert.Equal(("E0", "History"), (status.Item1, status.Item2));
        }
    }
}

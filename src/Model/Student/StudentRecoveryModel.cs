/*
 * Builds and tracks StudentRecovery rows, each holding one student key RSA-encrypted for one user,
 * and builds the repository commands that save, check and delete them. allPublicKeys must be set
 * before PrepareStudentKeyRecoverys, which encrypts one key for the coach and supervisors, or many
 * keys for one user, and appends the rows to the in-memory list. SupplyData replaces that list
 * with loaded rows, RetrieveSupervisedKeys decrypts them into studentKeys, and ClearKey zeroes
 * those keys. Several commands carry a fromPrevious check that reads an earlier command's result
 * set and throws DataIntegrityException on a mismatch.
 */
using ECOPES.Engine.Encryption;
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Users;
using ECOPES.Repository;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ECOPES.Model.Student
{
    public class StudentRecoveryModel : IBaseModel<StudentRecovery, StudentRecoveryModel>
    {
        #region LOCAL BASE CLASS features
        /// <summary>
        /// Backing list shared by both PrepareStudentKeyRecoverys overloads, SupplyData and data.
        /// </summary>
        private List<StudentRecovery> _data = new();

        StudentRecovery IBaseModel<StudentRecovery, StudentRecoveryModel>.datum => throw new NotImplementedException("Use `data` only!");

        /// <summary>
        /// Overwrites each key's bytes with zeros in place; the dictionary entries stay, holding
        /// zeroed arrays.
        /// </summary>
        public void ClearKey()
        {
            foreach (var pair in studentKeys)
            { Array.Clear(pair.Value, 0, pair.Value.Length); }
        }
        #endregion LOCAL BASE CLASS features

        #region STUDENT ACCESS KEY
        private ReadOnlyCollection<byte[]> _allPublicKeys;
        /// <summary>
        /// Write-only. Index 0 is the key the coach row gets and the only key the multi-key
        /// overload uses; each later index i goes with SupervisorModel.SUPERVISOR_ID[i - 1]. With
        /// SUPERVISOR_COUNT of n, only an array of n + 1 non-null keys is accepted.
        /// </summary>
        public byte[][] allPublicKeys
        {
            set
            {
                if (value.Length != 1 + SupervisorModel.SUPERVISOR_COUNT)
                {
                    throw new ArgumentException("The length of `allPublicKeys` must be `SUPERVISOR_COUNT` + 1!");
                }

                if (value.Any(v => v == null))
                {
                    throw new ArgumentException("All elements in `allPublicKeys` must have content!");
                }

                _allPublicKeys = Array.AsReadOnly(value);
            }
        }
        #endregion STUDENT ACCESS KEY

        /// <summary>
        /// Each read builds a new array, so adding or replacing entries in it does not change
        /// _data.
        /// </summary>
        public StudentRecovery[] data { get => _data.ToArray(); }

        /// <summary>
        /// True when at least one row holds an RSA-encrypted key; false for an empty model.
        /// </summary>
        public bool IsPrivateKeyNeeded => _data.Any(r => r.studentKey_rsa != null);

        /// <summary>
        /// Filled by RetrieveSupervisedKeys and keyed by (studentId, sequence); null until that
        /// runs.
        /// </summary>
        public Dictionary<(int, int), byte[]> studentKeys { get; private set; }

        #region CRUD
        public static Command UpsertCommand(IList<StudentRecovery> studentRecoverys
                , StudentDetail studentDetail = null)
        {
            return new Command(Manipulations.Upsert<StudentRecovery>
                                            , null
                                            , UseId(studentRecoverys, studentDetail));
        }

        /// <summary>
        /// The first command finds rows already stored for the first item's studentId and sequence;
        /// the upsert's check passes that find's result to VerifyEmpty and throws if anything was
        /// found. Only the first item's values are used for the find, and an empty list throws
        /// before any command is built.
        /// </summary>
        public static Command[] UpsertCommands(IList<StudentRecovery> studentRecoverys)
        {
            int studentId = studentRecoverys[0].studentId;
            int sequence = studentRecoverys[0].sequence;
            return
            [
                new Command(Manipulations.Find<StudentRecovery>
                                        , $" $.studentId = {studentId} AND $.sequence = {sequence} " ),

                Command.Create(Manipulations.Upsert<StudentRecovery>
                                        , null
                                        , studentRecoverys
                                        , new Option{ fromPrevious = (r,i) => VerifyEmpty(r, i - 1) } ),
            ];
        }

        public static Command UpsertCommand(StudentRecovery[] studentRecoverys, ProgrammeEvaluation programmeEvaluation)
        {
            return new Command(Manipulations.Upsert<StudentRecovery>
                                            , null
                                            , new Lazy<IEnumerable<object>>(() =>
                                            {
                                                // Runs only when the Lazy is first evaluated and
                                                // changes the passed rows in place: sequence 3 with
                                                // programmeEvaluation.id 10 becomes 13.
                                                Array.ForEach(studentRecoverys, r => r.sequence += programmeEvaluation.id);
                                                return studentRecoverys;
                                            }));
        }

        public static Command DeleteCommandSimple(int studentId)
        {
            return Command.Create(Manipulations.Delete<StudentRecovery>,
                                    $" $.studentId = {studentId} ");
        }

        public static Command DeleteCommandBeforeUpsert(int studentId, int sequence)
        {
            return Command.Create(Manipulations.Delete<StudentRecovery>,
                                    $" $.studentId = {studentId} AND $.sequence = {sequence} ");
        }

        public static Command DeleteCommand(int userId)
        {
            return Command.Create(Manipulations.Delete<StudentRecovery>,
                                    $" $.userId = {userId} ");
        }

        public static Command DeleteCommand(int userId, IList<StudentRecovery> studentRecoverys)
        {
            return Command.Create(Manipulations.Delete<StudentRecovery>,
                                    $" $.userId = {userId} ",
                                    null,
                                    new Option { fromPrevious = (r, i) => Verify(studentRecoverys, r, i - 1) });
        }

        public static Command DeleteBySequenceCommand(int sequence)
        {
            return Command.Create(Manipulations.Delete<StudentRecovery>,
                                    $" $.sequence = {sequence} ");
        }

        /// <summary>
        /// The condition ends at IN; the fromPrevious callback passes earlier results and
        /// studentsSetNumber to StudentDetailModel.UsePreviousStudents.
        /// </summary>
        public static Command DeleteBulkCommand(int studentsSetNumber)
        {
            return new Command(Manipulations.Delete<StudentRecovery>,
                                    $" $.studentId IN ",
                                        null,
                                        new Option { fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) });
        }

        public static Command SelectCommand(int id)
        {
            return new Command(Manipulations.Find<StudentRecovery>,
                                $" $.userId = {id} ");
        }

        /// <summary>
        /// Deferred, so studentDetail.id is read when the Lazy is evaluated rather than when the
        /// command is built; with studentDetail given, every row's studentId is overwritten with
        /// it, otherwise rows pass through unchanged.
        /// </summary>
        static Lazy<IEnumerable<object>> UseId(IList<StudentRecovery> studentRecoverys, StudentDetail studentDetail = null)
        {
            return new (() =>
            {
                if (studentDetail == null)
                { return studentRecoverys; }

                //Should use the same id as student
                int studentId = studentDetail.id;
                foreach (var r in studentRecoverys)
                {
                    r.studentId = studentId;
                }

                return studentRecoverys;
            });
        }

        /// <summary>
        /// Keys are compared as sets of (studentId, sequence, userId), so order and duplicates do
        /// not matter: deleted rows A, A, B match pending A, B. Any other difference throws; the
        /// empty string means the check passed.
        /// </summary>
        public static string Verify(IList<StudentRecovery> studentRecoverys, List<object[]> resultSets, int setNumber)
        {
            var deletedKeys = resultSets[setNumber].Cast<StudentRecovery>()
                                                .Select(r => (r.studentId, r.sequence, r.userId))
                                                .ToHashSet();
            var pendingKeys = studentRecoverys.Select(r => (r.studentId, r.sequence, r.userId))
                                            .ToHashSet();
            if (!deletedKeys.SetEquals(pendingKeys))
            { throw new DataIntegrityException("Error: Must delete identical keys as pending inserting StudentRecovery items."); }

            return string.Empty;
        }

        /// <summary>
        /// Any row in the result set throws; only an empty set passes.
        /// </summary>
        public static string VerifyEmpty(List<object[]> resultSets, int setNumber)
        {
            if (resultSets[setNumber].Cast<StudentRecovery>().Any())
            { throw new DataIntegrityException("Error: Must not save keys which are existing."); }

            return string.Empty;
        }
        #endregion CRUD

        public StudentRecovery[] PrepareStudentKeyRecoverys(int studentId, int sequence, int coachId, byte[] studentKey)
        {
            if (_allPublicKeys == null)
            { throw new InvalidOperationException("`allPublicKeys` must be set provided!"); }

            // Construct `StudentRecovery`s
            var studentRecoverys = new StudentRecovery[TOTAL + 1];
            // Builds TOTAL + 1 rows: index 0 for the coach with _allPublicKeys[0], index i for
            // SUPERVISOR_ID[i - 1] with _allPublicKeys[i]. With TOTAL 2 that is the coach plus two
            // supervisors, all sharing studentId and sequence.
            for (int i = 0; i < TOTAL + 1; i++)
            {
                int userId = (i == 0) ? coachId : SupervisorModel.SUPERVISOR_ID[i - 1];
                var publicKey = _allPublicKeys[i];
                var studentKeyRsa = EncryptionEngine.RsaEncrypt(studentKey, publicKey);
                var sr = new StudentRecovery
                {
                    studentId = studentId,
                    sequence = sequence,
                    userId = userId,
                    studentKey_rsa = studentKeyRsa
                };

                studentRecoverys[i] = sr;
            }

            // Rows are appended to earlier ones, and the same array is returned to the caller.
            _data.AddRange(studentRecoverys);
            return studentRecoverys;
        }

        public StudentRecovery[] PrepareStudentKeyRecoverys(int userId, Dictionary<(int, int), byte[]> studentKeys, byte[] masterKey)
        {
            if (_allPublicKeys == null)
            { throw new InvalidOperationException("`allPublicKeys` must be set provided!"); }

            // Construct `StudentRecovery`s
            var publicKey = _allPublicKeys[0];
            foreach (var pair in studentKeys)
            {
                var (studentId, sequence) = pair.Key;
                var studentKey = pair.Value;
                var studentKeyRsa = EncryptionEngine.RsaEncrypt(studentKey, publicKey);
                var sr = new StudentRecovery
                {
                    studentId = studentId,
                    sequence = sequence,
                    userId = userId,
                    studentKey_rsa = studentKeyRsa
                };

                // Unlike the other overload, each row also goes through EncryptFromProperty with
                // the student key and master key before it is kept.
                _data.Add(sr.EncryptFromProperty(studentKey, masterKey));
            }

            // Returns all of _data, including rows added by earlier calls or by SupplyData.
            return this.data;
        }

        public List<StudentRecovery> RetrieveSupervisedKeys(byte[] masterKey, byte[] rsaPrivateKey)
        {
            // Replaced on each call, so keys from a previous call are dropped.
            this.studentKeys = new();
            List<StudentRecovery> refreshedRecords = new();
            foreach (var sr in data)
            {
                byte[] studentKey = null;
                bool isRefreshed;
                try
                {
                    isRefreshed = sr.TransformEncryption(masterKey,
                                                         rsaPrivateKey,
                                                         out studentKey);
                }
                catch
                {
                    // An exception on any row ends the loop: keys collected so far are zeroed, and
                    // the method returns null instead of a partial list.
                    refreshedRecords = null;
                    ClearKey();
                    break;
                }

                // A repeated (studentId, sequence) makes Add throw; this lies outside the try, so
                // the catch above does not handle it.
                studentKeys.Add((sr.studentId, sr.sequence), studentKey);
                // Every decrypted key is kept, but only records whose encryption was changed are
                // returned, to be saved again.
                if (isRefreshed)
                {
                    refreshedRecords.Add(sr);
                }
            }

            return refreshedRecords;
        }

        public StudentRecoveryModel SupplyData(IEnumerable<object> data)
        {
            _data = data.Cast<StudentRecovery>().ToList();
            return this;
        }

        #region CONSTANT
        /// <summary>
        /// Number of supervisor rows added per student key by the first PrepareStudentKeyRecoverys
        /// overload.
        /// </summary>
        const int TOTAL = 2;
        #endregion CONSTANT
    }
}

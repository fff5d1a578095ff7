/*
 * Holds encrypted coaching goal-setting rows for students and builds the database commands that
 * find, upsert, update and delete them, converting between encrypted entities and plain records.
 * Commands are deferred: the upsert row is built lazily, and the yearly enquiry and bulk delete
 * finish their filters from an earlier result set of student details through Option.fromPrevious.
 * After SupplyData fills data, Retrieve decrypts the single row with a caller key.
 * RetrieveAllYearly decrypts the big goal of every row with per-student keys held in Session.
 * Transform flattens a goal-setting record into one diagram row per small goal.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record;
using ECOPES.Record.Coaching;
using ECOPES.Record.Rubric;
using ECOPES.Record._ViewModel;
using ECOPES.Repository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ECOPES.Model.Coaching
{
    public class CoachingGoalSettingModel : IBaseModel<CoachingGoalSetting, CoachingGoalSettingModel>
	{
        /// <summary>
        /// Second half of the (student id, sequence) pair used to look up this entity's key in
        /// Session.studentKeys.
        /// </summary>
        private const int KEY_SEQUENCE = 21;

        /// <summary>
        /// Properties copied as they are between record and entity by GenerateSingle and by the
        /// full Retrieve.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES = { "id", "areaOfConcernId", "relatedExecutiveSkills", "estimatedSessions", "submissionTime" };
        /// <summary>
        /// Same as PROPERTY_NAMES without areaOfConcernId; used by DecryptForUsage.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES_CORE = { "id", "relatedExecutiveSkills", "estimatedSessions", "submissionTime" };


        public CoachingGoalSetting[]? data { get; set; }
		public CoachingGoalSetting datum
		{
			get
			{
				// Yields an empty entity when data is null or empty; SingleOrDefault throws if
				// more than one row was supplied.
				return data?.SingleOrDefault() ?? new CoachingGoalSetting();
			}
		}

		public bool? hasSubmitted
		{
			get
			{
				// Needs data supplied first. Null means no row was found; otherwise true only when
				// the row carries a submissionTime.
				if (data!.Length == 0)
                    return null;
                else
					return datum.submissionTime is not null;
			}
		}


		public static Command SelectCommand(int id)
		{
			return new Command(
                Manipulations.Find<CoachingGoalSetting>,
                $" $._id = {id} "
			);
        }

        /// <summary>
        /// This command is in fact just an “<c>upsert</c>”.
        /// <br/>
        /// A deferred approach is used so that <c>coachingGoalSetting</c> can be modified additionally before running.
        /// </summary>
        /// <param name="coachingGoalSetting">
        /// ENCRYPTED form of <c>CoachingGoalSetting</c> to be upserted w.r.t. <c>_id</c>.
        /// <br/>
        /// No validation on non-<c>nullable</c> value! Expect DB failure if you do not fill the blanks!
        /// </param>
        public static Command UpsertCommand(CoachingGoalSetting coachingGoalSetting, bool isSubmitting)
		{
            // The delegate runs only when the command executes, so the timestamp reflects
            // execution time and any later edits to the object are included; WithCurrentTime also
            // writes submissionTime onto the caller's instance.
            return new Command(
                Manipulations.Upsert<CoachingGoalSetting>,
                null, new Lazy<IEnumerable<object>>(() => new[] { isSubmitting ? WithCurrentTime(coachingGoalSetting) : coachingGoalSetting })
            );
        }

        public static Command UpdateCommand(CoachingGoalSetting coachingGoalSetting)
        {
            // Parameters bind by array position (@0 id, @1 bigGoal_aes, @2 remark_aes, @3
            // aesInitialVector), so only those three columns change and submissionTime is left as
            // stored.
            return Command.Create(
                Manipulations.Update<CoachingGoalSetting>,
                "SET {bigGoal_aes: @1, remark_aes: @2, aesInitialVector: @3} WHERE $._id = @0",
                new object[] { coachingGoalSetting.id, coachingGoalSetting.bigGoal_aes, coachingGoalSetting.remark_aes, coachingGoalSetting.aesInitialVector! }
            );
        }

        public static Command EnquiryYearlyCommand()
        {
            // The filter deliberately ends with AND; fromPrevious appends the id clause built from
            // the result set at index i - 1, restricting submitted rows to those students.
            return new Command(
                Manipulations.Find<CoachingGoalSetting>,
                " $.submissionTime != null AND ",
                option: new Option
                {
                    fromPrevious = (r, i) => UsePreviousStudents(r, i - 1)
                }
            );
        }

        /// <param name="studentId">Student to be deleted</param>
        public static Command DeleteCommand(int studentId)
        {
            return new Command(
                Manipulations.Delete<CoachingGoalSetting>,
                $" $._id = {studentId} "
            );
        }

        public static Command DeleteBulkCommand(int studentsSetNumber)
        {
            // The dangling " $._id IN " filter is completed by the student list taken from result
            // set studentsSetNumber.
            Option postProcess = new Option
            {
                fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber)
            };

            return new Command(
                Manipulations.Delete<CoachingGoalSetting>,
                " $._id IN ",
                option: postProcess
            );
        }



        private static CoachingGoalSetting WithCurrentTime(CoachingGoalSetting coachingGoalSetting)
        {
            // Mutates and returns the same instance, using local time from DateTime.Now.
            coachingGoalSetting.submissionTime = DateTime.Now;
            return coachingGoalSetting;
        }


        private static string UsePreviousStudents(List<object[]> previousResults, int resultSetNumber)
        {
            // Cast throws if that result set holds anything other than StudentDetail; the HashSet
            // collapses duplicate ids.
            HashSet<int> studentIds = previousResults[resultSetNumber]
                .Cast<StudentDetail>()
                .Select(s => s.id)
                .ToHashSet();
            
            // Example: ids 3 and 7 give " $._id IN [3, 7] ", while an empty set gives a predicate
            // that matches nothing.
            if (studentIds.Count == 0)
                return " 1 = 0 "; // none will be selected as `LiteDB` cannot handle `[]` properly
            else
                return " $._id IN [" + string.Join(", ", studentIds) + "] ";
        }




        public CoachingGoalSetting GenerateSingle(GoalSettingAndPlanningRecord goalSettingAndPlanningRecord, byte[] exactKey)
        {
            if (exactKey is null)
                throw new ArgumentNullException("Student key must not be null!");

            // areaOfConcernIndex must be a valid index into areaOfConcernViewers, otherwise
            // indexing throws; relatedExecutiveSkills keeps only the ids of selected skills.
            CoachingGoalSettingRecord coachingGoalSettingRecord = new CoachingGoalSettingRecord
            {
                id = goalSettingAndPlanningRecord.studentBrief.id, // only this ID is considered as trustworthy at sight
                areaOfConcernId = goalSettingAndPlanningRecord.areaOfConcernViewers[goalSettingAndPlanningRecord.areaOfConcernIndex].id,
                bigGoal = goalSettingAndPlanningRecord.bothGoalContext.bigGoal,
                remark = goalSettingAndPlanningRecord.remark,
                relatedExecutiveSkills = goalSettingAndPlanningRecord.bothGoalContext.executiveSkillRecords
                    .Where(r => r.isSelected)
                    .Select(r => r.id)
                    .ToArray(),
                estimatedSessions = goalSettingAndPlanningRecord.coachingTimelineContext.estimatedSessions
            };


            // PROPERTY_NAMES are copied as they are onto a new entity, then the record and key go
            // to EncryptFrom for the encrypted part.
            return coachingGoalSettingRecord.CopyPropertiesTo(new CoachingGoalSetting(), PROPERTY_NAMES).EncryptFrom(coachingGoalSettingRecord, exactKey);

        }

        public CoachingGoalSettingRecord Retrieve(byte[] exactKey, bool isUsage = false)
		{
			// Retrieve works on datum, so at most one row is expected in data.
			if (data == null)
				throw new InvalidOperationException($"Supply data in `CoachingGoalSettingModel` first!");
            
            // Usage mode decrypts only the big goal; the full path decrypts via DecryptOne and
            // copies PROPERTY_NAMES.
            if (isUsage)
				return DecryptForUsage(datum, exactKey);

            return datum.DecryptOne<CoachingGoalSetting, CoachingGoalSettingRecord>(new CoachingGoalSettingRecord(), exactKey, PROPERTY_NAMES);
		}
        /// <summary>
        /// Decrypt <c>bigGoal</c> only.
        /// </summary>
		private static CoachingGoalSettingRecord DecryptForUsage(CoachingGoalSetting coachingGoalSetting, byte[] exactKey)
		{
            if (exactKey is null)
                throw new ArgumentNullException("Key must not be null when decrypting planning of coaching!");

            byte[] bigGoalPlainBytes = null!;

            // Any exception while decrypting makes this method return null rather than throw, so
            // callers must check for null.
            try
            {
                coachingGoalSetting.DecryptProperty(nameof(coachingGoalSetting.bigGoal_aes), exactKey, out bigGoalPlainBytes);
			}
			catch
			{
				return null!;
			}

            // bigGoal is preset and is not in PROPERTY_NAMES_CORE, so the copy cannot overwrite
            // it; missing plaintext becomes an empty string.
            return coachingGoalSetting.CopyPropertiesTo(
				new CoachingGoalSettingRecord
				{
					bigGoal = bigGoalPlainBytes?.AsString() ?? ""
				},
				PROPERTY_NAMES_CORE
			);
		}

        /// <summary>
        /// Get all big goals submitted per year.
        /// </summary>
        public CoachingGoalSettingRecord[] RetrieveAllYearly()
        {
            if (data == null)
                throw new InvalidOperationException($"Supply data in `CoachingGoalSettingModel` first!");

            // Must run before the parallel loop, which only reads the keys it replaces in
            // Session.studentKeys.
            PrepareExactKeys();

            ConcurrentBag<CoachingGoalSettingRecord> coachingGoalSettingRecords = new ConcurrentBag<CoachingGoalSettingRecord>();
            bool hasDecryptionError = false;

            // Results go into a ConcurrentBag, so the returned order need not follow the order of
            // data.
            Parallel.ForEach(
                data!,
                coachingGoalSetting =>
                {
                    byte[] key = Session.studentKeys![(coachingGoalSetting.id, KEY_SEQUENCE)];
                    
                    string plainBigGoal = coachingGoalSetting.DecryptOne(key, nameof(coachingGoalSetting.bigGoal_aes));
                    // A null result marks a failed decryption; other rows still run, but the whole
                    // method then returns null.
                    if (plainBigGoal == null)
                    {
                        hasDecryptionError = true;
                        return;
                    }

                    CoachingGoalSettingRecord coachingGoalSettingRecord = new CoachingGoalSettingRecord
                    {
                        id = coachingGoalSetting.id,
                        bigGoal = plainBigGoal
                    };

                    coachingGoalSettingRecords.Add(coachingGoalSettingRecord);
                }
            );

            return hasDecryptionError ? null! : coachingGoalSettingRecords.ToArray();
        }

        private void PrepareExactKeys()
        {
            // Each row's key under (id, KEY_SEQUENCE) is replaced in Session by its shortened
            // form.
            foreach (var coachingGoalSetting in data!)
            {
                (int Id, int KeySequence) compositeKey = (coachingGoalSetting.id, KEY_SEQUENCE);
                Session.studentKeys![compositeKey].Shorten(out byte[] shortenedKey);
                Session.studentKeys![compositeKey] = shortenedKey;
            }
        }


        /// <summary>
        /// Transform to appropriate value for binding in goal diagram.
        /// </summary>
        public static GoalDiagramRecord[] Transform(int filterIndex, GoalSettingAndPlanningRecord goalSettingAndPlanningRecord)
        {
            // filterIndex 1 selects Chinese names (name.Tc); every other value selects English
            // (name.En).
            LanguageCode reportLanguageCode = filterIndex == 1 ? LanguageCode.ZH : LanguageCode.EN; // 0 = EN; 1 = ZH; otherwise EN

            // When smallGoals is null the array is null and the method returns null; a missing
            // startDate becomes DateTimeOffset.MinValue, and rows are ordered by smallGoalId.
            GoalDiagramRecord[] goalDiagramRecords = goalSettingAndPlanningRecord.bothGoalContext.smallGoals?
                .Select(c => new GoalDiagramRecord
                {
                    smallGoalId = c.smallGoalId,
                    smallGoal = c.smallGoal,
                    startDate = c.startDate ?? DateTimeOffset.MinValue
                })
                .OrderBy(r => r.smallGoalId)
                .ToArray()!;

            // Falls back to an empty array when no skill list exists.
            ExecutiveSkillRecord[] targetedExecutiveSkills = goalSettingAndPlanningRecord.bothGoalContext.executiveSkillRecords?
                .Where(r => r.isSelected)
                .ToArray()!
                    ?? Array.Empty<ExecutiveSkillRecord>();

            DateTimeOffset reportDate = DateTimeOffset.Now;
            // The coach name and report date are resolved once and shared by every row.
            string coachName = Session.GetUserBrief(goalSettingAndPlanningRecord.studentBrief.coachId).name;

            // Every row repeats the same student, coach, date, big goal, reward plan and skills;
            // only the small-goal fields differ.
            foreach (var goalDiagramRecord in goalDiagramRecords ?? Array.Empty<GoalDiagramRecord>())
            {
                goalDiagramRecord.studentName = goalSettingAndPlanningRecord.studentBrief.studentName;
                goalDiagramRecord.classCode = goalSettingAndPlanningRecord.studentDetailRecord.classCode;
                goalDiagramRecord.classNumber = goalSettingAndPlanningRecord.studentDetailRecord.classNumber;

                goalDiagramRecord.coachName = coachName;
                goalDiagramRecord.reportDate = reportDate;

                goalDiagramRecord.bigGoal = goalSettingAndPlanningRecord.bothGoalContext.bigGoal;
                goalDiagramRecord.rewardPlan = goalSettingAndPlanningRecord.rewardPlan;


                // The count keeps the full number selected while at most three are mapped; e.g.
                // four selected skills give a count of 4 with only the first three ids and names
                // filled.
                int executiveSkillCount = targetedExecutiveSkills.Length;
                goalDiagramRecord.executiveSkillCount = executiveSkillCount;

                if (executiveSkillCount >= 1)
                {
                    goalDiagramRecord.executiveSkillIdOne = targetedExecutiveSkills[0].id;
                    goalDiagramRecord.executiveSkillNameOne = reportLanguageCode == LanguageCode.ZH ? targetedExecutiveSkills[0].name.Tc : targetedExecutiveSkills[0].name.En;
                }
                if (executiveSkillCount >= 2)
                {
                    goalDiagramRecord.executiveSkillIdTwo = targetedExecutiveSkills[1].id;
                    goalDiagramRecord.executiveSkillNameTwo = reportLanguageCode == LanguageCode.ZH ? targetedExecutiveSkills[1].name.Tc : targetedExecutiveSkills[1].name.En;
                }
                if (executiveSkillCount >= 3)
                {
                    goalDiagramRecord.executiveSkillIdThree = targetedExecutiveSkills[2].id;
                    goalDiagramRecord.executiveSkillNameThree = reportLanguageCode == LanguageCode.ZH ? targetedExecutiveSkills[2].name.Tc : targetedExecutiveSkills[2].name.En;
                }
            }

            return goalDiagramRecords;
        }



        public CoachingGoalSettingModel SupplyData(IEnumerable<object> data)
        {
            // Replaces any earlier data; Cast throws if an element is not a CoachingGoalSetting.
            // Returning this allows chaining into Retrieve.
            this.data = data.Cast<CoachingGoalSetting>().ToArray();
            return this;
        }
    }
}

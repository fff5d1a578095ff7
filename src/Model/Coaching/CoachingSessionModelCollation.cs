/*
 * Loads and saves the coaching sessions of one student. The per-student keys it uses are held in
 * the shared Session.studentKeys dictionary. The constructor takes three keys for fixed sequences
 * into the instance. Retrieve then runs a batch of selects in one RepositoryAgent call, reads the
 * result sets by position, passes those keys to the goal, small-goal and reward-plan models, and
 * assembles a CoachingSessionContext, caching executive-skill and tool-category records between
 * calls. Submit, UpdatePartially and SavePartially each get a key per (student, sequence) index
 * through GenerateStudentKeyWhenNeeded, build entities with it and run their writes plus any new
 * StudentRecovery rows in one batch. A newly generated key is put into Session.studentKeys only
 * after that batch succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ECOPES.Entity;
using ECOPES.Engine.Encryption;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Model.Tool;
using ECOPES.Model.Rubric;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using ECOPES.Record.Tool;
using ECOPES.Repository;

namespace ECOPES.Model.Coaching
{
    public class CoachingSessionModelCollation
    {
        /// <summary>
        /// The student every instance method works for; the static methods take the student id from
        /// their arguments instead.
        /// </summary>
        private readonly int studentId;
        /// <summary>
        /// One key per entry of SEQUENCES, filled by the constructor; Retrieve passes index 0 to
        /// the goal setting, 1 to the small goals and 2 to the reward plan.
        /// </summary>
        private readonly byte[][] studentKeys = new byte[KEY_LENGTH][];
        /// <summary>
        /// Paired with studentId to form the Session.studentKeys indices (studentId, 21),
        /// (studentId, 22) and (studentId, 23).
        /// </summary>
        private static readonly int[] SEQUENCES = [21, 22, 23];
        /// <summary>
        /// Sizes studentKeys and bounds the constructor loop; it must not exceed the length of
        /// SEQUENCES, or SEQUENCES[index] throws.
        /// </summary>
        private const int KEY_LENGTH = 3;
        /// <summary>
        /// Added to a session id to form the index of the key used for plans and evaluations; for
        /// example, session 4 uses sequence 204.
        /// </summary>
        private static readonly int SEQUENCE_BASE_COMMON = 200;
        /// <summary>
        /// Reference data cached on this instance: the first Retrieve loads it, and while both
        /// fields stay non-null later calls only rerun RefreshSelected on it.
        /// </summary>
        private ExecutiveSkillRecord[] executiveSkillRecords;
        private ToolCategoryDetailRecord[] toolCategoryDetailRecords;

        /// <summary>
        /// Reads Session.studentKeys at each of the three indices, so those entries are expected to
        /// exist. The key produced by Shorten is kept here and also written back to the dictionary,
        /// so later readers of that index get the same bytes.
        /// </summary>
        public CoachingSessionModelCollation(int studentId)
        {
            this.studentId = studentId;
            for (int index = 0; index < KEY_LENGTH; index++)
            {
                (int, int) key = (studentId, SEQUENCES[index]);
                EncryptionExtension.Shorten(Session.studentKeys[key], out studentKeys[index]);
                Session.studentKeys[key] = studentKeys[index];
            }
        }

        /// <summary>
        /// Commands are added in a fixed order and their result sets are read back by that
        /// position, so inserting or reordering a command shifts every sets[n] below. Returns null
        /// with the agent's status if the query fails, or with status F012 when required data is
        /// missing.
        /// </summary>
        public CoachingSessionContext Retrieve(int sessionId, out (string message, string details) status)
        {
            // The same list instance is handed to the core-session, reward-plan and last-plan
            // selects.
            List<object> incompleteSessions = new List<object>(capacity: 80);

            List<Command> commands = new List<Command>(capacity: 12)
            {
                CoachingSessionModel.SelectDetailCommand(studentId, sessionId),
                CoachingSessionModel.SelectCoreCommand(studentId, incompleteSessions),
                CoachingGoalSettingModel.SelectCommand(studentId),
                CoachingSmallGoalModel.SelectCommand(studentId, sessionId),
                CoachingRewardPlanModel.SelectCommand(studentId, incompleteSessions, sessionId),
                CoachingPlanModel.SelectCommand(studentId, sessionId),
                CoachingPlanModel.SelectLastCommand(studentId, incompleteSessions, sessionId),
                CoachingEvaluationModel.SelectCommand(studentId, sessionId),
                StudentDetailModel.SelectCommand(studentId)
            };

            // These three commands are added only while a cache is empty and must stay last, so
            // that they become sets[9], sets[10] and sets[11].
            if (executiveSkillRecords == null || toolCategoryDetailRecords == null)
            {
                commands.Add(RubricExecutiveSkillModel.SelectCommand());
                commands.Add(ToolCategoryModel.SelectCommand());
                commands.Add(ToolSubCategoryItemModel.SelectCommand());
            }

            RepositoryAgent agent = new RepositoryAgent(commands);
            status = agent.Execute(true);
            if (status.IsSuccess() == false)
            {
                return null;
            }

            var sets = agent.resultSets;

            // Each of these three reads uses the key of the matching SEQUENCES entry.
            CoachingGoalSettingRecord currentGoalSetting = new CoachingGoalSettingModel().SupplyData(sets[2]).Retrieve(studentKeys[0], true);
            CoachingSmallGoalRecord[] smallGoalRecords = new CoachingSmallGoalModel().SupplyData(sets[3]).Retrieve(studentKeys[1]);
            string rewardPlan = new CoachingRewardPlanModel().SupplyData(sets[4]).Retrieve(studentKeys[2]);

            // The core set and the detail set feed one model, which later also supplies the
            // briefs, previous dates, first session date and next evaluation session.
            CoachingSessionModel sessionModel = new CoachingSessionModel().SupplyData(sets[1]).SupplyExtraData(sets[0]);
            CoachingSessionRecord sessionRecord = sessionModel.RetrieveCurrent();

            StudentDetailRecord studentDetail = new StudentDetailModel().SupplyData(sets[8]).RetrieveSingle();

            // A missing required record is reported as F012, not as the agent's status.
            if (currentGoalSetting == null
               || smallGoalRecords == null
               || rewardPlan == null
               || sessionRecord == null
               || studentDetail == null)
            {
                status = ("F012", null);
                return null;
            }
            
            // Same condition as when the commands were built, so sets[9] to sets[11] exist in this
            // branch. If no tool categories come back, toolCategoryDetailRecords stays null, and
            // the next Retrieve on this instance queries all reference data again.
            if (executiveSkillRecords == null || toolCategoryDetailRecords == null)
            {
                executiveSkillRecords = new RubricExecutiveSkillModel().SupplyData(sets[9])
                                                                       .RetrieveAsRecords(currentGoalSetting.relatedExecutiveSkills);

                ToolCategoryRecord[] toolCategoryRecords = new ToolCategoryModel().SupplyData(sets[10])
                                                                                  .Retrieve(executiveSkillRecords);
                if (toolCategoryRecords.Length == 0)
                {
                    toolCategoryDetailRecords = null;
                }
                else
                {
                    toolCategoryDetailRecords = new ToolSubCategoryItemModel().SupplyData(sets[11])
                                                                              .RetrieveAsContext(toolCategoryRecords);
                    ToolSubCategoryItemModel.RefreshSelected(toolCategoryDetailRecords, currentGoalSetting.relatedExecutiveSkills);
                }
            }
            else
            {
                // With both caches present, only RefreshSelected is run against the current goal
                // setting's related executive skills.
                RubricExecutiveSkillModel.RefreshSelected(executiveSkillRecords, currentGoalSetting.relatedExecutiveSkills);
                ToolSubCategoryItemModel.RefreshSelected(toolCategoryDetailRecords, currentGoalSetting.relatedExecutiveSkills);
            }

            CoachingSessionBrief[] viewableSessionBriefs = sessionModel.RetrieveBrief();
            // Only briefs up to the one after the latest submitted one are exposed. For example,
            // latestSubmittedId 3 keeps the first 4 briefs. The timeline below still receives
            // every viewable brief.
            CoachingSessionBrief[] sessionBriefs = viewableSessionBriefs.Take(sessionModel.latestSubmittedId + 1).ToArray();

            // One lookup yields the last session record plus the last regular coaching and interim
            // evaluation dates.
            var lastSession = sessionModel.GetPreviousSessionDate();
            CoachingSessionRecord lastCoachingSession = lastSession.lastSession;
            DateTime? lastRegularCoachingDate = lastSession.lastRegularCoaching;
            DateTime? lastInterimEvaluationDate = lastSession.lastInterimEvaluation;

            // A non-supervisor edits an unsubmitted session. Supervisors, and anyone viewing a
            // submitted session, only view it.
            Access access = !SupervisorModel.SUPERVISOR_ID.Contains(Session.currentUserId)
                              && sessionRecord.submissionTime == null
                            ? Access.EDIT
                            : Access.VIEW;

            IList<CoachingSessionSmallGoalContext> smallGoalContexts = null;

            // Regular sessions build the small goal contexts from the previous plans (sets[6]) and
            // the current plans (sets[5]). Interim and final sessions build them from the
            // evaluations (sets[7]) instead.
            if (sessionRecord.sessionType == SessionType.REGULAR)
            {
                CoachingPlanModel coachingPlanModel = new CoachingPlanModel().SupplyData(sets[6])
                                                                             .SupplyCurrentData(sets[5]);

                // A submitted session is read-only here, an unsubmitted one is editable.
                smallGoalContexts = coachingPlanModel.RetrieveCurrentAndLast(smallGoalRecords,
                                                                             sessionId,
                                                                             hasSubmitted: sessionRecord.submissionTime != null,
                                                                             lastRegularCoachingDate);
            }
            else
            {
                CoachingEvaluationModel evaluationModel = new CoachingEvaluationModel().SupplyData(sets[7]);
                evaluationModel.RetrievePreparation(sessionId,
                                                    sessionRecord.sessionType,
                                                    hasCurrentSessionSubmitted: sessionRecord.submissionTime != null,
                                                    lastRegularCoachingDate);
                // In this branch the first returned context is the big goal, which is split off
                // below.
                smallGoalContexts = evaluationModel.RetrieveCurrent(currentGoalSetting.bigGoal, smallGoalRecords);
            }

            // Either branch can yield null, which is reported as F012.
            if (smallGoalContexts == null)
            {
                status = ("F012", null);
                return null;
            }

            CoachingSessionBrief nextSessionBrief = null;
            CoachingSessionSmallGoalContext goalContext = null;
            CoachingTimelineContext timelineContext = null;

            // Only regular sessions look up the next evaluation session. Evaluation sessions move
            // the big goal out of the list, so smallGoals holds only small goals, and Submit
            // prepends bigGoalContext again.
            if (sessionRecord.sessionType == SessionType.REGULAR)
            {
                nextSessionBrief = sessionModel.GetNextEvaluationSession();
            }
            else
            {
                goalContext = smallGoalContexts[0];
                smallGoalContexts.RemoveAt(0);

                // The timeline gets every viewable brief, not the truncated sessionBriefs.
                timelineContext = CoachingTimelineContext.Create(currentGoalSetting,
                                                                 sessionRecord.sessionType,
                                                                 viewableSessionBriefs);
                // Retrieve only gets here with a loaded goal setting, so both the timeline and
                // BothGoalContext mark it as passed.
                timelineContext.hasGoalSettingPassed = true;
                timelineContext.access = access;
            }

            // For regular sessions bigGoalContext stays null, and smallGoals wraps the list after
            // the big goal was removed.
            BothGoalContext bothGoalContext = new BothGoalContext()
            {
                bigGoal = currentGoalSetting.bigGoal,
                executiveSkillRecords = this.executiveSkillRecords,
                smallGoals = new System.Collections.ObjectModel.ObservableCollection<CoachingSmallGoalContext>(smallGoalContexts),
                bigGoalContext = goalContext,
                access = access,
                isSettingGoal = false,
                hasGoalSettingPassed = true
            };

            // Gives the big goal context a back reference to the context that holds it.
            if (goalContext != null)
            {
                goalContext.parent = bothGoalContext;
            }

            CoachingSessionContext returnValue = new CoachingSessionContext()
            {
                evaluation = sessionRecord.evaluation ?? "",
                anticipation = sessionRecord.anticipation ?? "",
                futurePlan = sessionRecord.futurePlan ?? "",
                remark = sessionRecord.remark ?? "",
                rewardPlan = rewardPlan,
                viewableSessionBriefs = sessionBriefs,
                lastCoachingSession = lastCoachingSession,
                lastRegularCoachingDate = lastRegularCoachingDate,
                lastInterimEvaluationDate = lastInterimEvaluationDate,
                firstSessionDate = sessionModel.firstSessionDate,
                nextEvaluationSession = nextSessionBrief,
                bothGoalContext = bothGoalContext,
                coachingTimelineContext = timelineContext,
                studentBrief = Session.studentBriefs[studentId],
                studentDetailRecord = studentDetail,
                toolCategoryDetailRecords = this.toolCategoryDetailRecords,
            };

            // Copies the session properties listed in PROPERTY_NAMES_CONTEXT onto the assembled
            // context, which is then returned.
            return sessionRecord.CopyPropertiesTo(returnValue, CoachingSessionModel.PROPERTY_NAMES_CONTEXT);
        }

        /// <summary>
        /// Saves a whole session in one batch, building its parts by session type. Keys that this
        /// call generates are published to Session.studentKeys only if the batch succeeds.
        /// </summary>
        public (string message, string details) Submit(CoachingSessionContext coachingSessionContext)
        {
            // Same value as the field, shadowed for the local code below.
            int studentId = this.studentId;
            int sessionId = coachingSessionContext.sessionId;
            SessionType sessionType = coachingSessionContext.sessionType;
            
            (int entity, int sequence) studentKeyIndex = (studentId, SEQUENCE_BASE_COMMON + sessionId);
            // The key at sequence 200 + sessionId is used for plans and evaluations
            // (pendingStudentKey1).
            StudentRecovery[] studentRecoverys1 = GenerateStudentKeyWhenNeeded(studentKeyIndex, out byte[] pendingStudentKey1);

            // Reuses studentKeyIndex for the session-text key; the variable keeps this sequence
            // until after the save, where it is reset for the first key.
            studentKeyIndex.sequence = CoachingSession.KEY_SEQUENCE_BASE + sessionId;
            StudentRecovery[] studentRecoverys2 = GenerateStudentKeyWhenNeeded(studentKeyIndex, out byte[] pendingStudentKey2);

            
            // Session texts are built with the second key.
            CoachingSession coachingSession = new CoachingSessionModel().Generate(coachingSessionContext, pendingStudentKey2);

            CoachingSmallGoalRecord[] smallGoals = null;
            CoachingSmallGoal[] bigGoal = null;
            CoachingPlanRecord[] smallGoalPlans = null;
            CoachingPlan[] plans = null;
            CoachingEvaluation[] evaluations = null;
            CoachingRewardPlan rewardPlan = null;

            // Cast is lazy and throws InvalidCastException on enumeration if any goal is of
            // another type.
            IEnumerable<CoachingSessionSmallGoalContext> smallGoalContexts = coachingSessionContext.bothGoalContext.smallGoals.Cast<CoachingSessionSmallGoalContext>();


            int totalNumberOfSmallGoals = 0;
            switch (sessionType)
            {
                case SessionType.REGULAR:
                    // Regular: contexts marked for review update their existing plans, and
                    // in-progress contexts get new plans with the first key.
                    CoachingSessionSmallGoalContext[] reviewingContexts = smallGoalContexts.Where(s => s.isReviewingInRegularCoaching)
                                                                                               .ToArray();
                    smallGoalPlans = CoachingPlanModel.GenerateUpdate(studentId, reviewingContexts);

                    CoachingSessionSmallGoalContext[] newSmallGoalContexts = smallGoalContexts.Where(o => o.isInProgress == true)
                                                                                              .ToArray();
                    plans = new CoachingPlanModel().Generate(studentId, sessionId, newSmallGoalContexts, pendingStudentKey1);

                    // Only the first session also updates the small goals themselves.
                    if (coachingSessionContext.sessionId == 1)
                    {
                        smallGoals = CoachingSmallGoalModel.GenerateUpdate(studentId, smallGoalContexts);
                    }
                    break;


                case SessionType.INTERIM:
                    // The big goal is put first. The sequence is lazy and is enumerated again by
                    // Generate, GenerateUpdate and Max.
                    IEnumerable<CoachingSessionSmallGoalContext> previouslyCreatedSmallGoalContexts = smallGoalContexts.Where(s => s.wasPreviouslyCreated)
                                                                                                                      .Prepend(coachingSessionContext.bothGoalContext.bigGoalContext);

                    evaluations = new CoachingEvaluationModel().Generate(studentId, sessionId, previouslyCreatedSmallGoalContexts, pendingStudentKey1);
                    smallGoals = CoachingSmallGoalModel.GenerateUpdate(studentId, previouslyCreatedSmallGoalContexts);


                    IEnumerable<CoachingSessionSmallGoalContext> newlyCreatedSmallGoalContexts = smallGoalContexts.Where(s => s.wasPreviouslyCreated == false);
                    // New goals are numbered after the highest existing id. For example, existing
                    // ids 0, 1 and 2 give 3, and UpsertDeleteCommand below receives 2.
                    totalNumberOfSmallGoals = previouslyCreatedSmallGoalContexts.Max(o => o.smallGoalId) + 1;
                    // The new goals and the reward plan use keys already in Session.studentKeys at
                    // their KEY_SEQUENCE indices; none are generated here, so those entries must
                    // exist.
                    bigGoal = new CoachingSmallGoalModel().GeneratePartially(studentId,
                                                                             totalNumberOfSmallGoals,
                                                                             newlyCreatedSmallGoalContexts,
                                                                             Session.studentKeys[(studentId, CoachingSmallGoal.KEY_SEQUENCE)]);
                    rewardPlan = new CoachingRewardPlanModel().GenerateSingle(coachingSessionContext, Session.studentKeys[(studentId, CoachingRewardPlan.KEY_SEQUENCE)]);
                    break;


                // Final: an evaluation is generated for every goal, big goal first, and nothing
                // else changes.
                case SessionType.FINAL:
                    IEnumerable<CoachingSessionSmallGoalContext> allSmallGoalContexts = smallGoalContexts.Prepend(coachingSessionContext.bothGoalContext.bigGoalContext);
                    evaluations = new CoachingEvaluationModel().Generate(studentId, sessionId, allSmallGoalContexts, pendingStudentKey1);
                    break;
            }


            // The detail select and the session upsert lead the batch, the dependent writes
            // follow, and the recovery rows come last.
            List<Command> commands = new List<Command>(capacity: 30)
            {
                CoachingSessionModel.SelectDetailCommand(studentId, sessionId),

                // add session
                CoachingSessionModel.UpsertCommand(coachingSession)
            };

            if (smallGoals != null)
            {
                commands.AddRange(CoachingSmallGoalModel.UpdateCommands(studentId, smallGoals));
            }

            if (bigGoal != null) // create remaining small goals (for interim)
            {
                // Receives the highest existing small goal id before the new goals are upserted.
                commands.Add(CoachingSmallGoalModel.UpsertDeleteCommand(studentId, totalNumberOfSmallGoals - 1));
                commands.Add(CoachingSmallGoalModel.UpsertCommand(bigGoal));
            }

            if (smallGoalPlans != null) // update current small goal plan
            {
                commands.AddRange(CoachingPlanModel.UpdateCommands(smallGoalPlans));
            }

            if (plans != null)
            {
                // Deleting this session's plans first makes the upsert replace them as a whole.
                commands.Add(CoachingPlanModel.DeleteCommand(studentId, sessionId));
                commands.Add(CoachingPlanModel.UpsertCommand(plans));
            }

            if (evaluations != null)
            {
                commands.Add(CoachingEvaluationModel.UpsertCommand(evaluations));
            }

            if (rewardPlan != null)
            {
                commands.Add(CoachingRewardPlanModel.UpsertCommand(rewardPlan));
            }

            if (studentRecoverys2 != null)
            {
                commands.AddRange(StudentRecoveryModel.UpsertCommands(studentRecoverys2));
            }

            if (studentRecoverys1 != null)
            {
                commands.AddRange(StudentRecoveryModel.UpsertCommands(studentRecoverys1));
            }

            // On failure the status is returned before any generated key is published, so the
            // session dictionary keeps its earlier state for those indices.
            RepositoryAgent agent = new RepositoryAgent(commands);
            (string message, string details) status = agent.Execute(false);
            if (status.IsSuccess() == false)
            {
                return status;
            }

            if (studentRecoverys2 != null)
            {
                // studentKeyIndex still holds the session-text sequence set earlier.
                Session.studentKeys[studentKeyIndex] = pendingStudentKey2;
            }

            if (studentRecoverys1 != null)
            {
                // Resets the index to the plan and evaluation sequence before publishing the first
                // key.
                studentKeyIndex.sequence = SEQUENCE_BASE_COMMON + sessionId;
                Session.studentKeys[studentKeyIndex] = pendingStudentKey1;
            }

            return status;
        }

        /// <summary>
        /// Returns the next session brief of the given type, or null with StatusExtension.ERROR
        /// when none is found. A null type also requires the goal setting to be submitted first.
        /// </summary>
        public static CoachingSessionBrief GetNextSessionByType(int studentId, SessionType? sessionType, out (string message, string details) status)
        {
            List<Command> commands = new List<Command>(capacity: 2)
            {
                CoachingSessionModel.SelectCoreCommand(studentId, null)
            };

            // The goal setting is queried only for a null type, so resultSets[1] exists only in
            // that case.
            if (sessionType == null)
            {
                commands.Add(CoachingGoalSettingModel.SelectCommand(studentId));
            }

            RepositoryAgent agent = new RepositoryAgent(commands);
            status = agent.Execute(true);
            if (status.IsSuccess() == false)
            {
                return null;
            }

            if (sessionType == null)
            {
                var goalSetting = new CoachingGoalSettingModel().SupplyData(agent.resultSets[1]);
                // Anything but true, including a missing value, counts as not submitted.
                if (goalSetting.hasSubmitted != true)
                {
                    status = StatusExtension.ERROR;
                    return null;
                }
            }

            CoachingSessionBrief returnValue = new CoachingSessionModel().SupplyData(agent.resultSets[0])
                                                                         .GetNextSessionByType(sessionType);
            if (returnValue == null)
            {
                status = StatusExtension.ERROR;
                return null;
            }
            return returnValue;
        }

        /// <summary>
        /// Rewrites only the session texts. The student id comes from the context's studentBrief,
        /// not from an instance.
        /// </summary>
        public static (string message, string details) UpdatePartially(CoachingSessionContext coachingSessionContext)
        {
            int studentId = coachingSessionContext.studentBrief.id;
            int sessionId = coachingSessionContext.sessionId;

            (int entity, int sequence) studentKeyIndex = (studentId, CoachingSession.KEY_SEQUENCE_BASE + sessionId);
            StudentRecovery[] studentRecoverys = GenerateStudentKeyWhenNeeded(studentKeyIndex, out byte[] pendingStudentKey);

            // Only the properties in PROPERTY_NAMES_TEXTS are copied, so the update carries the
            // texts and the two ids.
            CoachingSessionRecord sessionRecord = coachingSessionContext.CopyPropertiesTo(new CoachingSessionRecord(), CoachingSessionModel.PROPERTY_NAMES_TEXTS);
            Command command = CoachingSessionModel.UpdateTextCommand(new CoachingSession()
            {
                studentId = studentId,
                sessionId = sessionId
            }.EncryptFrom(sessionRecord,
            pendingStudentKey));
            
            // Publishes a generated key only after the update succeeds.
            return SaveToDatabase(new List<Command>(capacity: 3) { command }, studentRecoverys, studentKeyIndex, pendingStudentKey);
        }


        /// <summary>
        /// Saves one goal's plan (regular) or evaluation (interim or final) with the same key index
        /// that Submit uses for plans and evaluations.
        /// </summary>
        public static (string message, string details) SavePartially(CoachingSessionSmallGoalContext context, SessionType sessionType)
        {
            int studentId = context.studentId;
            int sessionId = context.sessionId;
            int smallGoalId = context.smallGoalId;

            (int entity, int sequence) studentKeyIndex = (studentId, SEQUENCE_BASE_COMMON + sessionId);
            StudentRecovery[] studentRecoverys = GenerateStudentKeyWhenNeeded(studentKeyIndex, out byte[] pendingStudentKey);

            Command command = default;

            if (sessionType == SessionType.REGULAR)
            {
                CoachingPlanRecord record = new CoachingPlanRecord()
                {
                    plan = context.currentPlan
                };

                CoachingPlan coachingPlan = new CoachingPlan()
                    {
                        studentId = studentId,
                        sessionId = sessionId,
                        smallGoalId = smallGoalId
                    }.EncryptFrom(
                    record,
                    pendingStudentKey);

                command = CoachingPlanModel.UpsertCommand(new CoachingPlan[] { coachingPlan });
            }
            else
            {
                CoachingEvaluationRecord record = new CoachingEvaluationRecord()
                {
                    progress = context.progress
                };

                CoachingEvaluation coachingEvaluation = new CoachingEvaluation()
                {
                    studentId = studentId,
                    sessionId = sessionId,
                    smallGoalId = smallGoalId
                }.EncryptFrom(record,
                pendingStudentKey);

                // Attainment is assigned on the entity after EncryptFrom, so it is not part of the
                // record passed to it.
                coachingEvaluation.attainment = context.attainment;
                command = CoachingEvaluationModel.UpsertCommand(new CoachingEvaluation[] { coachingEvaluation });
            }

            return SaveToDatabase(new List<Command>(capacity: 3) { command }, studentRecoverys, studentKeyIndex, pendingStudentKey);
        }


        /// <returns>StudentRecovery[] if they need to be upserted after normal Coaching Session procedure</returns>
        private static StudentRecovery[] GenerateStudentKeyWhenNeeded((int entity, int sequence) index, out byte[] pendingStudentKey)
        {
            // An existing key is replaced at once by the output of Shorten and no recovery rows
            // are needed. The caller must save any returned rows before it puts the generated key
            // into Session.studentKeys.
            if (Session.studentKeys.ContainsKey(index))
            {
                EncryptionExtension.Shorten(Session.studentKeys[index], out pendingStudentKey);
                Session.studentKeys[index] = pendingStudentKey;
                return null;
            }

            int userId = Session.currentUserId;
            // Supervisors can read existing keys but get UnauthorizedAccessException when a new
            // one would be needed.
            if (SupervisorModel.SUPERVISOR_ID.Contains(userId))
            {
                throw new UnauthorizedAccessException("Only coach can generate student key!");
            }

            StudentRecoveryModel recovery = new StudentRecoveryModel()
            {
                allPublicKeys = Session.allPublicKeys
            };

            // The new key has EncryptionEngine.AES_KEY_SIZE random bytes, and recovery rows for it
            // are prepared against every public key held in Session.allPublicKeys.
            EncryptionEngine.GenerateRandomBytes(EncryptionEngine.AES_KEY_SIZE, out pendingStudentKey);
            recovery.PrepareStudentKeyRecoverys(index.entity, index.sequence, userId, pendingStudentKey);
            return recovery.data;
        }

        /// <summary>
        /// Appends the recovery rows after the caller's commands and runs them as one batch.
        /// </summary>
        private static (string message, string details) SaveToDatabase(List<Command> commands, StudentRecovery[] studentRecoverys, (int entity, int sequence) index, byte[] pendingStudentKey)
        {
            if (studentRecoverys != null)
            {
                commands.AddRange(StudentRecoveryModel.UpsertCommands(studentRecoverys));
            }

            RepositoryAgent agent = new RepositoryAgent(commands);
            (string message, string details) status = agent.Execute(false);
            if (status.IsSuccess() == false)
            {
                return status;
            }

            // The pending key is published only when it was newly generated and the batch
            // succeeded.
            if (studentRecoverys != null)
            {
                Session.studentKeys[index] = pendingStudentKey;
            }

            return status;
        }
    }
}

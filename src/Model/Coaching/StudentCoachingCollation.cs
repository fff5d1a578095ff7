/*
 * Builds student list rows for supervisors. Retrieve runs one repository batch for the current
 * user's detail, the students and their yearly first and final session dates, decrypts the first
 * two and left-joins the dates onto each student. SupplyInformation takes such rows for one school
 * year, joins them with the cached student and coach briefs in Session, sorts and numbers them,
 * and stamps report header fields on the first row.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Model.Users;
using ECOPES.Record;
using ECOPES.Record.Coaching;
using ECOPES.Record.Student;
using ECOPES.Record.Users;
using ECOPES.Repository;
using System;
using System.Linq;
using static ECOPES.Model.Extension.EntityExtension;

namespace ECOPES.Model.Coaching
{
    /// <summary>
    /// Object contains class of CoachName, SchoolName and StudentSummary used in 4.5, 4.9, 4.10 and 5.4.12.1
    /// </summary>
    public class StudentCoachingCollation
    {
        /// <summary>
        /// Represent property names with blank value
        /// </summary>
        public static readonly string[] PROPERTY_NAMES_RETRIEVED = new string[] { "classCode", "classNumber", "firstSessionDate", "finalSessionDate" };

        /// <summary>
        /// Retrieve the school years of the students held in the session
        /// </summary>
        /// <returns>Array of School Year</returns>
        public static int[] PrepareSchoolYears()
        {
            // Distinct cached school years, newest first: years 5, 7, 5 give [7, 5].
            return Session.studentBriefs.Values.AsParallel().Select(s => s.schoolYear).Distinct().OrderByDescending(s => s).ToArray();
        }

        /// <summary>
        /// Retrieve the list of Student detail
        /// </summary>
        /// <returns>StudentListRecord Array</returns>
        public static StudentListRecord[] Retrieve(out ValueTuple<string, string> status)
        {
            string schoolName = null;
            int user_id = Session.currentUserId;
            if (SupervisorModel.IsCoach(user_id))
            {
                throw new InvalidOperationException("Only supervisor can retrieve student list!");
            }
            // Results come back in command order, so resultSets 0, 1 and 2 hold the user detail,
            // the students and the session summaries.
            RepositoryAgent repositoryAgent = new(new Command[]
            {
                UserDetailModel.SelectCommand(user_id),
                StudentDetailModel.SelectCommand(user_id, []),
                CoachingSessionModel.EnquiryYearlyEndpointsCommand(true)
            });
            status = repositoryAgent.Execute(true);
            if (!status.IsSuccess())
            {
                return null;
            }

            // The user detail is decrypted with the current user's key from Session.userKeys,
            // looked up by user id and the user detail key sequence.
            UserDetailRecord userDetail = new UserDetailModel().SupplyData(repositoryAgent.resultSets[0]).RetrieveSingle(Session.userKeys[new ValueTuple<int, int>(user_id, UserDetail.KEY_SEQUENCE)]);
            StudentDetailRecord[] students = new StudentDetailModel().SupplyData(repositoryAgent.resultSets[1]).Retrieve();
            // If either one fails to decrypt, the method sets status F012 and returns null, not a
            // partial list.
            if (userDetail is null || students is null)
            {
                status = new ValueTuple<string, string>("F012", "User Detail or Student Detail cannot be decrypted.");
                return null;
            }

            CoachingSessionSummaryRecord[] coachingSessionSummaryRecords = repositoryAgent.resultSets[2].Cast<CoachingSessionSummaryRecord>().ToArray();
            schoolName = userDetail.schoolName;
            // GroupJoin plus DefaultIfEmpty is a left join: a student without summaries gets one
            // row with null dates, and a student with several summaries gets a row per summary.
            return students.AsParallel().GroupJoin(coachingSessionSummaryRecords.AsParallel(), s => s.id, e => e.studentId, (s, sGroup) => new
            {
                s,
                sGroup
            }).SelectMany(a => a.sGroup.DefaultIfEmpty(), (a, e) =>
            {
                StudentDetailRecord s = a.s;
                StudentListRecord studentListRecord = new()
                {
                    studentId = a.s.id,
                    firstSessionDate = e?.firstSessionDate,
                    finalSessionDate = e?.finalSessionDate,
                    schoolName = schoolName,
                };
                // Core student fields listed in StudentDetailModel.PROPERTY_NAMES_CORE are copied
                // onto the row.
                return s.CopyPropertiesTo(studentListRecord, StudentDetailModel.PROPERTY_NAMES_CORE);
            }).ToArray();
        }

        /// <summary>
        /// Retrieve the Student record from student record enquiry 5.4.12.1 and student summary Enquiry 4.5
        /// Supply all informations for 4.9 and 4.10
        /// </summary>
        /// <param name="studentListRecords">4.5 or 5.4.12.1 record</param>
        /// <param name="schoolYear">seleced school year</param>
        /// <returns></returns>
        public static StudentListRecord[] SupplyInformation(StudentListRecord[] studentListRecords, int schoolYear)
        {
            // The inner Join drops students of the year whose coachId has no user brief.
            StudentListRecord[] records = Session.studentBriefs.Values.AsParallel().Where(s => s.schoolYear == schoolYear).Join(Session.userBriefs.Values.AsParallel(), s => s.coachId, u => u.id, (s, u) => new
            {
                s,
                u,
            }).GroupJoin(studentListRecords.AsParallel(), a => a.s.id, r => r.studentId, (a, sGroup) =>
            {
                // No matching input row gives a blank record with null class and dates; two rows
                // for one student make SingleOrDefault throw.
                StudentListRecord studentListRecord = sGroup.DefaultIfEmpty().SingleOrDefault() ?? new StudentListRecord();
                // Only the PROPERTY_NAMES_RETRIEVED fields come from the input row; identity and
                // coach name come from the briefs.
                return studentListRecord.CopyPropertiesTo(new StudentListRecord
                {
                    studentId = a.s.id,
                    studentName = a.s.studentName,
                    coachId = a.s.coachId,
                    coachName = a.u.name
                },
                PROPERTY_NAMES_RETRIEVED
                );
            }).OrderBy(r => String.IsNullOrEmpty(r.classCode)).ThenBy(r => r.classCode).ThenBy(r => String.IsNullOrEmpty(r.classNumber)).ThenBy(r => r.classNumber).ThenBy(r => String.IsNullOrEmpty(r.studentName)).ThenBy(r => r.studentName).Select((r, i) =>
            {
                // After sorting blanks last on class code, class number and name, rows are
                // numbered from 1: classes 1A, 1B and blank get 1, 2, 3.
                r.sequence = i + 1;
                return r;
            }).ToArray();

            // Header fields go on the first row only; no students for the year, or an empty input,
            // makes these accesses throw.
            records[0].schoolYear = schoolYear;
            records[0].reportDate = DateTimeOffset.Now;
            records[0].schoolName = studentListRecords[0].schoolName;

            int supervisorId = Session.currentUserId;
            // The current user's id is looked up in userBriefs under key 0; other supervisor ids
            // use their own key.
            records[0].supervisorNames = SupervisorModel.SUPERVISOR_ID.Select(id => Session.userBriefs[id == supervisorId ? 0 : id].name).ToArray();
            return records;
        }
    }
}

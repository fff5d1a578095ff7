/*
 * Builds repository commands that find, upsert and delete each student's rubric questionnaire
 * state per area of concern, and turns stored rows into progress and report records.
 * RetrieveAsProgress needs SupplyData first. It starts with one record per area viewer and
 * overlays the submission times from the rows. SetSubmissionTime runs an upsert straight away
 * through RepositoryAgent. Transform flattens a needs-assessment context into one average-rating
 * row per questionnaire. It puts each skill rating into a property named after the skill id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using ECOPES.Entity;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Rubric;
using ECOPES.Repository;

namespace ECOPES.Model.Rubric;


public class StudentRubricQuestionnaireModel : IBaseModel<StudentRubricQuestionnaire,StudentRubricQuestionnaireModel> {
    public StudentRubricQuestionnaire[] data { get; private set; } = null;
    /// <summary>
    /// Returns null for no rows. More than one row throws InvalidOperationException.
    /// </summary>
    public StudentRubricQuestionnaire datum => this.data.SingleOrDefault();


    #region Enquiry
    /// <summary>
    /// The ids are written into the condition text, and the area filter is added only when
    /// areaOfConcernId has a value.
    /// </summary>
    public static Command SelectCommand(int studentId, int? areaOfConcernId = null, List<object> result = null) => new Command(
        Manipulations.Find<StudentRubricQuestionnaire>,
        $" $.studentId = {studentId} " + (areaOfConcernId == null ? "" : $" AND $.areaOfConcernId = {areaOfConcernId} "),
        null,
        new Option { result = result });

    /// <summary>
    /// Every upsert marks the instructions as read. submissionTime has three states: null when
    /// isSubmitting has no value, the current local time when it is true, and DateTime.MinValue
    /// when it is false.
    /// </summary>
    public static Command UpsertCommand(int studentId, int areaOfConcernId, bool? isSubmitting = null) => new Command(
        Manipulations.Upsert<StudentRubricQuestionnaire>,
        null,
        new Lazy<IEnumerable<object>>(() => new object[] { new StudentRubricQuestionnaire {
            studentId = studentId,
            areaOfConcernId = areaOfConcernId,
            isInstructionRead = true,
            submissionTime = !isSubmitting.HasValue ? null : isSubmitting.Value ? DateTime.Now : DateTime.MinValue
            }
        }),
        null
    );
    #endregion
    #region Deletion
    public static Command DeleteCommand(int studentId) => new Command(
        Manipulations.Delete<StudentRubricQuestionnaire>,
        $" $.studentId = {studentId} ",
        null,
        null
    );

    /// <summary>
    /// The condition stops at "IN ". The list that follows comes from fromPrevious, which passes
    /// the previous step's output and studentsSetNumber to StudentDetailModel.UsePreviousStudents.
    /// </summary>
    public static Command DeleteBulkCommand(int studentsSetNumber) => new Command(
        Manipulations.Delete<StudentRubricQuestionnaire>,
        " $.studentId IN ", null, new Option { fromPrevious = (p, _) => Model.Student.StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) }
    );
    #endregion

    #region Fluent setter
    public StudentRubricQuestionnaireModel SupplyData(IEnumerable<object> data) {
        this.data = data.Cast<StudentRubricQuestionnaire>().ToArray();
        return this;
    }


    public StudentRubricQuestionnaireModel() {}
    #endregion

    #region Convert to Types defined in Record
    public StudentRubricQuestionnaireRecord[] RetrieveAsProgress(int studentId, AreaOfConcernViewer[] areaOfConcernViewers, HashSet<int> answeredAreaIds) {
        if (this.data == null) throw new InvalidOperationException("Supply data in `StudentRubricQuestionnaireModel` first!");

        // There is one record per viewer, keyed by area id. An area counts as empty when its id is
        // not in answeredAreaIds. Duplicate viewer ids make ToDictionary throw ArgumentException.
        var areaOfConcern_id_record = areaOfConcernViewers
            .Select(a => new StudentRubricQuestionnaireRecord {
                studentId = studentId,
                areaOfConcernId = a.id,
                abbreviation = a.abbreviation,
                name = a.name,
                isEmpty = !answeredAreaIds.Contains(a.id)
            }).ToDictionary(r => r.areaOfConcernId);
        foreach (var srq in this.data) {
            int areaOfConcernId = srq.areaOfConcernId;
            // A row for an area with no viewer throws KeyNotFoundException. When several rows
            // share an area, the last one's time is kept.
            areaOfConcern_id_record[areaOfConcernId].submissionTime = srq.submissionTime;
        }
        return areaOfConcern_id_record.Values
            .OrderBy(r => r.areaOfConcernId).ToArray();
    }


    /// <summary>
    /// Returns the pair from RepositoryAgent.Run unchanged.
    /// </summary>
    public static (string, string) SetSubmissionTime(int studentId, int areaOfConcernId, bool? isSubmitting) 
        => RepositoryAgent.Run(UpsertCommand(studentId, areaOfConcernId, isSubmitting));


    /// <summary>
    /// filterIndex 1 picks Traditional Chinese (the Chinese template); any other value picks English names. The report
    /// date is taken once so every row carries the same one.
    /// </summary>
    public static StudentAverageRatingRecord[] Transform(NeedsAssessmentResultContext needsAssessmentResultContext, int filterIndex) {
        LanguageCode language = filterIndex == 1 ? LanguageCode.ZH : LanguageCode.EN;
        string studentName = needsAssessmentResultContext.studentBrief.studentName;
        string classCode = needsAssessmentResultContext.classCode;
        string classNumber = needsAssessmentResultContext.classNumber;
        // The coach's name is looked up through Session once per call.
        string coachName = Session.GetUserBrief(needsAssessmentResultContext.studentBrief.coachId).name;
        string remark = needsAssessmentResultContext.remark;
        var reportDate = DateTimeOffset.Now;

        var len = needsAssessmentResultContext.questionnaireRatings.Length;
        var averageRatings = new StudentAverageRatingRecord[len];
        var type = typeof(StudentAverageRatingRecord);
        
        for (var i=0; i<len; i++) {
            var qr = needsAssessmentResultContext.questionnaireRatings[i];
            var averageRating = new StudentAverageRatingRecord {
                areaOfConcernId = qr.areaOfConcernId,
                areaOfConcernName = language != LanguageCode.ZH ? qr.name.En : qr.name.Tc,
                completionDate = qr.submissionTime > DateTime.MinValue ? qr.submissionTime : null,

                studentName = studentName,
                classCode = classCode,
                classNumber = classNumber,
                coachName = coachName,
                remark = remark,
                reportDate = reportDate
            };
            // A null ratings array is treated as empty, and null entries are skipped.
            foreach (var skillRating in qr.ratings ?? new StudentExecutiveSkillRatingRecord[0]) {
                if (skillRating == null) continue;

                // For example, executiveSkillId 3 targets the property "rating3", and the rating
                // is stored as a float. An id with no matching property makes GetProperty return
                // null, so SetValue throws.
                string executiveSkillKey = $"rating{skillRating.executiveSkillId}";
                type.GetProperty(executiveSkillKey).SetValue(averageRating, (float)skillRating.rating);
            }
            averageRatings[i] = averageRating;
        }
        return averageRatings;
    }

    #region For specific report: certificate
    /// <summary>
    /// Single throws if zero or more than one record has the area id. A null submission time also
    /// throws, so a certificate always gets a concrete date.
    /// </summary>
    public static DateTime GetSubmissionTime(StudentQuestionnaireRatingRecord[] studentQuestionnaireRatingRecords, int areaOfConcernId) {
        var submissionTime = studentQuestionnaireRatingRecords
            .Single(q => q.areaOfConcernId == areaOfConcernId).submissionTime;
        if (submissionTime == null)
            throw new InvalidOperationException("Submission time must not be null when exporting!");
        return submissionTime.Value;
    }
    #endregion
    #endregion
}

/*
 * Converts a student's rubric record between a plain StudentRecord and the encrypted StudentRubric
 * entity, and builds the repository commands that find, upsert and delete that entity. The
 * entity's id is the student id, so each student has at most one. SupplyData loads a query result
 * into datum, Retrieve decrypts it with the caller's key, and GenerateSingle goes the other way.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Student;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ECOPES.Model.Rubric {
    public class StudentRubricModel : IBaseModel<StudentRubric, StudentRubricModel> {

        /// <summary>
        /// Names the properties handed to DecryptOne in Retrieve; only id is listed.
        /// </summary>
        static readonly string[] PROPERTY_NAMES = [
            nameof(StudentRubric.id)
            ];

        public StudentRubric datum { get; set; }

        public StudentRubric[] data => [datum];

        /// <summary>
        /// Matches on the stored _id field against the student id, because GenerateSingle uses the
        /// student id as the entity id.
        /// </summary>
        public static Command SelectCommand(int studentId) => new(new(Manipulations.Find<StudentRubric>), $" $._{nameof(StudentRubric.id)} = {studentId} ");

        public static Command UpsertCommand(StudentRubric studentRubric) => Command.Create(new(Manipulations.Upsert<StudentRubric>), null, studentRubric);

        public static Command DeleteCommand(int studentId) => new(new(Manipulations.Delete<StudentRubric>), $" $._{nameof(StudentRubric.id)} = {studentId} ");

        /// <summary>
        /// The IN clause is left open here; the id list is filled from the previous command's
        /// result through UsePreviousStudents for the given set number.
        /// </summary>
        public static Command DeleteBulkCommand(int studentsSetNumber) => new(new(Manipulations.Delete<StudentRubric>), $" $._{nameof(StudentRubric.id)} IN ", null, new() { fromPrevious = (p, _) => StudentDetailModel.UsePreviousStudents(p, studentsSetNumber) });

        public StudentRubric GenerateSingle(StudentRecord studentRecord, byte[] exactKey) {
            if (exactKey == null) {
                throw new ArgumentNullException("Student key must not be null!");
            }

            return new StudentRubric {
                id = studentRecord.id,
            }.EncryptFrom(studentRecord, exactKey);
        }

        public StudentRecord Retrieve(byte[] exactKey) {
            // With no supplied entity an empty StudentRecord is returned rather than null.
            if (datum == null) return new();

            return datum.DecryptOne(new StudentRecord(), exactKey, PROPERTY_NAMES);
        }

        public StudentRubricModel SupplyData(IEnumerable<object> data) {
            // No element gives null, which Retrieve handles; more than one element makes
            // SingleOrDefault throw.
            this.datum = data.Cast<StudentRubric>().SingleOrDefault();
            return this;
        }
    }
}

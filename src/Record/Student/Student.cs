/*
 * Two plain data shapes for a student: a fuller detail record with class fields, and a brief that
 * keeps only id, coach, school year, name, status and creation time, used as the value type of
 * Session.studentBriefs.
 */
namespace ECOPES.Record.Student {

    public class StudentDetailRecord {

        public int id { get; set; }

        public int coachId { get; set; }

        public string studentName { get; set; } = null!;

        public string? classCode { get; set; }

        public string? classNumber { get; set; }

        public System.DateTime creationTime { get; set; }

        public int schoolYear { get; set; }

        public ECOPES.Entity.Status status { get; set; }
    }

    public class StudentBrief {
        public int id { get; set; }

        public int coachId { get; set; }

        public int schoolYear { get; set; }

        public string studentName { get; set; } = null!;

        public ECOPES.Entity.Status status { get; set; }

        public System.DateTime creationTime { get; set; }
    }
}

/*
 * Settable fields for a report header: student, class, coach, and a date with offset.
 */
using System;

namespace ECOPES.Record.Abstract
{
    public interface IReportRecord
    {
        string studentName { get; set; }
        string classCode { get; set; }
        string classNumber { get; set; }
        string coachName { get; set; }
        DateTimeOffset reportDate { get; set; }
    }
}

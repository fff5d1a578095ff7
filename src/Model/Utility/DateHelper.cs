/*
 * Works out the school year a date falls in and formats it as a "start/end" label.
 */
using System;

namespace ECOPES.Model.Utility;

public class DateHelper {
    public static int GetSchoolYear(bool isAdvanced, DateTime? dateTime = null) {
        var dateToConsider = dateTime ?? DateTime.Now;
        var (year, month, day) = (dateToConsider.Year, dateToConsider.Month, dateToConsider.Day);

        // The advanced calendar rolls over on 15 August, e.g. 14 Aug 2024 gives 2023 and 15 Aug
        // 2024 gives 2024. The other calendar rolls over on 1 September.
        var isBeforeSchoolYear = isAdvanced
            ? month < 8 || (month == 8 && day < 15)
            : month < 9;

        return isBeforeSchoolYear ? year - 1 : year;
    }

    /// <summary>
    /// Only the last two digits of the following year are shown, e.g. 2023 gives "2023/24".
    /// </summary>
    public static string AsSchoolYearDescription(int schoolYear) =>
     $"{schoolYear}/{(schoolYear + 1) % 100}";
}

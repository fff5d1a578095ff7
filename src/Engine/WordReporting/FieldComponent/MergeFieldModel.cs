/*
 * Resolves a merge field to text. It parses the field code and, when a \b switch is present,
 * computes an aggregate over the records (optionally narrowed by a \f filter); otherwise it reads
 * the value from the data source indexer. It then formats the value with the \e, \@ or \#
 * switches, writes it as the field result, and unlinks the field.
 */
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace ECOPES.Engine.WordReporting.FieldComponent
{
    public static class MergeFieldModel
    {
        public static void FillInData<T>(this Word.Field field, DataSource<T> data) where T : class, new()
        {
            var parsedSyntax = field.ParseSyntax();

            string propertyName = parsedSyntax.Item1;
            Dictionary<char, string> switches = parsedSyntax.Item2;

            object result = switches.ContainsKey('b') ?
                            Aggregate(data, propertyName, switches) :
                            data[propertyName];

            field.Result.Text = ApplyFormat(result, switches);
            field.Unlink();
        }

        private static readonly string[] COMPARISONS = new string[] { "==", "!=" };
        private const string NON_NULL = "*NON-NULL";
        /// <summary>
        /// Supports AVERAGE, COUNT, ANY and FIRST, matched case-insensitively. Any other function
        /// name falls back to the plain data value and ignores the filter. AVERAGE skips null
        /// values, so the mean of 2, null and 4 is 3. ANY is true only when some value equals boxed
        /// true. FIRST throws when the filtered set is empty.
        /// </summary>
        private static object Aggregate<T>(this DataSource<T> data, string propertyName, Dictionary<char, string> switches) where T : class, new()
        {
            string aggregateFunction = switches['b'].ToUpper();

            // if need to filter
            IList<T> considerSet;
            if (switches.TryGetValue('f', out string filter))
                considerSet = Filter(data, filter);
            else
                considerSet = data.data;

            // get aggregate
            switch (aggregateFunction)
            {
                case "AVERAGE":
                    return considerSet.AsParallel().Average(r =>
                    {
                        var value = r.GetValue(propertyName);
                        return value == null ? null : value.AsFloat();
                    });
                case "COUNT":
                    // "*" counts every record in the filtered set; "name*NON-NULL" counts the
                    // records whose name is not null.
                    if (propertyName == "*")
                        return considerSet.Count();
                    else if (propertyName.EndsWith(NON_NULL))
                        return considerSet.Count(r => r.GetValue(propertyName.Substring(0, propertyName.Length - NON_NULL.Length)) != null);
                    else // unique count
                        return considerSet.AsParallel().Select(r => r.GetValue(propertyName)).Distinct().Count();
                case "ANY":
                    return considerSet.Any(r => object.Equals(r.GetValue(propertyName), true));
                case "FIRST":
                    return considerSet[0].GetValue(propertyName);
            }

            // if not aggregate
            return data[propertyName];
        }

        /// <summary>
        /// The filter must contain "==" or "!="; it is split at the first one. For "grade == 'A'",
        /// the parts are "grade " and " 'A'", and the operator is read from the two characters
        /// after the left part.
        /// </summary>
        private static IList<T> Filter<T>(DataSource<T> data, string filter) where T : class, new()
        {
            var parts = filter.Split(COMPARISONS, 2, StringSplitOptions.None);
            string leftPart = parts[0];
            string rightPart = parts[1];
            var comparison = filter.Substring(leftPart.Length, 2).Trim();

            return data.data
                .Where(r => Compare(r, leftPart.Trim(), rightPart.Trim(), comparison))
                .ToList();
        }

        /// <summary>
        /// Both sides are compared as strings. A quoted side is a literal, and any other side is a
        /// property value, with a null value or an unknown property giving "". So "remark == ''"
        /// matches records whose remark is null.
        /// </summary>
        private static bool Compare<T>(T record, string leftPart, string rightPart, string comparison) where T : class, new()
        {
            string leftResult = leftPart.EvaluateFrom<T>(record);
            string rightResult = rightPart.EvaluateFrom<T>(record);

            return comparison switch
            {
                "==" => string.Equals(leftResult, rightResult),
                "!=" => !string.Equals(leftResult, rightResult),
                _ => throw new ArgumentException($"The comparison operator `{comparison}` is not supported."),
            };
        }

        /// <summary>
        /// The \e replacement is checked first, so an empty value never reaches the format
        /// switches. \@ applies only to DateTimeOffset values, and \# only to float, double or int;
        /// a decimal or long ignores \#. A null value with no \e becomes the text "Null".
        /// </summary>
        private static string ApplyFormat(this object result, Dictionary<char, string> switches)
        {
            if (switches.TryGetValue('e', out string ref_if_empty))
            {
                if (result == null || result.ToString() == string.Empty)
                    return ref_if_empty;
            }
            if (switches.TryGetValue('@', out string format_date) && result is DateTimeOffset)
            {
                var dateTime = (DateTimeOffset)result;
                return dateTime.ToString(format_date);
            }
            if (switches.TryGetValue('#', out string format_number))
            {
                if (result is float)
                    return ((float)result).ToString(format_number);
                if (result is double)
                    return ((double)result).ToString(format_number);
                if (result is int)
                    return ((int)result).ToString(format_number);
            }

            return result?.ToString() ?? "Null";
        }
    }
}

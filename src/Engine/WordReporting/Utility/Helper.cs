/*
 * Provides small conversions and reflection lookups used by field filling and filtering.
 */
using System;
using System.Linq;

namespace ECOPES.Engine.WordReporting.Utility
{
    public static class Helper
    {
        public static int ReverseEndian(string value) => ReverseEndian(int.Parse(value));
        /// <summary>
        /// Swaps the lowest and third bytes, keeps the middle byte, and drops the top byte. For
        /// example, 0x123456 becomes 0x563412.
        /// </summary>
        public static int ReverseEndian(int value)
        {
            int byte0 = (value & 0x000000FF) << 16;
            int byte1 = value & 0x0000FF00;
            int byte2 = value & 0x00FF0000;
            return byte0 | byte1 | (byte2 >> 16);
        }

        public static float? AsFloat(this object value) => Convert.ToSingle(value);

        /// <summary>
        /// Falls back to the first allowed value when parsing fails or the number is not in the
        /// list, so the list must not be empty.
        /// </summary>
        public static int ToPossibleInt(this string value, int[] possibleValues)
        {
            bool parsable = int.TryParse(value, out int parsedValue);
            if (parsable && possibleValues.Contains(parsedValue))
                return parsedValue;
            return possibleValues[0];
        }

        public static string EvaluateFrom<T>(this string expression, T record) where T : class, new()
        {
            if (expression.StartsWith("'") && expression.EndsWith("'"))
                return expression.Substring(1, expression.Length-2);
            return record.GetValue(expression)?.ToString() ?? "";
        }

        /// <summary>
        /// Looks up a public property by exact name on T, and returns null when no such property
        /// exists.
        /// </summary>
        public static object GetValue<T>(this T record, string propertyName) where T : class, new()
            => typeof(T).GetProperty(propertyName)?.GetValue(record);
    }
}

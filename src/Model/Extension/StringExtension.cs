/*
 * String helpers for masking names, lower-casing the first character, replacing CRLF pairs and
 * appending a missing file extension.
 */
using System;
using System.Text.RegularExpressions;

namespace ECOPES.Model.Extension
{
    public static class StringExtension
    {
        /// <summary>
        /// Every word character that follows another word character becomes "*", so "Ab Cde" gives
        /// "A* C**".
        /// </summary>
        public static string DisplayAsInitials(this string name) => string.IsNullOrEmpty(name) ? "" : Regex.Replace(name, @"(?<=\w)\w", "*");

        public static string ToCamelCase(this string source) => char.ToLower(source[0]) + source[1..];

        public static string ReplaceLineBreak(this string source, string lineBreak = "\v") => source.Replace("\r\n", lineBreak);

        public static string EnsureFileExtension(this string source, string extension = ".pdf") => source.EndsWith(extension) ? source : source + extension;
    }
}

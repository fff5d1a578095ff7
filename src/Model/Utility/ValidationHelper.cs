using System;

namespace ECOPES.Model.Utility
{
    /// <summary>
    /// Checks raw password bytes one by one, so only ASCII values count toward the character
    /// classes and length is in bytes, not characters.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Hollow Character equals to 32 (20 in Hexadecimal).
        /// </summary>
        private const Byte SPACE = 32;

        [Flags]
        public enum PasswordError : Int32
        {
            /// <summary>
            /// All flags clear means the password passed every check.
            /// </summary>
            None = 0b000,
            Length = 0b0001,
            /// <summary>
            /// Shares the Length bit, so a retype mismatch is reported with the same value as a
            /// length error; only VerifyRetype returns it.
            /// </summary>
            Identical = Length,
            Complexity = 0b0010,
            Exclusion = 0b0100
        }

        /// <summary>
        /// Verification error type includes below types:<br/>
        /// Length - Password Length mismatched.<br/>
        /// Complexity - Password Complexity mismatched.<br/>
        /// Identical - Repeat Password Mismatched.<br/>
        /// None - Acceptable.<br/>
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static PasswordError VerifyPassword(Byte[] password)
        {
            // Each failed check contributes its own bit, so one call can report several problems
            // at once, e.g. a short password with a space gives Length | Exclusion.
            return (PasswordLength(password) ? PasswordError.None : PasswordError.Length) |
                (PasswordComplexity(password) ? PasswordError.None : PasswordError.Complexity) |
                (PasswordExclusion(password) ? PasswordError.None : PasswordError.Exclusion);
        }

        /// <inheritdoc cref="VerifyPassword(Byte[])"/>
        public static PasswordError VerifyRetype(Byte[] password, Byte[] retype)
        {
            // Compares byte by byte; a retype of a different length fails before any byte is read.
            return PasswordIdentical(password, retype) ? PasswordError.None : PasswordError.Identical;
        }

        /// <summary>
        /// Verify Password length. Recommends 8 to 30 characters
        /// </summary>
        /// <returns></returns>
        private static Boolean PasswordLength(Byte[] password, Int32 min = 8, Int32 max = 30)
        {
            // Bounds are inclusive: 8 and 30 bytes pass, 7 and 31 fail.
            Int32 length = password.Length;
            return length >= min && length <= max;
        }

        /// <summary>
        /// Verify Password complexity.<br/>
        /// Has at least 1 digit, 1 upper, 1 lower and 1 Special Character.
        /// </summary>
        /// <returns></returns>
        private static Boolean PasswordComplexity(Byte[] password)
        {
            Boolean digit = false, upper = false, lower = false, specialChar = false;

            for (Int32 i = 0, length = password.Length; i < length; ++i)
            {
                // Ranges are ASCII digits, uppercase letters, lowercase letters and the printable
                // punctuation blocks; bytes outside them, including space and non-ASCII bytes,
                // count toward no class.
                if (password[i] >= 0x30 && password[i] <= 0x39)
                    digit = true;

                else if (password[i] >= 0x41 && password[i] <= 0x5a)
                    upper = true;

                else if (password[i] >= 0x61 && password[i] <= 0x7a)
                    lower = true;

                else if ((password[i] >= 0x21 && password[i] <= 0x2f) ||
                    (password[i] >= 0x3a && password[i] <= 0x40) ||
                    (password[i] >= 0x5b && password[i] <= 0x60) ||
                    (password[i] >= 0x7b && password[i] <= 0x7e))
                    specialChar = true;
            }
            // All four classes must appear at least once; an empty array fails.
            return digit && upper && lower && specialChar;
        }

        /// <summary>
        /// Verify the exclusion of space.<br/>
        /// Restricts to use hollow space.
        /// </summary>
        /// <returns></returns>
        private static Boolean PasswordExclusion(Byte[] password)
        {
            for (Int32 i = 0, length = password.Length; i < length; ++i)
            {
                // A single space anywhere rejects the password, even though space itself never
                // counts as a special character.
                if (password[i] == SPACE)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Verify whether your password and repeated password are <b>identical</b>.
        /// </summary>
        /// <param name="retype">Password to compare with the one you originally set</param>
        /// <returns></returns>
        private static Boolean PasswordIdentical(Byte[] password, Byte[] retype)
        {
            Int32 length = password.Length;

            if (retype.Length != length)
                return false;

            for (Int32 i = 0; i < length; ++i)
            {
                if (password[i] != retype[i])
                    return false;
            }
            return true;
        }
    }
}

namespace ECOPES.Model.Extension
{
    /// <summary>
    /// Status codes named in code; the name is the code.
    /// </summary>
    public enum STATUS { M0, E0, F006, F012 }

    /// <summary>
    /// Statuses are (code, message) tuples compared by code only; the message part is ignored by
    /// every check here.
    /// </summary>
    public static class StatusExtension
    {
        public static string ToCode(this STATUS status) => status.ToString();

        public static (string, string) ToStatus(this STATUS status, string message) => (status.ToString(), message);

        /// <summary>
        /// "M0" is the generic success code that SuccessAs refines; any other code is treated as
        /// not successful by IsSuccess.
        /// </summary>
        public static readonly (string, string) SUCCESS = ("M0", null);
        public static readonly (string, string) ERROR = ("E0", null);

        /// <summary>
        /// Returns the specified status unchanged if it is not the generic success, otherwise, returns the new success status.
        /// </summary>
        /// <param name="status">The current status tuple.</param>
        /// <param name="newCode">The new success code.</param>
        /// <returns>The status tuple.</returns>
        public static (string, string) SuccessAs(this (string, string) status, string newCode)
        {
            // Only the generic success is renamed, so an already specific code or any error passes
            // through unchanged.
            if (status.Item1 != SUCCESS.Item1)
            {
                return status;
            }
            // The message is dropped, so a renamed success always carries null.
            return (newCode, null);
        }

        /// <summary>
        /// Replaces the generic error status with the specified error code; other statuses are returned unchanged.
        /// </summary>
        /// <param name="status">The status tuple.</param>
        /// <param name="newCode">The new error code.</param>
        /// <returns>The status tuple.</returns>
        public static (string, string) ErrorAs(this (string, string) status, string newCode)
        {
            if (status.Item1 != ERROR.Item1)
            {
                return status;
            }
            // As with SuccessAs, the original message is discarded when the generic error is
            // renamed.
            return (newCode, null);
        }

        /// <summary>
        /// Checks if the specified status tuple represents a successful operation.
        /// </summary>
        /// <param name="status">The status tuple.</param>
        /// <returns>
        /// <c>true</c> if the status tuple represents a successful operation; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSuccess(this (string, string) status)
        {
            return status.Item1 == SUCCESS.Item1;
        }
    }
}

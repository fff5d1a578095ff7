/*
 * Carries a (code, message) status up to Reporting.SupplyData, which copies it into its own
 * status.
 */
using System;

namespace ECOPES.Engine.WordReporting.Utility
{
    public class ReportingException : Exception
    {
        public (string, string) status { get; }

        public ReportingException((string, string) status) : base("Find error in `status`.")
        {
            this.status = status;
        }
    }
}

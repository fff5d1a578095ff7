/*
 * Sparse values: supervisors 1 and 2, coach 10, update 99; not bit flags.
 */
namespace ECOPES.Record.Users
{
    public enum CreationType
    {
        SupervisorOne = 1,

        SupervisorTwo = 2,

        Coach = 10,

        Update = 99
    }
}

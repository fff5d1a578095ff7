/*
 * FontWeightEnum values match CSS numeric weights, 400 normal and 700 bold, and Role and Status
 * both use zero for DELETED, so a default-initialised value reads as deleted.
 */
namespace ECOPES.Entity
{
    public enum FontWeightEnum
    {
        NORMAL = 400,
        BOLD = 700
    }

    public enum LanguageCode
    {
        ZH = 1,
        EN = 2
    }

    public enum SessionType
    {
        REGULAR = 0x0,
        INTERIM = 0x1,
        FINAL = 0x2
    }

    public enum Continuity
    {
        NIL = 0x0,
        CONTINUING = 0x1,
        TERMINATED = 0x2,
        AMENDED = 0x3
    }

    public enum Role
    {
        DELETED = 0x0,
        SUPERVISOR = 0x1,
        COACH = 0x2
    }

    public enum Status
    {
        DELETED = 0x0,
        ACTIVE = 0x1,
        PENDING_DELETED = 0x2
    }
}

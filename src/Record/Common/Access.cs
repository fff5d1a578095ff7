/*
 * EDIT equals VIEW | LOCK bitwise, since 0x3 is 0x1 plus 0x2.
 */
namespace ECOPES.Record.Common
{
    public enum Access { VIEW = 0x1, LOCK = 0x2, EDIT = 0x3 }
}

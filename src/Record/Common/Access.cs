namespace ECOPES.Record.Common
{
    /// <summary>
    /// The values are ordered, so EDIT is the highest level; NONE is no access yet.
    /// </summary>
    public enum Access { NONE = 0x0, VIEW = 0x1, LOCK = 0x2, EDIT = 0x3 }
}

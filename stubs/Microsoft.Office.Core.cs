// Stands in for Office's interop assemblies, which no registry serves; Word and Excel are host
// programs not rebuilt here. It holds only the members the engines call.

namespace Microsoft.Office
{
    /// <summary>
    /// Every stand-in interface is dispatch-only under IDispatch's IID, so any Office object casts to
    /// it and each call binds by member name at run time.
    /// </summary>
    internal static class Dispatch
    {
        internal const string IID = "00020400-0000-0000-C000-000000000046";
    }
}

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1
    }
}

namespace ECOPES.Entity
{
    /// <summary>
    /// A container of tools
    /// </summary>
    public class ToolItem
    {
        /// <summary>
        /// (Tool Category is equal to Type of the N:M table)
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Names live here directly rather than in a separate resource.
        /// </summary>
        public string abbreviation { get; set; }

        /// <summary>
        /// temporary for not keying in ToolItem
        /// </summary>
        public string nameTc { get; set; }

        /// <summary>
        ///  temporary for not keying in ToolItem
        /// </summary>
        public string nameEn { get; set; }
    }
}

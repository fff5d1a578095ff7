namespace ECOPES.Entity
{
    public class ToolSubCategory
    {
        /// <summary>
        /// (Tool Category is equal to Type of the N:M table)
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// (Tool Category is equal to Type of the N:M table)
        /// </summary>
        public int executiveSkillId { get; set; }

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

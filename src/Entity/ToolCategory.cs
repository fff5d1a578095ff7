namespace ECOPES.Entity
{
    public class ToolCategory
    {
        /// <summary>
        /// (Tool Category is equal to Type of the M:N table)
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Remark: execetiveSkillId of in construction
        /// </summary>
        public int executiveSkillId => id;  //temporary for not keying in StudentToolCategoryAssociation
        public string overviewLinkTc { get; set; }
        public string overviewLinkEn { get; set; }
        public string moreToolLink { get; set; }
    }
}

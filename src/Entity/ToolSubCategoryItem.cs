/*
 * Links a ToolSubCategory to a ToolItem with Tc and En links; LiteDB's BsonRef stores both as
 * references to other collections.
 */
using LiteDB;

namespace ECOPES.Entity
{
    public class ToolSubCategoryItem
    {
        /// <summary>
        /// private key
        /// </summary>
        public int id { get; set; }

        [BsonRef] public ToolSubCategory toolSubCategory { get; set; }

        [BsonRef] public ToolItem toolItem { get; set; }

        public string linkTc { get; set; }

        public string linkEn { get; set; }
    }
}

/*
 * Turns tool categories and their sub-category items into nested records for display, keyed by
 * executive skill. ToolCategoryModel joins its categories with executive skill records to attach
 * each skill's name. ToolSubCategoryItemModel then groups its item rows under those category
 * records, by sub-category and then by tool item, in id order. Both models work on rows given
 * through SupplyData, which must run before their retrieve methods. RefreshSelected afterwards
 * sets which categories have their sub-categories expanded.
 */
using ECOPES.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using ECOPES.Model.Extension;
using ECOPES.Record.Tool;
using ECOPES.Record._ViewModel;
using ECOPES.Entity;
using ECOPES.Record.Rubric;

namespace ECOPES.Model.Tool
{
    public class ToolCategoryModel : IBaseModel<ToolCategory, ToolCategoryModel>
    {
        /// <summary>
        /// Retrieve copies these id and link fields from each category to its record. The skill
        /// name is set separately from the join.
        /// </summary>
        private static readonly String[] PROPERTY_NAMES = new String[] { nameof(ToolCategory.id),
                                                                     nameof(ToolCategoryRecord.overviewLink), nameof(ToolCategory.moreToolLink)};

        public static readonly String[] PROPERTY_NAMES_CONTEXT = new string[]
        {
            nameof(ToolCategoryDetailRecord.executiveSkillId),
            nameof(ToolCategoryDetailRecord.executiveSkillName),
            nameof(ToolCategoryDetailRecord.overviewLink),
            nameof(ToolCategoryDetailRecord.moreToolLink),
        };

        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.data"/>
        public ToolCategory[] data { get; set; }


        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.SelectCommand"/>
        public static Command SelectCommand()=>
            new Command(Manipulations.Find<ToolCategory>, null, null, null);
        

        public ToolCategoryRecord[] Retrieve(ExecutiveSkillRecord[] executiveSkillRecords)
        {
            // This is an inner join on category id equal to skill id. A category with no matching
            // skill is left out, and duplicate ids on either side give one record per matching
            // pair.
            return data.Join(executiveSkillRecords, c => c.id, s => s.id, (c, s) =>
            {
                return c.CopyStructuredPropertiesTo<ToolCategory, ToolCategoryRecord>(new ToolCategoryRecord
                {
                    executiveSkillName = s.name
                },
                PROPERTY_NAMES);
            }).ToArray();
        }

        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.SupplyData(IEnumerable{object})"/>
        public ToolCategoryModel SupplyData(IEnumerable<Object> data)
        {
            this.data = data.Cast<ToolCategory>().ToArray();
            return this;
        }

        /// <exception cref="NotImplementedException"/>
        ToolCategory IBaseModel<ToolCategory, ToolCategoryModel>.datum =>
            throw new NotImplementedException("Use ToolCategoryModel `data` only!");
    }

    public class ToolSubCategoryItemModel : IBaseModel<ToolSubCategoryItem, ToolSubCategoryItemModel>
    {
        private static readonly String[] PROPERTY_NAMES_SUBCATEGORY = new string[]
        {
            nameof(ToolSubCategory.id),
            nameof(ToolSubCategoryContext.name)
        };

        private static readonly String[] PROPERTY_NAMES_ITEM = new String[]
        {
            nameof(ToolItemViewer.id),
            nameof(ToolItemViewer.abbreviation),
            nameof(ToolItemViewer.name)
        };

        private static readonly String[] PROPERTY_NAMES_LINK = new String[]
        {
            nameof(ToolItemViewer.link)
        };

        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.data"/>
        public ToolSubCategoryItem[] data { get; set; }


        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.SelectCommand"/>
        public static Command SelectCommand()
        {
            // Both navigation properties are loaded because RetrieveAsContext reads
            // toolSubCategory.executiveSkillId and the toolItem fields from every row.
            String[] includeDetail = new String[]
            {
                nameof(ToolSubCategoryItem.toolSubCategory),
                nameof(ToolSubCategoryItem.toolItem)
            };
            return new Command(Manipulations.Find<ToolSubCategoryItem>, null, null, new Option { includeDetails = includeDetail });
        }


        public ToolCategoryDetailRecord[] RetrieveAsContext(ToolCategoryRecord[] toolCategoryRecords)
        {
            // GroupJoin keeps every category record, even one with no items, and gives it an empty
            // group. A row matches when its sub-category's skill id equals the category's skill
            // id.
            return toolCategoryRecords.AsParallel().GroupJoin(data.AsParallel(), c => c.executiveSkillId, m => m.toolSubCategory.executiveSkillId, (c, categoryGroup) =>
            {
                return new
                {
                    c,
                    categoryGroup
                };
            })
            .OrderBy(a => a.c.executiveSkillId).Select(a =>
            {
                // The parallel query does not keep input order, so categories are sorted by skill
                // id here. The copied context names are the skill id, skill name and both links.
                return a.c.CopyPropertiesTo<ToolCategoryRecord, ToolCategoryDetailRecord>(new ToolCategoryDetailRecord
                {
                    toolSubCategoryContexts = a.categoryGroup.GroupBy(s => s.toolSubCategory.id).OrderBy(subCategoryGroup => subCategoryGroup.Key).Select(subCategoryGroup =>
                    {
                        // Rows sharing a sub-category id hold the same sub-category, so the first
                        // row supplies its id and name.
                        return subCategoryGroup.First().toolSubCategory.CopyStructuredPropertiesTo<ToolSubCategory, ToolSubCategoryContext>(new ToolSubCategoryContext
                        {
                            toolItemViewers = subCategoryGroup.OrderBy(t => t.toolItem.id).Select(t =>
                            {
                                // The viewer first takes link from the join row, then id,
                                // abbreviation and name from the tool item. The two name lists do
                                // not overlap, so neither copy overwrites the other.
                                return t.toolItem.CopyStructuredPropertiesTo<ToolItem, ToolItemViewer>(t.CopyStructuredPropertiesTo<ToolSubCategoryItem, ToolItemViewer>(new ToolItemViewer(),
                                    PROPERTY_NAMES_LINK),
                                PROPERTY_NAMES_ITEM);
                            }).ToArray(),
                        },
                        PROPERTY_NAMES_SUBCATEGORY);
                    }).ToArray(),
                },
                ToolCategoryModel.PROPERTY_NAMES_CONTEXT);
            }).ToArray();
        }

        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.SupplyData(IEnumerable{object})"/>
        public ToolSubCategoryItemModel SupplyData(IEnumerable<Object> data)
        {
            this.data = data.Cast<ToolSubCategoryItem>().ToArray();
            return this;
        }

        /// <exception cref="NotImplementedException"/>
        ToolSubCategoryItem IBaseModel<ToolSubCategoryItem, ToolSubCategoryItemModel>.datum =>
             throw new NotImplementedException("Use ToolSubCategoryItemModel `data` only!");

        public static void RefreshSelected(ToolCategoryDetailRecord[] toolCategoryDetailRecords, Int32[] selectedIds)
        {
            foreach (ToolCategoryDetailRecord categoryRecord in toolCategoryDetailRecords)
            {
                // A category counts as expanded only if its skill id appears in selectedIds. The
                // flag is written to every sub-category, so ones expanded earlier collapse:
                // selectedIds [3] expands skill 3 and sets all others to false.
                Boolean isExpanded = Array.IndexOf(selectedIds, categoryRecord.executiveSkillId) >= 0;
                foreach (ToolSubCategoryContext subCategoryContext in categoryRecord.toolSubCategoryContexts)
                {
                    subCategoryContext.isExpanded = isExpanded;
                }
            }
        }
    }
}

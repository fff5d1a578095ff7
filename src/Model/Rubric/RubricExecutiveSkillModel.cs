/*
 * Holds executive-skill entities sorted by id and turns them into viewers, or into records whose
 * selection flag is set from a list of ids.
 */
using ECOPES.Entity;
using ECOPES.Record.Rubric;
using ECOPES.Model.Extension;
using ECOPES.Repository;

using System;
using System.Collections.Generic;
using System.Linq;


namespace ECOPES.Model.Rubric
{
    public class RubricExecutiveSkillModel : IBaseModel<RubricExecutiveSkill, RubricExecutiveSkillModel>
    {
        public RubricExecutiveSkill[] data { get; private set; }
        /// <summary>
        /// Explicit interface member that always throws; this model offers only the whole array.
        /// </summary>
        RubricExecutiveSkill IBaseModel<RubricExecutiveSkill, RubricExecutiveSkillModel>.datum => throw new NotImplementedException("Use `data` only!");

        public static Command SelectCommand()
        {
            return new Command(Manipulations.Find<RubricExecutiveSkill>, null);
        }

        public static readonly string[] PROPERTY_NAMES = ["id" , "abbreviation" , "name"];

        public ExecutiveSkillViewer[] RetrieveAsViewers()
        {
            return [.. data.Select(r => r.CopyStructuredPropertiesTo(default(ExecutiveSkillViewer), PROPERTY_NAMES))];
        }

        public ExecutiveSkillRecord[] RetrieveAsRecords(int[] selectedIds)
        {
            // Copies id, abbreviation and name, then marks the selected entries.
            var executiveSkillRecords = data.Select(r => r.CopyStructuredPropertiesTo(new ExecutiveSkillRecord(), PROPERTY_NAMES))
                                                                                .ToArray();
            RefreshSelected(executiveSkillRecords, selectedIds);
            return executiveSkillRecords;
        }

        public RubricExecutiveSkillModel SupplyData(IEnumerable<object> data)
        {
            // Sorting by id here is what lets RefreshSelected find skill id n at index n - 1.
            this.data = [.. data.Cast<RubricExecutiveSkill>().OrderBy(v => v.id)];
            return this;
        }

        /// <summary>
        /// Clears every flag first, so the result reflects only selectedIds. Ids must run 1, 2, 3
        /// without gaps: for id 4 the record at index 3 must have id 4, else ArgumentException; an
        /// id past the array's end throws IndexOutOfRangeException.
        /// </summary>
        public static void RefreshSelected(ExecutiveSkillRecord[] executiveSkillRecords, int[] selectedIds)
        {
            foreach (var r in executiveSkillRecords)
            {
                r.isSelected = false;
            }
            foreach (var id in selectedIds)
            {
                var r = executiveSkillRecords[id - 1];
                if (r.id != id)
                { throw new ArgumentException("Executive Skills must be in sequence!"); }

                r.isSelected = true;
            }
        }
    }
}

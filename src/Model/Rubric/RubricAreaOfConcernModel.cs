/*
 * Wraps area-of-concern entities loaded through SelectCommand and SupplyData and turns them into
 * viewers or questionnaire rating records; Transform maps those rating records back to viewers.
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
    public class RubricAreaOfConcernModel : IBaseModel<RubricAreaOfConcern, RubricAreaOfConcernModel>
    {
        public RubricAreaOfConcern[] data { get; set; }
        /// <summary>
        /// Single throws unless data holds exactly one entity, so this only suits a select by id.
        /// </summary>
        public RubricAreaOfConcern datum => data.Single();

        /// <summary>
        /// With no id the condition is null and the find is unfiltered; id 3 gives the condition "
        /// $._id = 3 ".
        /// </summary>
        public static Command SelectCommand(int? id = null)
        {
            return new Command(Manipulations.Find<RubricAreaOfConcern>,
                                id != null ? $" $._id = {id} " : null,
                                null,
                                null);
        }

        private static readonly string[] PROPERTY_NAMES = ["id" , "abbreviation" , "name" , "situation" , "situationSuffix" , "colour" ];

        public AreaOfConcernViewer[] RetrieveAsViewers()
        {
            // Copies the six properties named in PROPERTY_NAMES, then sorts by id.
            return [.. data.Select(r => r.CopyStructuredPropertiesTo(default(AreaOfConcernViewer), PROPERTY_NAMES))
                            .OrderBy(v => v.id)];
        }

        private static readonly string[] PROPERTY_NAMES_PART = ["name" , "colour"];

        public StudentQuestionnaireRatingRecord[] RetrieveAsQuestionnaireRatings()
        {
            // The record names id and abbreviation differently, so those two are set by hand; only
            // name and colour are copied by name.
            return [.. data.Select(r => r.CopyStructuredPropertiesTo(new StudentQuestionnaireRatingRecord()
                                                                            { areaOfConcernId = r.id, areaOfConcernAbbreviation = r.abbreviation }
                                                                        , PROPERTY_NAMES_PART))];
        }

        public RubricAreaOfConcernModel SupplyData(IEnumerable<object> data)
        {
            this.data = data.Cast<RubricAreaOfConcern>().ToArray();
            return this;
        }

        public static AreaOfConcernViewer[] Transform(StudentQuestionnaireRatingRecord[] studentQuestionnaireRatingRecords)
        {
            // Reverses the mapping above and keeps input order; situation and situationSuffix are
            // left unset.
            return [.. studentQuestionnaireRatingRecords.Select(r => new AreaOfConcernViewer
            {
                id = r.areaOfConcernId, abbreviation = r.areaOfConcernAbbreviation
                , name = r.name, colour = r.colour
            })];
        }
    }
}

/*
 * Loads every rubric level with an unfiltered find and turns the rows into LevelViewer records,
 * highest id first. The result of running SelectCommand goes through SupplyData before
 * RetrieveAsViewers is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Record.Rubric;
using ECOPES.Repository;

namespace ECOPES.Model.Rubric;


public class RubricLevelModel : IBaseModel<RubricLevel, RubricLevelModel> {
    public RubricLevel[] data { get; private set; } = null;
    RubricLevel IBaseModel<RubricLevel, RubricLevelModel>.datum => throw new NotImplementedException();

    #region Enquiry
    /// <summary>
    /// Only id, name and description are copied onto each viewer.
    /// </summary>
    private static readonly string[] PROPERTY_NAMES = [
        nameof(RubricLevel.id),
        "name",
        "description"
    ];

    public static Command SelectCommand() => new Command(
        Manipulations.Find<RubricLevel>, null, null, null
    );

    
    /// <summary>
    /// Each row is copied onto a default LevelViewer. If SupplyData has not run, data is null and
    /// Select throws ArgumentNullException.
    /// </summary>
    public LevelViewer[] RetrieveAsViewers() => this.data
        .Select(r => 
            r.CopyStructuredPropertiesTo<RubricLevel, LevelViewer>(
                default,
                PROPERTY_NAMES
            )
        ).OrderByDescending(v => v.id)
        .ToArray();
    #endregion
    #region Fluent setter
    public RubricLevelModel SupplyData(IEnumerable<object> data) {
        this.data = data.Cast<RubricLevel>().ToArray();
        return this;
    }

    public RubricLevelModel() {}
    #endregion
}

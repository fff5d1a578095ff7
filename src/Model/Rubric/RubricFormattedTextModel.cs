/*
 * Builds repository commands for rubric formatted-text rows and reshapes loaded rows into display
 * spans. A caller runs SelectCommand and passes the found rows to SupplyData.
 * RetrieveAsDescriptions then groups the rows by rating number and language. Rating 0 is taken as
 * the question, and its spans are made bold. The other ratings become descriptions, and the one
 * matching the given rating is checked. The static helpers split packed ids using integer division
 * and remainder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Repository;

namespace ECOPES.Model.Rubric;


public class RubricFormattedTextModel : IBaseModel<RubricFormattedText, RubricFormattedTextModel> {
    public RubricFormattedText[] data { get; private set; } = null;
    RubricFormattedText IBaseModel<RubricFormattedText, RubricFormattedTextModel>.datum => throw new NotImplementedException("Use `data` only.");

    #region Enquiry
    /// <summary>
    /// Only these three properties are copied onto each FormattedTextViewer. languageCode is set on
    /// the new viewer before the copy.
    /// </summary>
    private static readonly string[] PROPERTY_NAMES = 
        [nameof(RubricFormattedText.id), nameof(RubricFormattedText.text), nameof(RubricFormattedText.fontWeight)];

    /// <summary>
    /// Rows are grouped by a packed key, areaOfConcernId * 1000 + executiveSkillId * 10 +
    /// questionNumber, so each question in the area yields one result row. For example, area 1,
    /// skill 3, question 2 gives 1032. The area id is written straight into the SQL text.
    /// </summary>
    public static Command EnquireQuestionSetCommand(int areaOfConcernId, List<object> result) => new Command(
        Manipulations.SQL<Basic>, 
        String.Format(
            "SELECT @key AS intValue FROM {0} WHERE $.areaOfConcernId = {1} GROUP BY $.areaOfConcernId * 1000 + $.executiveSkillId * 10 + $.questionNumber;",
            nameof(RubricFormattedText), areaOfConcernId),
        null,
        new Option { result = result }
    );

    public static Command SelectCommand(Lazy<IEnumerable<object>> parameters, List<object> result) => new Command(
        Manipulations.Find<RubricFormattedText>,
        " $.questionId = @0 ", 
        parameters,
        new Option { result = result }
    );


    /// <summary>
    /// Needs SupplyData first. If no rows have ratingNumber 0, the indexer below throws
    /// KeyNotFoundException. The bold weight is set on the same viewer objects that are returned as
    /// question_spans.
    /// </summary>
    public (Dictionary<LanguageCode, FormattedTextViewer[]>, RatingDescription[]) RetrieveAsDescriptions(int rating) {
        // validity check
        if (this.data == null) throw new InvalidOperationException("Supply `data` first!");

        // groupby ratingNumber then languageCode; no order is required
        var ratingNumber_spans = RetrieveAsSpans();

        // ratingNumber == 0 is the question
        foreach (var spans in ratingNumber_spans[0].Values)
            foreach (var span in spans)
                span.fontWeight = FontWeightEnum.BOLD;
        
        var question_spans = ratingNumber_spans[0];
        // Descriptions come out in dictionary order, not sorted by rating. If rating matches no
        // key, no description is checked.
        var descriptions = ratingNumber_spans
            .Where(p => p.Key != 0)
            .Select(p => new RatingDescription {
                ratingNumber = p.Key,
                isChecked    = rating == p.Key,
                formattedTextSpans = p.Value
            });
        return (question_spans, descriptions.ToArray());
    }


    /// <summary>
    /// AsParallel leaves group order unfixed, so within each language the spans are sorted by id to
    /// keep the text order.
    /// </summary>
    private Dictionary<int, Dictionary<LanguageCode, FormattedTextViewer[]>> RetrieveAsSpans() => this.data.AsParallel()
        .GroupBy(t => t.ratingNumber)
        .ToDictionary(
            rg => rg.Key,
            rg => rg.GroupBy(t => t.languageNumber).ToDictionary( // group by languageNumber, ...
                lg => (LanguageCode) lg.Key,
                lg => lg.Select(t => 
                    t.CopyStructuredPropertiesTo<RubricFormattedText, FormattedTextViewer>(
                        new FormattedTextViewer { languageCode = (LanguageCode) t.languageNumber },
                        RubricFormattedTextModel.PROPERTY_NAMES
                    )).OrderBy(t => t.id).ToArray()
            )
        );
    #endregion
    #region Static methods
    public static int GetQuestionId(int areaOfConcernId, int executiveSkillId, int questionNumber)
        => RubricFormattedText.GetQuestionId(areaOfConcernId, executiveSkillId, questionNumber);

    /// <summary>
    /// For example, formattedTextId 1032005 gives question id 103.
    /// </summary>
    public static int GetQuestionId(int formattedTextId)
        => formattedTextId / 10000;
    /// <summary>
    /// For example, question id 1032 gives (1032 / 10) % 100 = 3.
    /// </summary>
    public static int GetExecutiveSkillId(int questionId)
        => (questionId / 10) % 100;
    /// <summary>
    /// For example, question id 1032 gives 1032 % 10 = 2.
    /// </summary>
    public static int GetQuestionNumber(int questionId)
        => questionId % 10;
    #endregion
    #region Fluent setter
    /// <summary>
    /// Replaces any earlier data. Any item that is not a RubricFormattedText makes the Cast throw
    /// InvalidCastException.
    /// </summary>
    public RubricFormattedTextModel SupplyData(IEnumerable<object> data) {
        this.data = data.Cast<RubricFormattedText>().ToArray();
        return this;
    }

    public RubricFormattedTextModel() {}
    #endregion
}

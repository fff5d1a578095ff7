/*
 * Checks the shipped Word and Excel report templates by opening each .docx or .xlsx as a zip and
 * reading its XML parts as text. Field codes found in document.xml are matched with regular
 * expressions. They are then fed to the engine's own private helpers through reflection
 * (MergeFieldModel formatting and aggregation, repeating-section grouping) or to the in-memory
 * query runner, so the templates are held to the grammar the engine applies. Query sets the static
 * Repository<T> operation to in-memory before each run. Merge, Conditions and Keeps together
 * reproduce how a COMPARE field decides whether its group is kept.
 */
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using ECOPES.Engine.WordReporting.ContentControlComponent;
using ECOPES.Engine.WordReporting.Entity;
using ECOPES.Engine.WordReporting.FieldComponent;
using ECOPES.Engine.WordReporting.Utility;
using ECOPES.Model.Programme;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Coaching;
using ECOPES.Record.Programme;
using ECOPES.Record.Rubric;
using ECOPES.Repository;
using Xunit;

namespace ECOPES.Tests
{
    public class TemplateTests
    {
        /// <summary>
        /// The templates are read from Asset/template beside the test binaries.
        /// </summary>
        static readonly string FOLDER = Path.Combine(AppContext.BaseDirectory, "Asset", "template");

        /// <summary>
        /// Maps each Word template's base name to the record type its fields may name. Both
        /// language versions use the same type, and the two evaluation templates share one.
        /// </summary>
        static readonly Dictionary<string, Type> RECORD_TYPES = new()
        {
            ["Student List"] = typeof(StudentListRecord),
            ["Goal Setting Record"] = typeof(GoalDiagramRecord),
            ["Needs Assessment Result"] = typeof(StudentAverageRatingRecord),
            ["Interim Evaluation"] = typeof(EvaluationSessionRecord),
            ["Final Evaluation"] = typeof(EvaluationSessionRecord),
            ["Overall Programme Evaluation"] = typeof(ProgrammeEvaluationReportRecord),
        };

        static string Part(string file, string part)
        {
            // GetEntry returns null for a missing part, so a template without that part fails the
            // test with an exception rather than an assertion.
            using var zip = ZipFile.OpenRead(file);
            using var reader = new StreamReader(zip.GetEntry(part).Open());
            return reader.ReadToEnd();
        }

        static object[,] Query<T>(string statement, IList<T> records, out (string code, string message) status)
        {
            // The operation is static on Repository<T>, so it is set on every call. The statement
            // then runs over the records passed in, and its status comes back through status.
            Repository<T>.operation = RepositoryInMemory.QueryForResultSet;
            return new Repository<T>().QueryResultSet(statement, records, out status);
        }

        /// <summary>
        /// What the engine writes for a MERGEFIELD code: its switches as FieldUtility.ParseSyntax
        /// reads them, formatted by MergeFieldModel itself.
        /// </summary>
        static string Merge(string code, object record)
        {
            // Field text in the XML is entity-encoded, so it is decoded first. Once the keyword is
            // cut off, splitting on backslashes leaves the property name followed by one part per
            // switch, keyed by its lower-cased first letter. For " MERGEFIELD remark \b x" that
            // gives the property "remark" and the switches {'b': "x"}. A switch letter used twice
            // would make ToDictionary throw.
            var parts = System.Net.WebUtility.HtmlDecode(code).Trim().Substring("MERGEFIELD".Length).Split('\\');
            var switches = parts.Skip(1).ToDictionary(p => char.ToLower(p[0]), p => p.Substring(1).Trim());
            // The property is looked up on the record's runtime type; a name the type lacks yields
            // null, and GetValue then throws.
            var value = record.GetType().GetProperty(parts[0].Trim()).GetValue(record);
            return (string)typeof(MergeFieldModel).GetMethod("ApplyFormat", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { value, switches });
        }

        /// <summary>
        /// Each COMPARE field: the MERGEFIELD nested in it, the operator and operand after it, and
        /// the text from the group content control it decides on.
        /// </summary>
        static (string field, string rest, string group)[] Conditions(string xml) =>
            Regex.Matches(xml, "COMPARE \"</w:instrText>.*?<w:instrText[^>]*>([^<]*)</w:instrText>.*?<w:instrText[^>]*>([^<]*)</w:instrText>.*?<w:group/>(.*?)(?=COMPARE|$)", RegexOptions.Singleline)
                 .Cast<Match>().Select(m => (m.Groups[1].Value, System.Net.WebUtility.HtmlDecode(m.Groups[2].Value), m.Groups[3].Value)).ToArray();

        /// <summary>
        /// Word's COMPARE of the two quoted strings once the engine has filled the nested field;
        /// CompareModel keeps the group when it is true.
        /// </summary>
        static bool Keeps((string field, string rest, string group) condition, object record)
        {
            // The rest of the condition begins with the closing quote of the first operand, so
            // prefixing a quote and the merged value rebuilds a string such as "3" <> "". Only =
            // and <> are accepted. For "" <> "" the strings are equal but the operator is <>, so
            // the result is false and the group is dropped.
            var match = Regex.Match($"\"{Merge(condition.field, record)}{condition.rest}", "^\"([^\"]*)\"\\s*(=|<>)\\s*\"([^\"]*)\"\\s*$");
            Assert.True(match.Success, condition.rest);
            return (match.Groups[1].Value == match.Groups[3].Value) == (match.Groups[2].Value == "=");
        }

        [Fact]
        public void WordTemplates_OpenInTheCompatibilityModeThatHasRepeatingSections()
        {
            // Every Word template must declare compatibility mode 15, and settings.xml must be
            // both linked from the document and registered in the content types.
            foreach (var file in Directory.GetFiles(FOLDER, "*.docx"))
            {
                Assert.Contains("<w:compatSetting w:name=\"compatibilityMode\" w:uri=\"http://schemas.microsoft.com/office/word\" w:val=\"15\"/>", Part(file, "word/settings.xml"));
                Assert.Contains("Target=\"settings.xml\"", Part(file, "word/_rels/document.xml.rels"));
                Assert.Contains("PartName=\"/word/settings.xml\"", Part(file, "[Content_Types].xml"));
            }
            // Twelve files: the six template names in RECORD_TYPES, each in Chinese and in
            // English.
            Assert.Equal(12, Directory.GetFiles(FOLDER, "*.docx").Length);
        }

        [Fact]
        public void EvaluationTemplates_ShowADiscontinuationOnlyForAGoalDiscontinuedNowOrEarlier()
        {
            var session = new DateTimeOffset(2026, 3, 2, 0, 0, 0, TimeSpan.Zero);
            var earlier = new DateTimeOffset(2025, 11, 20, 0, 0, 0, TimeSpan.Zero);
            // One goal for each case: a discontinuedDate later than any session, no date at all,
            // and a date before the session.
            var goals = new[] { DateTimeOffset.MaxValue, (DateTimeOffset?)null, earlier }
                .Select(d => new EvaluationSessionRecord { sessionDate = session, discontinuedDate = d });
            foreach (var name in new[] { "Interim Evaluation", "Final Evaluation" })
            {
                foreach (var language in new[] { "Chi", "Eng" })
                {
                    var xml = Part(Path.Combine(FOLDER, $"{name} ({language}).docx"), "word/document.xml");
                    // Each evaluation template holds exactly one COMPARE field, and exactly one
                    // discontinuedDate field with a dd format.
                    var condition = Assert.Single(Conditions(xml));
                    // The group's first field code is the outer field, and the second is the
                    // session date nested inside it.
                    var fields = Regex.Matches(condition.group, "<w:instrText[^>]*>([^<]*)</w:instrText>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                    Assert.Single(Regex.Matches(xml, "MERGEFIELD discontinuedDate \\\\@ dd"));

                    // The nested session date is filled first and becomes the outer field's \e text.
                    var shown = goals.Select(g => Keeps(condition, g) ? Merge(fields[0] + Merge(fields[1], g), g) : null);

                    // The MaxValue goal fails the COMPARE and shows nothing. The goal with no date
                    // keeps the group, and its outer field shows the nested session date. The
                    // earlier goal shows its own date.
                    Assert.Equal(new[] { null, session.ToString("dd/MM/yyyy"), earlier.ToString("dd/MM/yyyy") }, shown);
                }
            }
        }

        [Fact]
        public void ProgrammeTemplate_ShowsNoStudentBlockOrDifficultyRowForAnEmptyList()
        {
            // The first context has one review student and an empty difficulty list; the second
            // has no review students and leaves the difficulty list unset.
            var withStudentsOnly = ProgrammeEvaluationModelCollation.TransformAsReport(new ProgrammeEvaluationContext { reviewStudentRecords = new[] { new ReviewStudentRecord { studentId = 5 } }, difficultys = new() });
            var withDifficultyOnly = ProgrammeEvaluationModelCollation.TransformAsReport(new ProgrammeEvaluationContext { reviewStudentRecords = new ReviewStudentRecord[0] });
            foreach (var language in new[] { "Chi", "Eng" })
            {
                var xml = Part(Path.Combine(FOLDER, $"Overall Programme Evaluation ({language}).docx"), "word/document.xml");
                var conditions = Conditions(xml);
                // There are two COMPARE blocks, in order. The first group must open with the
                // per-student grouping within its first 300 characters, which also requires the
                // group to be at least that long. The second must group by difficulty.
                Assert.Equal(2, conditions.Length);
                Assert.Contains("GROUP BY studentId", conditions[0].group.Substring(0, 300));
                Assert.Contains("GROUP BY difficultyId", conditions[1].group);

                // The document's top level reads the first record.
                Assert.Equal(new[] { true, false }, conditions.Select(c => Keeps(c, withStudentsOnly[0])));
                Assert.Equal(new[] { false, true }, conditions.Select(c => Keeps(c, withDifficultyOnly[0])));
            }
        }

        [Fact]
        public void WordTemplates_NameOnlyPropertiesOfTheirRecordInTheEnginesGrammar()
        {
            // Private engine helpers are reached by reflection so the templates are parsed exactly
            // as the engine parses them; Query is generic and is closed over each record type
            // below.
            var grouping = typeof(RepeatingSectionContentControlModel).GetMethod("GetGroupingColumns", BindingFlags.NonPublic | BindingFlags.Static);
            var query = typeof(TemplateTests).GetMethod(nameof(Query), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var pair in RECORD_TYPES)
            {
                var (name, type) = (pair.Key, pair.Value);
                foreach (var language in new[] { "Chi", "Eng" })
                {
                    var xml = Part(Path.Combine(FOLDER, $"{name} ({language}).docx"), "word/document.xml");
                    foreach (Match field in Regex.Matches(xml, "<w:instrText[^>]*>([^<]*)</w:instrText>"))
                    {
                        var code = System.Net.WebUtility.HtmlDecode(field.Groups[1].Value).Trim();
                        // A COMPARE field's own text stands around the MERGEFIELD nested in it.
                        if (code.StartsWith("COMPARE") || code.StartsWith("\"")) continue;
                        // The argument is the word after the field keyword and before the first
                        // switch: for "MERGEFIELD studentName \* MERGEFORMAT" it is "studentName".
                        // A code with no argument would make the [1] index throw.
                        var argument = code.Split('\\')[0].Trim().Split(new[] { ' ' }, 2)[1].Trim();
                        // A SELECT statement is run in memory over an empty array of the record
                        // type and must finish with the status ("M0", null); any other argument
                        // must be a property of the record type.
                        if (argument.StartsWith("SELECT "))
                        {
                            // Invoke writes the out status back into this argument array, which is
                            // why arguments[2] is read afterwards.
                            var arguments = new object[] { argument, Array.CreateInstance(type, 0), null };
                            query.MakeGenericMethod(type).Invoke(null, arguments);
                            Assert.True(((string, string))arguments[2] == ("M0", null), $"{name} ({language}): {argument}");
                        }
                        else
                        {
                            Assert.True(type.GetProperty(argument) != null, $"{name} ({language}): {code}");
                        }
                    }
                    // Each content-control alias is parsed into grouping columns and an optional
                    // order column, and every one that is present must be a property of the record
                    // type.
                    foreach (Match alias in Regex.Matches(xml, "<w:alias w:val=\"([^\"]*)\""))
                    {
                        var (columns, order) = ((string[], string))grouping.Invoke(null, new object[] { alias.Groups[1].Value });
                        Assert.All(columns.Append(order).Where(c => c != null), c => Assert.True(type.GetProperty(c) != null, $"{name}: {c}"));
                    }
                }
            }
        }

        [Fact]
        public void NeedsAssessmentChart_SelectsCompletedAreasWithReadableHeaders()
        {
            var xml = Part(Path.Combine(FOLDER, "Needs Assessment Result (Eng).docx"), "word/document.xml");
            // The chart's MERGEREC statement is taken up to the first tag or switch, and it is
            // entity-decoded before it runs.
            var statement = Regex.Match(xml, "MERGEREC (SELECT [^<\\\\]*)").Groups[1].Value.Trim();
            // Area 2 has a completion date and a rating; area 1 has neither.
            var records = new[] {
                new StudentAverageRatingRecord { areaOfConcernId = 2, areaOfConcernName = "Emotion", completionDate = DateTimeOffset.Now, rating1 = 3 },
                new StudentAverageRatingRecord { areaOfConcernId = 1, areaOfConcernName = "Learning" },
            };

            var grid = Query(System.Net.WebUtility.HtmlDecode(statement), records, out var status);

            Assert.Equal("M0", status.code);
            // A header row plus one data row means only the completed area is selected. There are
            // twelve columns, headed with readable names such as "Executive skill 1". The rating
            // is converted to double so the check doesn't depend on the numeric type the grid
            // holds.
            Assert.Equal((2, 12), (grid.GetLength(0), grid.GetLength(1)));
            Assert.Equal(("Area of concern", "Executive skill 1", "Emotion", 3.0), (grid[0, 0], grid[0, 1], grid[1, 0], Convert.ToDouble(grid[1, 1])));
        }

        [Fact]
        public void InMemoryQuery_FillsColumnsByNameAndKeepsAnUnderscoreUThatIsNoCharacterCode()
        {
            var records = new[] {
                new StudentAverageRatingRecord { areaOfConcernId = 1, areaOfConcernName = "Learning" },
                new StudentAverageRatingRecord { areaOfConcernId = 2, areaOfConcernName = "Emotion", completionDate = DateTimeOffset.Now, remark = "Fine" },
            };

            // A null property is not stored, so the second row has more fields than the first.
            var grid = Query("SELECT $ FROM {DataSet}", records, out var status);
            Assert.Equal("M0", status.code);
            // Row 0 holds the column names. They come from the first record, so "remark", which is
            // set only on the second, has no column.
            var columns = Enumerable.Range(0, grid.GetLength(1)).Select(c => (string)grid[0, c]).ToList();
            Assert.DoesNotContain("remark", columns);
            // The column is looked up by name instead of by position; row 2 is the second record.
            Assert.Equal("Emotion", grid[2, columns.IndexOf("areaOfConcernName")]);

            // The aliases become headers: "_u0020" turns into a space, so Area_u0020id reads "Area
            // id". "_unit" is kept as it is, because "nit" is not four hex digits.
            grid = Query("SELECT $.areaOfConcernName AS area_unit, $.areaOfConcernId AS Area_u0020id FROM {DataSet}", records, out status);
            Assert.Equal("M0", status.code);
            Assert.Equal(("area_unit", "Area id"), (grid[0, 0], grid[0, 1]));
        }

        [Fact]
        public void MergeFieldCounts_NonNullValuesOfTheNamedPropertyAndDistinctValuesOfTheFilteredRecords()
        {
            // Five records: area 1 twice with remark "a", and area 2 with "b", "c" and no remark.
            var records = new DataSource<StudentAverageRatingRecord>(new[] {
                new StudentAverageRatingRecord { areaOfConcernId = 1, remark = "a" },
                new StudentAverageRatingRecord { areaOfConcernId = 1, remark = "a" },
                new StudentAverageRatingRecord { areaOfConcernId = 2, remark = "b" },
                new StudentAverageRatingRecord { areaOfConcernId = 2, remark = "c" },
                new StudentAverageRatingRecord { areaOfConcernId = 2 },
            });
            // Aggregate is private and generic, so it is closed over the record type and called
            // with the b switch set to COUNT and an optional f filter.
            var aggregate = typeof(MergeFieldModel).GetMethod("Aggregate", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(StudentAverageRatingRecord));
            object Count(string property, string filter = null)
            {
                var switches = new Dictionary<char, string> { ['b'] = "COUNT" };
                if (filter != null) switches['f'] = filter;
                return aggregate.Invoke(null, new object[] { records, property, switches });
            }

            // Five records minus the one without a remark gives 4.
            Assert.Equal(4, Count("remark*NON-NULL"));
            // Area 2's non-null remarks are "b" and "c", which gives 2.
            Assert.Equal(2, Count("remark*NON-NULL", "areaOfConcernId == '2'"));
            // b, c and null
            Assert.Equal(3, Count("remark", "areaOfConcernId == '2'"));
        }

        [Fact]
        public void ExcelExport_DisposeWithoutAStartedExcelOrTwiceDoesNothing()
        {
            // The test passes when neither call throws, first before anything was exported and
            // then a second time.
            var exporting = new ECOPES.Engine.ExcelExporting.Exporting();
            exporting.Dispose();
            exporting.Dispose();
        }

        [Fact]
        public void ExcelTemplates_HoldTheDataSheetAndTheRangeTheExporterFormats()
        {
            // Each Excel template needs a sheet named Data and a custom document property that
            // mentions PostFormatRange.
            foreach (var file in Directory.GetFiles(FOLDER, "*.xlsx"))
            {
                Assert.Contains("name=\"Data\"", Part(file, "xl/workbook.xml"));
                Assert.Contains("PostFormatRange", Part(file, "docProps/custom.xml"));
            }
            // Ten workbooks, consistent with the five questionnaire areas in two languages that
            // the student export test looks for.
            Assert.Equal(10, Directory.GetFiles(FOLDER, "*.xlsx").Length);
        }
    }
}

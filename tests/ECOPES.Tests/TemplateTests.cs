using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using ECOPES.Engine.WordReporting.ContentControlComponent;
using ECOPES.Engine.WordReporting.Utility;
using ECOPES.Record.Coaching;
using ECOPES.Record.Programme;
using ECOPES.Record.Rubric;
using ECOPES.Repository;
using Xunit;

namespace ECOPES.Tests
{
    public class TemplateTests
    {
        static readonly string FOLDER = Path.Combine(AppContext.BaseDirectory, "Asset", "template");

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
            using var zip = ZipFile.OpenRead(file);
            using var reader = new StreamReader(zip.GetEntry(part).Open());
            return reader.ReadToEnd();
        }

        static object[,] Query<T>(string statement, IList<T> records, out (string code, string message) status)
        {
            Repository<T>.operation = RepositoryInMemory.QueryForResultSet;
            return new Repository<T>().QueryResultSet(statement, records, out status);
        }

        [Fact]
        public void WordTemplates_NameOnlyPropertiesOfTheirRecordInTheEnginesGrammar()
        {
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
                        var argument = code.Split('\\')[0].Trim().Split(new[] { ' ' }, 2)[1].Trim();
                        if (argument.StartsWith("SELECT "))
                        {
                            var arguments = new object[] { argument, Array.CreateInstance(type, 0), null };
                            query.MakeGenericMethod(type).Invoke(null, arguments);
                            Assert.True(((string, string))arguments[2] == ("M0", null), $"{name} ({language}): {argument}");
                        }
                        else
                        {
                            Assert.True(type.GetProperty(argument) != null, $"{name} ({language}): {code}");
                        }
                    }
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
            var statement = Regex.Match(xml, "MERGEREC (SELECT [^<\\\\]*)").Groups[1].Value.Trim();
            var records = new[] {
                new StudentAverageRatingRecord { areaOfConcernId = 2, areaOfConcernName = "Emotion", completionDate = DateTimeOffset.Now, rating1 = 3 },
                new StudentAverageRatingRecord { areaOfConcernId = 1, areaOfConcernName = "Learning" },
            };

            var grid = Query(System.Net.WebUtility.HtmlDecode(statement), records, out var status);

            Assert.Equal("M0", status.code);
            Assert.Equal((2, 12), (grid.GetLength(0), grid.GetLength(1)));
            Assert.Equal(("Area of concern", "Executive skill 1", "Emotion", 3.0), (grid[0, 0], grid[0, 1], grid[1, 0], Convert.ToDouble(grid[1, 1])));
        }

        [Fact]
        public void ExcelTemplates_HoldTheDataSheetAndTheRangeTheExporterFormats()
        {
            foreach (var file in Directory.GetFiles(FOLDER, "*.xlsx"))
            {
                Assert.Contains("name=\"Data\"", Part(file, "xl/workbook.xml"));
                Assert.Contains("PostFormatRange", Part(file, "docProps/custom.xml"));
            }
            Assert.Equal(10, Directory.GetFiles(FOLDER, "*.xlsx").Length);
        }
    }
}

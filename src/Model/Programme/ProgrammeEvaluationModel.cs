/*
 * Builds database commands for programme evaluations and converts them between stored entities,
 * brief listings, decrypted records and editable contexts. Callers load entities through
 * SupplyData, or produce one through GenerateSingle, before RetrieveBrief or Retrieve read the
 * shared data array. Saving takes two commands that share one list. EnquireSequenceCommand
 * collects every row of the school year, including deleted ones, into that list. UpsertCommand's
 * deferred body then reads the list to pick the next sequence or to confirm an existing one. Ids
 * are split by division and remainder by 100 into school year and sequence in GetSchoolYear and
 * GenerateDeleted.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Model.Utility;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Programme;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ECOPES.Model.Programme
{
    public class ProgrammeEvaluationModel : IBaseModel<ProgrammeEvaluation, ProgrammeEvaluationModel>
    {

        /// <summary>
        /// Plain fields copied from a context into the entity by GenerateSingle, passed to
        /// DecryptOne by Retrieve, and selected by SelectBriefCommand.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES = {
            nameof(ProgrammeEvaluation.schoolYear),
            nameof(ProgrammeEvaluation.sequence),
            nameof(ProgrammeEvaluation.meetingDate),
            nameof(ProgrammeEvaluation.submissionTime)
        };

        /// <summary>
        /// Fields copied into each ProgrammeEvaluationBrief by RetrieveBrief; it includes id but
        /// not sequence, because each brief gets a computed displaySequence instead.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES_BRIEF = {
            nameof(ProgrammeEvaluation.id),
            nameof(ProgrammeEvaluation.schoolYear),
            nameof(ProgrammeEvaluation.meetingDate),
            nameof(ProgrammeEvaluation.submissionTime)
        };

        /// <summary>
        /// Fields copied from a record into a context by Transform, combining the entity's plain
        /// fields with the record's content fields.
        /// </summary>
        private static readonly string[] PROPERTY_NAMES_CONTEXT = {
            nameof(ProgrammeEvaluation.id),
            nameof(ProgrammeEvaluation.schoolYear),
            nameof(ProgrammeEvaluation.sequence),
            nameof(ProgrammeEvaluation.meetingDate),
            nameof(ProgrammeEvaluation.submissionTime),
            nameof(ProgrammeEvaluationRecord.presentPerson),
            nameof(ProgrammeEvaluationRecord.feedbackSchool),
            nameof(ProgrammeEvaluationRecord.feedbackParent),
            nameof(ProgrammeEvaluationRecord.feedbackStudent),
            nameof(ProgrammeEvaluationRecord.effectivenessStudent),
            nameof(ProgrammeEvaluationRecord.effectivenessPersonnel),
            nameof(ProgrammeEvaluationRecord.effectivenessSystem),
            nameof(ProgrammeEvaluationRecord.factorSystem),
            nameof(ProgrammeEvaluationRecord.factorPersonnel),
            nameof(ProgrammeEvaluationRecord.factorStudent),
            nameof(ProgrammeEvaluationRecord.factorOther),
            nameof(ProgrammeEvaluationRecord.futureDirection)
        };

        /// <summary>
        /// The school year plus the content fields of a context, without id, sequence or dates.
        /// </summary>
        public static readonly string[] PROPERTY_NAMES_REPORT = {
            nameof(ProgrammeEvaluation.schoolYear),
            nameof(ProgrammeEvaluationContext.presentPerson),
            nameof(ProgrammeEvaluationContext.feedbackSchool),
            nameof(ProgrammeEvaluationContext.feedbackParent),
            nameof(ProgrammeEvaluationContext.feedbackStudent),
            nameof(ProgrammeEvaluationContext.effectivenessStudent),
            nameof(ProgrammeEvaluationContext.effectivenessPersonnel),
            nameof(ProgrammeEvaluationContext.effectivenessSystem),
            nameof(ProgrammeEvaluationContext.factorSystem),
            nameof(ProgrammeEvaluationContext.factorPersonnel),
            nameof(ProgrammeEvaluationContext.factorStudent),
            nameof(ProgrammeEvaluationContext.factorOther),
            nameof(ProgrammeEvaluationContext.futureDirection)
        };


        /// <summary>
        /// Set only by SupplyData or GenerateSingle; it stays null until one of them runs, which
        /// RetrieveBrief and Retrieve check.
        /// </summary>
        public ProgrammeEvaluation[] data { get; private set; }

        /// <summary>
        /// Single throws unless data holds exactly one entity, so Retrieve needs a model supplied
        /// with one row.
        /// </summary>
        public ProgrammeEvaluation datum => data.Single();



        /// <summary>
        /// Projects the PROPERTY_NAMES fields of every non-deleted evaluation across all school
        /// years; the join yields "$.schoolYear, $.sequence, $.meetingDate, $.submissionTime".
        /// </summary>
        public static Command SelectBriefCommand()
        {
            return new Command(
                Manipulations.SQL<ProgrammeEvaluation>,
                $"SELECT {string.Join(", ", PROPERTY_NAMES.Select(p => "$." + p))} FROM {nameof(ProgrammeEvaluation)} WHERE $.{nameof(ProgrammeEvaluation.isDeleted)} = false;"
            );
        }

        public static Command SelectCommand(int id)
        {
            return new Command(
                Manipulations.Find<ProgrammeEvaluation>,
                $" $._id = {id} "
            );
        }

        /// <summary>
        /// Selects id, year, sequence and deletion flag of every row in the school year into
        /// existingSequences, the list that UpsertCommand later reads.
        /// </summary>
        public static Command EnquireSequenceCommand(int schoolYear, List<object> existingSequences)
        {
            return new Command(
                Manipulations.SQL<ProgrammeEvaluation>,
                $"SELECT $._id, $.{nameof(ProgrammeEvaluation.schoolYear)}, $.{nameof(ProgrammeEvaluation.sequence)}, $.{nameof(ProgrammeEvaluation.isDeleted)} " +
                $"FROM {nameof(ProgrammeEvaluation)} " +
                $"WHERE $.{nameof(ProgrammeEvaluation.schoolYear)} = {schoolYear};"
                // Filter `isDeleted` is not used, because deleted/incomplete records lead to restrict insertion
                ,
                option: new Option { result = existingSequences }
            );
        }


        /// <summary>
        /// A sequence of 0 marks a new evaluation; any other value marks an update of an existing
        /// row.
        /// </summary>
        public static Command UpsertCommand(ProgrammeEvaluation programmeEvaluation, bool withSubmission, List<object> existingSequences)
        {
            return new Command(
                Manipulations.Upsert<ProgrammeEvaluation>,
                null, new Lazy<IEnumerable<object>>(() =>
                {
                    // The body runs only when the lazy value is evaluated, so it sees whatever the
                    // enquiry has put in existingSequences by then, and it may change the passed
                    // entity's sequence and submissionTime.
                    var existingProgrammeEvaluations = existingSequences.Cast<ProgrammeEvaluation>();

                    if (programmeEvaluation.sequence == 0)
                    {
                        // At most four live evaluations per school year: with four non-deleted
                        // rows the insert is refused, and deleted rows are not counted here.
                        if(existingProgrammeEvaluations.Count(e => !e.isDeleted) >= 4)
                        {
                            throw new DataIntegrityException("Existing programme evaluations exceed limit!");
                        }

                        // Deleted rows still count toward the maximum, so numbers are not reused:
                        // with sequences 1, 2 and 3, where 2 is deleted, the next is 4.
                        var existingSequenceNumbers = existingProgrammeEvaluations.Select(e => e.sequence).ToArray();

                        var newSequence = existingSequenceNumbers.Length == 0 ? 1 : existingSequenceNumbers.Max() + 1;

                        // The sequence must stay within two digits, since ids split it off with
                        // the remainder by 100.
                        if (newSequence > 99)
                        {
                            throw new DataIntegrityException("Next sequence of programme evaluation exceeds limit! Too many deletions previously!");
                        }

                        programmeEvaluation.sequence = newSequence;
                    }
                    else if (!existingProgrammeEvaluations
                        .Any(e => e.id == programmeEvaluation.id && e.sequence == programmeEvaluation.sequence))
                    {
                        // An update is accepted only if a row with the same id and sequence
                        // already exists in that school year's list.
                        throw new DataIntegrityException("Existing programme evaluation sequence mismatch!");
                    }

                    if (withSubmission)
                    {
                        // Uses local time, and only when submitting; a save without submission
                        // leaves submissionTime as the caller supplied it.
                        programmeEvaluation.submissionTime = DateTime.Now;
                    }

                    return new[] { programmeEvaluation };
                })
            );
        }

        /// <summary>
        /// Writes an entity built by GenerateDeleted through the same upsert, without the sequence
        /// checks of UpsertCommand.
        /// </summary>
        public static Command UpsertDeleteCommand(ProgrammeEvaluation deletedProgrammeEvaluation)
        {
            return Command.Create(Manipulations.Upsert<ProgrammeEvaluation>, null, deletedProgrammeEvaluation);
        }


        /// <summary>
        /// Integer division drops the two-digit sequence: 1203 gives 12.
        /// </summary>
        public static int GetSchoolYear(int id) => id / 100; //not from entity, but record!

        /// <summary>
        /// Rejects a null key before anything is copied. It then copies the PROPERTY_NAMES fields
        /// as plain values, applies EncryptFrom with the key, and keeps the result as the only
        /// entity in data.
        /// </summary>
        public ProgrammeEvaluation GenerateSingle(ProgrammeEvaluationContext programmeEvaluationContext, byte[] exactKey)
        {
            if (exactKey == null)
            {
                throw new ArgumentNullException("User key must not be null!");
            }

            var encryptedProgrammeEvaluation = programmeEvaluationContext
                .CopyPropertiesTo(new ProgrammeEvaluation(), PROPERTY_NAMES)
                .EncryptFrom(programmeEvaluationContext, exactKey);

            data = new[] { encryptedProgrammeEvaluation };

            return encryptedProgrammeEvaluation;
        }

        public Dictionary<int, ProgrammeEvaluationBrief[]> RetrieveBrief(HashSet<int> includedSchoolYears)
        {
            if (data == null)
            {
                throw new InvalidOperationException("Supply data in `ProgrammeEvaluationModel` first!");
            }

            // The current school year is always included, even when it has no evaluations, and it
            // is added to the caller's own set.
            var thisSchoolYear = DateHelper.GetSchoolYear(true);

            includedSchoolYears.Add(thisSchoolYear);

            // Every requested year starts with an empty array, so years without rows still appear
            // in the result.
            var briefProgrammeEvaluationDictionary = includedSchoolYears.ToDictionary(y => y, y => new ProgrammeEvaluationBrief[0]);

            // Groups by school year and numbers each group by ascending id, so stored sequences 1,
            // 3 and 4 become displaySequence 1, 2 and 3. Years found in data but not requested are
            // added as new keys.
            foreach (var schoolYearGroup in data.AsParallel().GroupBy(e => e.schoolYear).ToDictionary(g => g.Key,
                g => g.OrderBy(e => e.id).Select((e, i) => e.CopyPropertiesTo(new ProgrammeEvaluationBrief { displaySequence = i + 1 }, PROPERTY_NAMES_BRIEF)).ToArray()))
            {
                briefProgrammeEvaluationDictionary[schoolYearGroup.Key] = schoolYearGroup.Value;
            }

            return briefProgrammeEvaluationDictionary;
        }

        public ProgrammeEvaluationRecord Retrieve(byte[] exactKey)
        {
            if (data == null)
            {
                throw new InvalidOperationException("Supply data in `ProgrammeEvaluationModel` first!");
            }

            // datum throws unless exactly one entity is loaded.
            var singleProgrammeEvaluation = datum;

            // Only id is set directly from the entity; DecryptOne receives PROPERTY_NAMES and the
            // key for the rest.
            return singleProgrammeEvaluation.DecryptOne(new ProgrammeEvaluationRecord { id = singleProgrammeEvaluation.id }, exactKey, PROPERTY_NAMES);
        }


        public ProgrammeEvaluationModel SupplyData(IEnumerable<object> data)
        {
            // Cast throws while the array is built if any element is not a ProgrammeEvaluation;
            // any previous data is replaced.
            this.data = data.Cast<ProgrammeEvaluation>().ToArray();

            return this;
        }


        public static ProgrammeEvaluationContext Transform(ProgrammeEvaluationRecord programmeEvaluationRecord, ProgrammeDifficultyRecord[] programmeDifficultyRecords)
        {
            var programmeEvaluationContext = programmeEvaluationRecord.CopyPropertiesTo(new ProgrammeEvaluationContext(), PROPERTY_NAMES_CONTEXT);

            if (programmeDifficultyRecords.Length > 0)
            {
                // Difficulties are renumbered from 1 in array order and get temporary ids counting
                // up from int.MinValue: the first is int.MinValue, the second int.MinValue + 1.
                programmeEvaluationContext.difficultys = new System.Collections.ObjectModel.ObservableCollection<ProgrammeDifficultyContext>(programmeDifficultyRecords
                    .Select((d, i) => d.CopyPropertiesTo(
                        new ProgrammeDifficultyContext { sequence = i + 1, temporaryId = i + int.MinValue }, ProgrammeDifficultyModel.PROPERTY_NAMES_CONTEXT)).ToArray());
            }
            else if (programmeEvaluationRecord.submissionTime != null) // 1. success with zero difficulty. 2. reference history (complete all, but zero difficulty)
            {
                programmeEvaluationContext.difficultys = new System.Collections.ObjectModel.ObservableCollection<ProgrammeDifficultyContext>();
            }

            // With no difficulties and no submission time, difficultys is left as the new
            // context's default.
            return programmeEvaluationContext;
        }


        public static ProgrammeEvaluation GenerateDeleted(int id)
        {
            // Splits the id by 100: 1203 gives school year 12 and sequence 3.
            var deletedProgrammeEvaluation = new ProgrammeEvaluation { schoolYear = GetSchoolYear(id), sequence = id % 100, isDeleted = true };

            // The id is compared after only schoolYear and sequence are set, so only ids
            // consistent with those two fields pass.
            if (deletedProgrammeEvaluation.id != id)
            {
                throw new ArgumentException("Invalid programme evaluation ID to be deleted!");
            }

            return deletedProgrammeEvaluation;
        }
    }
}

/*
 * Builds repository commands that read, replace and delete the difficulty entries of one programme
 * evaluation, and converts between encrypted entities and readable records. Generate turns form
 * contexts into numbered, encrypted entities and stores them in data. Retrieve decrypts whatever
 * data holds, so SupplyData or Generate must run first. DeleteBeforeUpsertCommand and
 * UpsertCommand both read the evaluation's id lazily, so they can be built before that id is
 * known.
 */
using ECOPES.Entity;
using ECOPES.Model.Extension;
using ECOPES.Record._ViewModel;
using ECOPES.Record.Programme;
using ECOPES.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using static ECOPES.Model.Extension.ModelExtension;

namespace ECOPES.Model.Programme
{
    public class ProgrammeDifficultyModel : IBaseModel<ProgrammeDifficulty, ProgrammeDifficultyModel>
    {
        private static readonly String[] PROPERTY_NAMES = new String[]
        {
            nameof(ProgrammeDifficultyRecord.sequence)
        };

        public static readonly String[] PROPERTY_NAMES_CONTEXT = new String[]
        {
            nameof(ProgrammeDifficultyContext.difficulty),
            nameof(ProgrammeDifficultyContext.solution)
        };

        public static readonly String[] PROPERTY_NAMES_REPORT = new String[]
        {
            nameof(ProgrammeEvaluationReportRecord.difficultyId),
            nameof(ProgrammeDifficultyContext.difficulty),
            nameof(ProgrammeDifficultyContext.solution),
        };

        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.data"/>
        public ProgrammeDifficulty[] data { get; set; }


        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.SelectCommand"/>
        public static Command SelectCommand(Int32 programmeEvaluationId)
        {
            // The id is formatted straight into the clause text, so the filter matches every
            // difficulty of that evaluation.
            return Command.Create(Manipulations.Find<ProgrammeDifficulty>, $" $.programmeEvaluationId = {programmeEvaluationId} ");
        }

        public static Command UpsertCommand(ProgrammeDifficulty[] programmeDifficultys,
            ProgrammeEvaluation correspondingProgrammeEvaluation)
        {
            // The lambda runs only when the Lazy value is first read, so each entity gets the
            // evaluation's id at that moment. The passed entities are changed in place.
            return new Command(Manipulations.Upsert<ProgrammeDifficulty>, null, new Lazy<IEnumerable<Object>>(() =>
            {
                Array.ForEach(programmeDifficultys, d =>
                {
                    d.programmeEvaluationId = correspondingProgrammeEvaluation.id;
                });
                return programmeDifficultys;
            }));
        }

        public static Command DeleteBeforeUpsertCommand(ProgrammeEvaluation correspondingProgrammeEvaluation)
        {
            // The clause uses a placeholder filled from the lazy parameter list, which again
            // defers reading the evaluation id.
            return new Command(Manipulations.Delete<ProgrammeDifficulty>,
                clause: " $.programmeEvaluationId = @0 ",
                parameters: new Lazy<IEnumerable<Object>>(() => new Object[] { correspondingProgrammeEvaluation.id }));
        }

        public static Command DeleteCommand(Int32 programmeEvaluationId)
        {
            return new Command(Manipulations.Delete<ProgrammeDifficulty>,
                clause: $" $.programmeEvaluationId = {programmeEvaluationId} ");
        }


        public ProgrammeDifficulty[] Generate(IList<ProgrammeDifficultyContext> programmeDifficultyContexts, Byte[] exactKey)
        {
            // Entries whose difficulty and solution are both empty are dropped before numbering,
            // so sequence stays contiguous from 1. For example, contexts [filled, empty, filled]
            // get sequences 1 and 2. The result also replaces data.
            return data = programmeDifficultyContexts.Where(c => c.difficulty != "" || c.solution != "")
                .Select((c, i) =>
                {
                    return new ProgrammeDifficulty { sequence = i + 1 }
                    .EncryptFrom(c, exactKey);
                }).ToArray();
        }

        public ProgrammeDifficultyRecord[] Retrieve(Byte[] exactKey)
        {
            if (data == null)
                throw new InvalidOperationException("Supply data in `ProgrammeDifficultyModel` first!");

            // A zero-length data returns an empty array without calling DecryptAll.
            if (data.Length == 0)
                return new ProgrammeDifficultyRecord[0];

            // Records come back ordered by sequence, which restores the order that Generate
            // numbered.
            return data.DecryptAll(exactKey, new ProgrammeDifficultyRecord[0],
                  otherPropertyNames: PROPERTY_NAMES, order: r => r.sequence);
        }


        /// <inheritdoc cref="IBaseModel{TEntity, TModel}.SupplyData(IEnumerable{object})"/>
        public ProgrammeDifficultyModel SupplyData(IEnumerable<Object> data)
        {
            // Every item must be a ProgrammeDifficulty, or Cast throws when ToArray enumerates.
            // Returning this lets a caller chain Retrieve.
            this.data = data.Cast<ProgrammeDifficulty>().ToArray();
            return this;
        }

        /// <exception cref="NotImplementedException"/>
        ProgrammeDifficulty IBaseModel<ProgrammeDifficulty, ProgrammeDifficultyModel>.datum =>
            throw new NotImplementedException("Use ProgrammeDifficultyModel `data` only.");

    }
}

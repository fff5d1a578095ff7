/*
 * Groups programme evaluation briefs by school year into observable collections. The groups are
 * filled through a write-only setter and trimmed by Remove, which renumbers the remaining briefs'
 * display sequence.
 */
using ECOPES.Model.Programme;
using ECOPES.Record.Programme;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ECOPES.Record._ViewModel
{
  public class ProgrammeEvaluationSummaryRecord
  {
    public Dictionary<int, ObservableCollection<ProgrammeEvaluationBrief>> programmeEvaluationBriefs { get; set; }


    public void Remove(int id)
    {
      var schoolYear = ProgrammeEvaluationModel.GetSchoolYear(id);

      // Throws KeyNotFoundException if no group exists for the school year derived from the id.
      ObservableCollection<ProgrammeEvaluationBrief> briefs = programmeEvaluationBriefs[schoolYear];

      ProgrammeEvaluationBrief[] newBriefs = 
        briefs.Where(b => b.id != id)
          .ToArray();

      // The collection instance is kept and refilled rather than replaced; survivors are
      // renumbered from 1, so removing the second of three leaves 1 and 2.
      briefs.Clear();

      for (int i = 0; i < newBriefs.Length; i++)
      {
        ProgrammeEvaluationBrief brief = newBriefs[i];
        brief.displaySequence = i+1;

        briefs.Add(brief);
      }
    }

    /// <summary>
    /// Appends to any existing groups rather than replacing them; a brief with displaySequence 0 or
    /// below still creates its year's collection, which may stay empty, but the brief is not added.
    /// </summary>
    public IEnumerable _programmeEvaluationBriefs { set
      {
        if (programmeEvaluationBriefs == null)
        {
          programmeEvaluationBriefs = new Dictionary<int, ObservableCollection<ProgrammeEvaluationBrief>>();
        }

        foreach (ProgrammeEvaluationBrief b in value.Cast<ProgrammeEvaluationBrief>().ToArray())
        {
          if (!programmeEvaluationBriefs.ContainsKey(b.schoolYear))
          {
            programmeEvaluationBriefs[b.schoolYear] = new ObservableCollection<ProgrammeEvaluationBrief>();
          }

          if (b.displaySequence > 0)
          {
            programmeEvaluationBriefs[b.schoolYear].Add(b);
          }
        }
      }
    }

  }
}

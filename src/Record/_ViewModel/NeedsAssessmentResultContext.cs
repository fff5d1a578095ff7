/*
 * Backs the needs assessment result view for one student. It narrows the questionnaire ratings to
 * those actually submitted and keeps a two-step selection: pending isToSelect flags against
 * confirmed isSelected flags, where confirming rebuilds the bar chart. A two-step remark edit ends
 * in the locked state. The access value gates editing, and its setter raises change notices for
 * every flag derived from it, so bound controls refresh together.
 */
using ECOPES.Model.Extension.ChartHelper;
using ECOPES.Model.Rubric;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using OxyPlot;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ECOPES.Record._ViewModel
{
  public class NeedsAssessmentResultContext : INotifyPropertyChanged
  {
    public PlotController nonePlotController { get; } = ControllerHelper.GetPlotController();

    private string _pendingRemark;
    private Access _access; 

    public StudentBrief studentBrief { get; set; }
    public ExecutiveSkillViewer[] executiveSkillViewers { get; set; }
    public LevelViewer[] levelViewers { get; set; }
    public StudentQuestionnaireRatingRecord[] questionnaireRatings
    {
      get; set;
    }
    public PlotModel plotModel { get; set; }
    public string classCode { get; set; }
    public string classNumber { get; set; }

    /// <summary>
    /// A rating counts as submitted when its submissionTime is later than DateTime.MinValue; with
    /// null questionnaireRatings this yields null.
    /// </summary>
    public StudentQuestionnaireRatingRecord[] shownQuestionnaires
      => questionnaireRatings?.Where(r => r.submissionTime > DateTime.MinValue)?.ToArray();
    /// <summary>
    /// With null ratings the lifted comparison null &gt; 1 is false, so filtering needs at least
    /// two submitted ratings.
    /// </summary>
    public bool isFilterEnabled
      => questionnaireRatings?.Count(r => r.submissionTime > DateTime.MinValue) > 1;
    public bool isEditAllowed
      => _access == Access.EDIT || _access == Access.LOCK;
    public bool isEditing
      => _access == Access.EDIT;
    public bool isLocked
      => _access == Access.LOCK;
    public bool isExportEnabled
      => questionnaireRatings?.Count(r => r.submissionTime > DateTime.MinValue) > 0;
    /// <summary>
    /// Validation fails with error 306 when no shown questionnaire is marked to select, including
    /// when questionnaireRatings is null.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = Messenger.E_CODE + "306")]
    public int pendingSelectionsCount
    { 
      get => shownQuestionnaires?.Count(q => q.isToSelect) ?? 0; 
      // The assigned value is discarded; any assignment only raises the change notice so bindings
      // re-read the count and re-run its Range validation.
      set => OnPropertyChanged(nameof(pendingSelectionsCount));
    }

    public string remark { get; set; }
    public string pendingRemark 
    { 
      // Until an edit is stored, the pending remark reads through to the confirmed remark.
      get => _pendingRemark ?? remark; 
      set => _pendingRemark = value;
    }
    public Access access
    { 
      get => _access; 
      set
      {
        _access = value;
        OnPropertyChanged(nameof(access));
        OnPropertyChanged(nameof(isEditAllowed));
        OnPropertyChanged(nameof(isEditing));
        OnPropertyChanged(nameof(isLocked));
      }
    }

    /// <summary>
    /// Confirming copies each record's pending isToSelect into isSelected and rebuilds the chart;
    /// cancelling resets isToSelect from isSelected, discarding unconfirmed picks. Every record is
    /// visited, not only submitted ones, and questionnaireRatings must not be null.
    /// </summary>
    public void UpdateSelection(bool isConfirmed)
    {
      foreach (var record in questionnaireRatings)
      {
        if (isConfirmed)
        {
          record.isSelected = record.isToSelect;
        }
        else
        {
          record.isToSelect = record.isSelected;
        }
      }

      if (isConfirmed)
      {
        // The chart is built from all ratings, and the new model replaces the old one, so the
        // change notice below is needed for the view to pick it up.
        plotModel = StudentRubricModelCollation.ToBarSeries(questionnaireRatings);
        plotModel.InvalidatePlot(true);

        OnPropertyChanged(nameof(plotModel));

        return;
      }
    }

    public void ConfirmRemark()
    {
      // A remark confirmed without edits keeps the previous remark.
      remark = _pendingRemark ?? remark;
      _pendingRemark = null;
      OnPropertyChanged(nameof(remark));
      access = Access.LOCK;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

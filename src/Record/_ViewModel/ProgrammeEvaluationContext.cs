/*
 * Backs the programme evaluation form: meeting details, feedback and effectiveness texts, reviewed
 * students, and an editable list of numbered difficulties. Difficulties are found by temporaryId,
 * while their sequence is kept equal to their 1-based position as rows are added and removed. The
 * access value switches the form between edit, lock and view, and its setter raises every
 * dependent flag; entering view collapses all discussion points. UpdateSequence stamps the
 * evaluation's id onto its review records.
 */
using ECOPES.Record.Common;
using ECOPES.Record.Programme;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ECOPES.Model.Utility;

namespace ECOPES.Record._ViewModel
{
  public class ProgrammeEvaluationContext : INotifyPropertyChanged
  {
    public string presentPerson { get; set; } = "";
    public DateTime? meetingDate { get; set; }
    public string feedbackSchool { get; set; } = "";
    public string feedbackParent { get; set; } = "";
    public string feedbackStudent { get; set; } = "";
    public string effectivenessStudent { get; set; } = "";
    public string effectivenessPersonnel { get; set; } = "";
    public string effectivenessSystem { get; set; } = "";
    public string factorSystem { get; set; } = "";
    public string factorPersonnel { get; set; } = "";
    public string factorStudent { get; set; } = "";
    public string factorOther { get; set; } = "";
    public string futureDirection { get; set; } = "";
    public ReviewStudentRecord[] reviewStudentRecords { get; set; }
    /// <summary>
    /// Starts with one row at sequence 1 whose temporaryId keeps its int.MinValue default.
    /// </summary>
    public ObservableCollection<ProgrammeDifficultyContext> difficultys { get; set; }
      = new ObservableCollection<ProgrammeDifficultyContext>(new ProgrammeDifficultyContext[] { new ProgrammeDifficultyContext() { sequence = 1 } });
    public int id { get; set; }
    public int schoolYear { get; set; }
    public int sequence { get; set; }
    public DateTime? submissionTime { get; set; }

    /// <summary>
    /// Adding is allowed only while editing and below ten rows; AddDifficulty itself reads neither
    /// condition.
    /// </summary>
    public bool isAddDifficultyAllowed => difficultys.Count < 10 && access == Access.EDIT;
    public ICommand addDifficulty => new RelayCommand(AddDifficulty);
    private void AddDifficulty(object _)
    {
      var difficulty = new ProgrammeDifficultyContext() { sequence = difficultys.Count + 1 };

      if (difficultys.Count > 0)
      {
        // New ids continue from the last row's id, so ids stay increasing and distinct while rows
        // are appended; a lone int.MinValue row is followed by int.MinValue + 1. With no rows
        // left, the new row keeps int.MinValue.
        difficulty.temporaryId = difficultys[difficultys.Count - 1].temporaryId + 1;
      }

      difficultys.Add(difficulty);
      OnPropertyChanged(nameof(isAddDifficultyAllowed));
    }
    public void RemoveDifficulty(int temporaryId)
    {
      // Single throws unless exactly one row has this temporaryId.
      ProgrammeDifficultyContext difficulty = difficultys.Single(d => d.temporaryId == temporaryId);

      difficultys.Remove(difficulty);

      // Rows after the removed one move down a place: for sequences 1, 2, 3, removing 2 starts at
      // index 1 and turns 3 into 2.
      for (int i = difficulty.sequence - 1; i < difficultys.Count; i++)
      {
        difficultys[i].sequence -= 1;
      }
      OnPropertyChanged(nameof(isAddDifficultyAllowed));
    }

    [CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit0), ErrorMessage = Messenger.E_CODE + "505")]
    [CustomValidation(typeof(FlagValidator), nameof(FlagValidator.ValidateBit1), ErrorMessage = Messenger.E_CODE + "506")]
    public int meetingDateError
    {
      get
      {
        // Returns 1 for a missing date, 2 for a date later than now (time of day included), and 0
        // otherwise; the two CustomValidation attributes evaluate this value for errors 505 and
        // 506.
        if (meetingDate == null)
        {
          return 1;
        }

        if (meetingDate > DateTime.Now)
        {
          return 2;
        }

        return 0;
      }
      set
      {
        // The assigned value is ignored; any assignment only raises the change notice so
        // validation runs again.
        OnPropertyChanged(nameof(meetingDateError));
      }
    }

    /// <summary>
    /// Each of the four discussion points starts shown; the string keys arrive as command
    /// parameters.
    /// </summary>
    public Dictionary<string, bool> areDiscussionPointsShown { get; } = new Dictionary<string, bool>(4)
    {
      ["31"] = true,
      ["32"] = true,
      ["33"] = true,
      ["5"] = true,
    };
    public ICommand switchDiscussionPointShown => new RelayCommand(SwitchShown);
    private void SwitchShown(object pointNumber)
    {
      // Non-string parameters are ignored, and a key other than the four listed throws
      // KeyNotFoundException on the read.
      if (pointNumber is string key)
      {
        areDiscussionPointsShown[key] = !areDiscussionPointsShown[key];

        OnPropertyChanged(nameof(areDiscussionPointsShown));
      }
    }

    private Access _access = Access.EDIT;
    public Access access
    {
      get => _access;
      set
      {
        _access = value;
        // Entering view hides every point; leaving view later does not show them again.
        if (value == Access.VIEW)
        {
          Array.ForEach(areDiscussionPointsShown.Keys.ToArray(), part =>
          {
            areDiscussionPointsShown[part] = false;
          });
        }

        OnPropertyChanged(nameof(access));
        OnPropertyChanged(nameof(isEditing));
        OnPropertyChanged(nameof(isLocked));
        OnPropertyChanged(nameof(isViewing));
        OnPropertyChanged(nameof(isNotEditing));
        OnPropertyChanged(nameof(canEdit));
        OnPropertyChanged(nameof(isAddDifficultyAllowed));
        OnPropertyChanged(nameof(areDiscussionPointsShown));
      }
    }
    public bool isEditing => access == Access.EDIT;
    public bool isLocked => access == Access.LOCK;
    public bool isViewing => access == Access.VIEW;
    public bool isNotEditing => access != Access.EDIT;
    public bool canEdit => access == Access.EDIT || access == Access.LOCK;
    public ICommand turnToEdit => new RelayCommand(_ => access = Access.EDIT);

    public void UpdateSequence(int sequence, int id)
    {
      this.id = id;
      this.sequence = sequence;
      OnPropertyChanged(nameof(this.sequence));

      // reviewStudentRecords must be set, since Array.ForEach throws on a null array.
      Array.ForEach(reviewStudentRecords, r => r.programmeEvaluationId = id);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

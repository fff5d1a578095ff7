/*
 * Drives one needs assessment rubric question for a student: which question is current among
 * allQuestionIds, the rating and remark given, the matching executive skill progress and the level
 * descriptions to show. Access is derived rather than stored, from whether the user is a coach and
 * whether a submission time exists. Update refreshes the question-specific parts from a freshly
 * loaded context while keeping the student, levels, area of concern and question list. Setters
 * that change inputs raise notices for the derived properties that depend on them.
 */
using ECOPES.Entity;
using ECOPES.Model.Rubric;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace ECOPES.Record._ViewModel
{
  public class NeedsAssessmentRubricContext : INotifyPropertyChanged
  {
    private bool _isDescriptionHidden;
    private DateTime? _submissionTime;

    public StudentBrief studentBrief { get; set; }
    public bool isCoach { get; set; }
    public bool isInstructionRead { get; set; }
    public int rating { get; set; }
    public string remark { get; set; }
    public AreaOfConcernViewer areaOfConcern { get; set; }
    public StudentExecutiveSkillProgress[] executiveSkillProgresses { get; set; }
    public LevelViewer[] levels { get; set; }
    public Dictionary<LanguageCode, FormattedTextViewer[]> question { get; set; }
    public RatingDescription[] ratingDescriptions { get; set; }
    public int currentQuestionId { get; set; }
    public ReadOnlyCollection<int> allQuestionIds { get; set; } = new ReadOnlyCollection<int>(new int[0]);

    public int questionCount
    {
      get
      { 
        return allQuestionIds.Count;
      }
    }
    public int currentQuestionDisplayIndex
    {
      get
      { 
        // IndexOf gives -1 when the current id is missing, so the display index is then 0; for ids
        // [5, 7, 9] and current 7 it is 2.
        return allQuestionIds.IndexOf(currentQuestionId) + 1;
      }
    }
    public bool isFinalQuestion
    {
      get
      {
        // For ids [5, 7, 9] with current 9 this is 3 == 3; with an empty list both sides are 0, so
        // it is also true.
        return currentQuestionDisplayIndex == questionCount;
      }
    }
    public int areaOfConcernId
    {
      get
      {
        return areaOfConcern.id;
      }
    }
    public int executiveSkillId
    {
      get
      {
        return RubricFormattedTextModel.GetExecutiveSkillId(currentQuestionId);
      }
    }
    public int questionNumber
    {
      get
      {
        return RubricFormattedTextModel.GetQuestionNumber(currentQuestionId);
      }
    }
    public bool isConfirmButtonShown
    {
      get
      {
        // A null submissionTime is not equal to DateTime.MinValue, so on a non-final question the
        // button shows only when the time is exactly MinValue.
        return isFinalQuestion || submissionTime == DateTime.MinValue;
      }
    }
    public Access access
    {
      get
      {
        // Non-coaches only view; for coaches any real submission time (neither null nor MinValue)
        // locks the rubric, otherwise it is editable.
        if (!isCoach)
        {
          return Access.VIEW;
        }

        if (submissionTime != null && submissionTime != DateTime.MinValue)
        {
          return Access.LOCK;
        }

        return Access.EDIT;
      }
    }
    public StudentExecutiveSkillProgress currentExecutiveSkill
    {
      get
      {
        // Executive skill ids are used as 1-based positions in executiveSkillProgresses, so id 1
        // reads element 0.
        return executiveSkillProgresses?[executiveSkillId - 1];
      }
    }

    /// <summary>
    /// Inner join of levels to descriptions on level id and ratingNumber: a level with no matching
    /// description, or a description with no level, is left out.
    /// </summary>
    public RatingDescription[] levelAndDescriptions
      => levels
        .Join(
          ratingDescriptions,
          l => l.id,
          d => d.ratingNumber,
          (l, d) => d.WithLevel(l))
        .ToArray();

    public bool isDescriptionHidden
    {
      get => _isDescriptionHidden;
      set
      {
        _isDescriptionHidden = value;
        OnPropertyChanged(nameof(isDescriptionHidden));
      }
    }

    public DateTime? submissionTime
    {
      get => _submissionTime;
      set
      {
        _submissionTime = value;
        OnPropertyChanged(nameof(submissionTime));
        OnPropertyChanged(nameof(isConfirmButtonShown));
        OnPropertyChanged(nameof(access));
      }
    }

    public ICommand toggleDescription
    {
      // Each read creates a new RelayCommand; toggling goes through the setter so the change is
      // announced.
      get => new RelayCommand(_ => { isDescriptionHidden = !_isDescriptionHidden; });
    }
    public ICommand setRating
    {
      // The command parameter is unboxed to int, so it must arrive as a boxed int rather than a
      // string.
      get => new RelayCommand(rating => { this.rating = (int)rating; });
    }

    public void Update(NeedsAssessmentRubricContext fresh)
    {
      // Assigned through the setter so its own notices for submissionTime, isConfirmButtonShown
      // and access are raised.
      submissionTime = fresh.submissionTime;

      rating = fresh.rating;
      remark = fresh.remark;
      question = fresh.question;
      ratingDescriptions = fresh.ratingDescriptions;
      currentQuestionId = fresh.currentQuestionId;
      executiveSkillProgresses = fresh.executiveSkillProgresses;

      // Besides the copied fields, notices go out for each property derived from
      // currentQuestionId, executiveSkillProgresses or ratingDescriptions.
      OnPropertyChanged(nameof(rating));
      OnPropertyChanged(nameof(remark));
      OnPropertyChanged(nameof(question));
      OnPropertyChanged(nameof(currentQuestionDisplayIndex));
      OnPropertyChanged(nameof(isFinalQuestion));
      OnPropertyChanged(nameof(isConfirmButtonShown));
      OnPropertyChanged(nameof(executiveSkillId));
      OnPropertyChanged(nameof(questionNumber));
      OnPropertyChanged(nameof(executiveSkillProgresses));
      OnPropertyChanged(nameof(currentExecutiveSkill));
      OnPropertyChanged(nameof(levelAndDescriptions));
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}

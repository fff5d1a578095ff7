/*
 * Holds the goal-setting and planning view data for one student: an area-of-concern index, reward
 * plan and remark under range and length validation, with the student's brief and detail record
 * and the goal and coaching timeline contexts.
 */
using ECOPES.Record.Abstract;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;
using ECOPES.Record.Student;
using System.ComponentModel.DataAnnotations;

namespace ECOPES.Record._ViewModel
{
  public class GoalSettingAndPlanningRecord : IRewardPlanRecord
  {
    /// <summary>
    /// Starts at -1, outside the 0 to 4 range, so validation reports error 401 until an area is
    /// chosen.
    /// </summary>
    [Range(0, 4, ErrorMessage = Messenger.E_CODE + "401")]
    public int areaOfConcernIndex { get; set; } = -1;
    public int studentId
    {
      get
      {
        // Read through studentBrief, so studentBrief must be set before this is used.
        return studentBrief.id;
      }
    }

    [MaxLength(1500, ErrorMessage = Messenger.E_CODE + "408")]
    public string rewardPlan { get; set; }
    [MaxLength(3000, ErrorMessage = Messenger.E_CODE + "414")]
    public string remark { get; set; }

    public StudentBrief studentBrief { get; set; }
    public StudentDetailRecord studentDetailRecord { get; set; }
    public AreaOfConcernViewer[] areaOfConcernViewers { get; set; }
    public BothGoalContext bothGoalContext { get; set; }
    public CoachingTimelineContext coachingTimelineContext { get; set; }

    public int sessionId { get; }
  }
}

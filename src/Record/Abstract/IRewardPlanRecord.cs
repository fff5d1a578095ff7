/*
 * Reward plan text keyed by read-only student and session ids.
 */
namespace ECOPES.Record.Abstract
{
    public interface IRewardPlanRecord
    {
        int studentId { get; }
        int sessionId { get; }
        string rewardPlan { get; set; }
    }
}

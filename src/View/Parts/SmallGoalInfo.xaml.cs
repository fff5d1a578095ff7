/*
 * Saves a small goal whenever its start date binding pushes a new value.
 */
using ECOPES.Model.Coaching;
using ECOPES.Model.Extension;
using ECOPES.Record._ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace ECOPES.View.Parts
{
    public partial class SmallGoalInfo : UserControl
    {
        public SmallGoalInfo()
        {
            InitializeComponent();
        }

        private void StartDate_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // The context is read at each update rather than cached, and the save is skipped when
            // DataContext holds another type.
            if (DataContext is not CoachingSessionSmallGoalContext coachingSessionSmallGoalContext) return;
            CoachingSmallGoalModel.UpdatePartially(coachingSessionSmallGoalContext);
        }
    }
}

/*
 * A control for a big goal and its executive skills. Each toggle button source update zeroes the
 * context's executiveSkillsCount and writes the error-flag binding on ExecutiveSkillsContainer
 * back to its source, which revalidates the skills.
 */
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// Interaction logic for BigGoalAndExecutiveSkills.xaml
    /// </summary>
    public partial class BigGoalAndExecutiveSkills : UserControl
    {
        public BigGoalAndExecutiveSkills()
        {
            InitializeComponent();

            Resources = null;

            this.Loaded += (s, e) =>
            {
                // The context is captured on Loaded, and the toggle handler below depends on this
                // having run first.
                bothGoalContext = (BothGoalContext)DataContext;
            };
        }

        private BothGoalContext bothGoalContext;

        private void ToggleButton_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            bothGoalContext.executiveSkillsCount = 0;
            ExecutiveSkillsContainer.GetBindingExpression(Wpf.AttachedProperties.Placeholder.ErrorFlagProperty).UpdateSource();
        }
    }
}

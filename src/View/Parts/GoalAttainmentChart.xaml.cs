/*
 * Hosts a chart view bound to the given goal context, and keeps the isBigGoalOnly value passed at
 * construction as a read-only property.
 */
using ECOPES.Record._ViewModel;
using System.Windows;
using System.Windows.Controls;


namespace ECOPES.View.Parts
{
    public partial class GoalAttainmentChart : UserControl
    {
        public int isBigGoalOnly { get; }
        public GoalAttainmentChart(int isBigGoalOnly, BothGoalContext bothGoalContext)
        {
            this.isBigGoalOnly = isBigGoalOnly;
            DataContext = bothGoalContext;
            this.InitializeComponent();
            this.Resources = null;
        }
    }
}

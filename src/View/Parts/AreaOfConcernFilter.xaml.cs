/*
 * A popup control for choosing areas of concern. Each checkbox source update and the Confirm
 * button re-run validation by pushing the error-flag binding on SelectionContainer back to its
 * source. Confirm keeps the pending selection on the NeedsAssessmentResultContext only when
 * validation passes; Cancel discards it. Both buttons then close the popup through the window's
 * DISMISS command.
 */
using ECOPES.Record._ViewModel;
using ECOPES.Wpf.AttachedProperties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// Interaction logic for AreaOfConcernFilter.xaml
    /// </summary>
    public partial class AreaOfConcernFilter : UserControl
    {
        public WindowBaseContext windowBaseContext
        {
            get;
        }

        public AreaOfConcernFilter(WindowBaseContext windowBaseContext)
        {
            this.windowBaseContext = windowBaseContext;
            InitializeComponent();

            Resources = null;
        }

        private void CheckBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Taken from DataContext the first time Validate runs, so it is still null if Cancel is
        /// pressed before any validation; Cancel's null-conditional call covers that case.
        /// </summary>
        private NeedsAssessmentResultContext needsAssessmentResultContext;
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
            {
                return;
            }

            // This line is reached only after Validate has run, so the context is already set
            // here.
            needsAssessmentResultContext.UpdateSelection(true);
            windowBaseContext.DISMISS.Execute(null);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            needsAssessmentResultContext?.UpdateSelection(false);
            windowBaseContext.DISMISS.Execute(null);
        }

        private bool Validate()
        {
            if (needsAssessmentResultContext == null)
            {
                needsAssessmentResultContext = (NeedsAssessmentResultContext)DataContext;
            }
            // The pending count is zeroed before UpdateSource writes the error flag back to its
            // source. HasError then reports whether that write failed validation.
            needsAssessmentResultContext.pendingSelectionsCount = 0;

            BindingExpression bindingExpression = SelectionContainer.GetBindingExpression(Placeholder.ErrorFlagProperty);
            bindingExpression.UpdateSource();
            return !bindingExpression.HasError;
        }
    }
}

using ECOPES.View.V5ProgrammeEvaluation;
using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// Interaction logic for DifficultyTable.xaml
    /// </summary>
    public partial class DifficultyTable : UserControl
    {
        private Screen52 parentWindow;

        public DifficultyTable()
        {
            InitializeComponent();

            Resources = null;
        }

        private void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The parent window is found on first use and cached. The control must be hosted in a
            // Screen52 window, or the cast throws.
            parentWindow ??= (Screen52)System.Windows.Window.GetWindow(this);
            // The CommandParameter is the row's temporaryId, which DeleteDifficulty expects.
            int temporaryId = (int)((Button)sender).CommandParameter;
            parentWindow.DeleteDifficulty(temporaryId);
        }
    }
}

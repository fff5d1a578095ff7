using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// Interaction logic for ActivationCode.xaml
    /// </summary>
    public partial class ActivationCode : UserControl
    {
        /// <summary>
        /// All data for this popup comes from the DataContext set by the caller.
        /// </summary>
        public ActivationCode()
        {
            InitializeComponent();
        }
    }
}

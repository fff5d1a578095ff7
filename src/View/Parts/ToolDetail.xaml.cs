/*
 * Code-behind for the tool detail control; after loading its XAML, it discards the control's own
 * resource dictionary.
 */
using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// ToolDetail.xaml 的互動邏輯
    /// </summary>
    public partial class ToolDetail : UserControl
    {
        public ToolDetail()
        {
            InitializeComponent();
            Resources = null;
        }
    }
}

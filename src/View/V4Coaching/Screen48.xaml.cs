/*
 * Draggable toolbox window with only a close button and title bar dragging. Its content comes from
 * the DataContext set by the window that opens it, as Screen44 does with
 * toolCategoryDetailRecords.
 */
using ECOPES.View.CommonControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ECOPES.View.V4Coaching
{
    /// <summary>
    /// Screen48.xaml 的互動邏輯
    /// </summary>
    public partial class Screen48 : WindowBase
    {
        public Screen48() : base(48)
        {
            InitializeComponent();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Draggable panel window that Screen44 opens with the panel id of the clicked button. The
 * write-only panelId property and each tab click store the id in windowBaseContext.panelId, which
 * is the window's only state.
 */
using ECOPES.View.CommonControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ECOPES.View.V4Coaching
{
    /// <summary>
    /// Screen47.xaml 的互動邏輯
    /// </summary>
    public partial class Screen47 : WindowBase
    {
        public Screen47() : base(47)
        {
            InitializeComponent();
        }

        public string panelId { set => windowBaseContext.panelId = value; }

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            var activePanelId = ((Button)sender).CommandParameter?.ToString();
            windowBaseContext.panelId = activePanelId;
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press drags the window, as DragMove requires.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

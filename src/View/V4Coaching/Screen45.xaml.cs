/*
 * Small draggable window whose only state is the active panel id in windowBaseContext.panelId. The
 * write-only panelId property sets it before showing, and each tab button changes it through its
 * CommandParameter.
 */
using ECOPES.View.CommonControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ECOPES.View.V4Coaching
{
    /// <summary>
    /// Screen45.xaml 的互動邏輯
    /// </summary>
    public partial class Screen45 : WindowBase
    {
        public Screen45() : base(45)
        {
            InitializeComponent();
        }

        public string panelId{ set => windowBaseContext.panelId = value; }

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            var activePanelId = ((Button)sender).CommandParameter?.ToString();
            windowBaseContext.panelId = activePanelId;
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only for the left button, which WPF requires to be pressed during
            // the call.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

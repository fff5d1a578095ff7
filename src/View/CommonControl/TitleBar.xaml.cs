/*
 * A title bar that lets the user drag its host window with the left mouse button. The window is
 * looked up on Loaded because Window.GetWindow needs the control to be in a window's tree first.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ECOPES.View.CommonControl
{
    public partial class TitleBar : UserControl
    {
        private System.Windows.Window parentWindow;

        public TitleBar()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                parentWindow = System.Windows.Window.GetWindow(this);
            };
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                parentWindow.DragMove();
            }
        }
    }
}

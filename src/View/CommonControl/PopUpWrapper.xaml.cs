/*
 * Code-behind for the pop-up wrapper control; it only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.CommonControl
{
    public partial class PopUpWrapper : UserControl
    {
        public PopUpWrapper() => InitializeComponent();
    }
}

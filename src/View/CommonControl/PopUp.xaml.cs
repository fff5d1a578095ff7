/*
 * Code-behind for the pop-up control; it only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.CommonControl
{
    public partial class PopUp : UserControl
    {
        public PopUp() => InitializeComponent();
    }
}

/*
 * Builds its view from markup, then sets Resources to null, replacing the dictionary the markup
 * assigned.
 */
using ECOPES.Entity;
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    /// <summary>
    /// ReviewStudent.xaml 的互動邏輯
    /// </summary>
    public partial class ReviewStudent : UserControl
    {
        public ReviewStudent()
        {
            this.InitializeComponent();
            this.Resources = null;
        }
    }
}

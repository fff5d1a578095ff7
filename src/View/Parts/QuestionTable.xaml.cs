/*
 * Builds the control's view from its markup, with no further logic in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace ECOPES.View.Parts
{
    public partial class QuestionTable : UserControl
    {
        public QuestionTable()
        {
            InitializeComponent();
        }
    }
}

/*
 * Bindable, expandable tool sub-category whose id also sets its icon file and position.
 * switchExpanded flips isExpanded, and that setter raises PropertyChanged so bound views update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ECOPES.Record.Common;
using ECOPES.Record.Tool;

namespace ECOPES.Record._ViewModel
{
    public class ToolSubCategoryContext : INotifyPropertyChanged
    {
        private bool _isExpanded;

        public bool isExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        public int id { get; set; }
        public LanguageString? name { get; set; }
        public ToolItemViewer[]? toolItemViewers { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Takes the last decimal digit minus one, e.g. id 23 gives position 2; a last digit of 0
        /// gives -1.
        /// </summary>
        public int position => id % 10 - 1;

        /// <summary>
        /// Splits id into tens and last digit, e.g. id 23 gives "/Asset/Image/Toolbox
        /// Subcategory/2-3.png".
        /// </summary>
        public string iconPath => $"/Asset/Image/Toolbox Subcategory/{id / 10}-{id % 10}.png";

        /// <summary>
        /// Each read builds a new RelayCommand, and every one of them toggles the same isExpanded.
        /// </summary>
        public ICommand switchExpanded => new RelayCommand((_) => isExpanded = !isExpanded);

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

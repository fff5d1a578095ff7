using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ECOPES.Model.Utility;
using ECOPES.Record.Abstract;
using ECOPES.Record.Rubric;
using static ECOPES.Model.Utility.ValidationHelper;

namespace ECOPES.Record._ViewModel {
    /// <remarks>There's no specific funcion in this class, we just make use of the property it has!</remarks>
    public class ExportContext : INotifyPropertyChanged {
        private PasswordError _passwordError;
        private float _progress;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public string titleKey { get; set; }

        /// <summary>
        /// To remove the contated key for saving the file
        /// </summary>
        public string fileExtension { get; set; } = "pdf";
        public string fileNameKey { get; set; }
        
        public Func<ExportContext, string[]> argumentGenerator { get; set; }
        
        public string[] filterKeys { get; set; }
        
        public Lazy<int> defaultFilterIndex { get; set; }
        
        public int[] schoolYears { get; set; }
        public int schoolYearSelectedIndex { get; set; }
        
        public AreaOfConcernViewer[] areaOfConcerns { get; set; }
        public int areaOfConcernSelectedIndex { get; set; }

        public string[] templatePaths { get; set; }

        public int filterIndex { get; set; }
        
        private string _saveLocation = "";

        /// <summary>
        /// To bind to the public display.
        /// You're worrying about why the actual file name with preffix datetime is not shown. Its meaning is to maintain a file that has a low possibility to be overwritten.<code>App.EXPORTED_FILE_PATH</code> 
        /// is appended upon `OnExportButtonClick` to make the path absolute, here we are dealing with the relative path. On the other hand, for the file stated 
        /// above to be accessible, you can press [Share to someone] button on the `ResultPage`.
        /// </summary>
        public string saveLocation {
            get => _saveLocation;
            set {
                _saveLocation = value;

                OnPropertyChanged();
                OnPropertyChanged(nameof(hasSaveLocation));
            }
        }
        
        [CustomValidation(typeof(FlagValidator), "ValidateBit0", ErrorMessage = "E093")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit1", ErrorMessage = "E094")]
        [CustomValidation(typeof(FlagValidator), "ValidateBit2", ErrorMessage = "E095")]
        public int passwordError {
            get => (int)_passwordError;
            set {
                _passwordError = (PasswordError)value;
                OnPropertyChanged();
            }
        }

        public string pathArgument { get; set; }

        /// <summary>
        /// filterIndex is 1-based. It must be at least 1, or the templatePaths lookup throws. A
        /// non-null pathArgument fills {0} in the chosen template.
        /// </summary>
        public string templatePath => pathArgument is not null ? 
            string.Format(templatePaths[filterIndex - 1], pathArgument) : 
            templatePaths[filterIndex - 1];

        /// <summary>
        /// Compares against "" only. A null saveLocation counts as having a location.
        /// </summary>
        public bool hasSaveLocation => _saveLocation != "";

        public ICommand cancelCommand { get; set; }

        public float progress {
            get => _progress;
            set {
                _progress = value;
                OnPropertyChanged();
            }
        }

        public Func<int, System.Collections.Generic.IList<IReportRecord>> generateData { get; set; }
        public Func<int, object[,]> generateGridData { get; set; }
        public Type dataType { get; set; }

        public Func<ExportContext, (string, string)> preparation { get; set; }

        /// <remarks>
        /// The reason the argument is <code>ValueTuple</code> is that I don't know how to deal with setter involving lambda, which is required by <code>ExportContext(...)</code>
        /// initialization.
        /// <br></br>
        /// Naming the field as <code>_finalAction</code> as well as creating <code>ExportContext.finalAction(...)</code> method without args aren't working either.
        /// </remarks>
        public Action<(string, string)> finalAction { get; set; }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

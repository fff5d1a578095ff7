/*
 * Sets the UI language from the executable and loads its resource dictionaries, fixes the short
 * date format, and turns unhandled UI-thread exceptions into a pop-up. Merged dictionaries 0 to 2
 * come from DICTIONARY_PATHS, and slot 2 carries a MODULE id. An optional slot 3 holds a second
 * module's dictionary, which ReplaceLanguage swaps when given a module id; without one, it reloads
 * every slot in a new language.
 */
#nullable enable
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ECOPES.Entity;
using ECOPES.Model.Utility;
using ECOPES.Record;
using ECOPES.Record._ViewModel;
using ECOPES.View.CommonControl;

namespace ECOPES
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Session.languageCode = ApplicationModel.GetLanguageByExeFilename();
            // Loads module 1 first; the enum name in lower case fills the language part of each
            // dictionary path.
            UpdateLanguage(Session.languageCode.ToString().ToLower(), 1);

            CultureInfo culture = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentCulture.Name);
            // Only the short date pattern is replaced; the rest of the current culture is kept.
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            Thread.CurrentThread.CurrentCulture = culture;

            // Every exception is marked handled, so the application is not torn down. The F000
            // pop-up with the stack trace appears only when the first window is a WindowBase.
            this.DispatcherUnhandledException += (s, error) =>
            {
                if (Application.Current.Windows.Count > 0 && Application.Current.Windows[0] is WindowBase window)
                {
                    window.windowBaseContext.SetPopMessage
                    (
                        status: ("F000", error.Exception.StackTrace),
                        action: WindowBaseContext.ShutdownAction,
                        isDismissible: true
                    );
                }

                error.Handled = true;
            };
        }

        public static void ReplaceLanguage(string fileLanguage, int? newModuleId = null)
        {
            fileLanguage = fileLanguage.ToLower();
            var dictionaries = Current.Resources.MergedDictionaries;
            if (newModuleId is not null)
            {
                // Slot 3 is cleared first and refilled only when the module differs from slot 2's,
                // so one module never sits in both slots.
                if (dictionaries.Count == 4)
                {
                    dictionaries.RemoveAt(3);
                }

                var currentModuleId = (int)dictionaries[2]["MODULE"];
                if (currentModuleId != newModuleId.Value)
                {
                    dictionaries.Insert(3, new ResourceDictionary() { Source = new(string.Format(ApplicationModel.DICTIONARY_PATH_LAST, fileLanguage, newModuleId)) });
                }
            }
            else
            {
                var currentModuleId = (int)dictionaries[2]["MODULE"];
                UpdateLanguage(fileLanguage, currentModuleId);
            }
        }

        private static void UpdateLanguage(string fileLanguage, int currentModuleId)
        {
            var dictionaries = Current.Resources.MergedDictionaries;
            // Assigning by index needs three merged dictionaries to exist already.
            for (int i = 0; i < 3; i++)
            {
                dictionaries[i] = new() { Source = new(string.Format(ApplicationModel.DICTIONARY_PATHS[i], fileLanguage, currentModuleId)) };
            }

            // Slot 3 keeps its own MODULE id, which is read before the slot is replaced.
            if (dictionaries.Count == 4)
            {
                var lastModuleId = (int)dictionaries[3]["MODULE"];
                dictionaries[3] = new() { Source = new(string.Format(ApplicationModel.DICTIONARY_PATH_LAST, fileLanguage, lastModuleId)) };
            }
        }
    }
}

using ECOPES.Record;
using ECOPES.Record._ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ECOPES.View.CommonControl
{
    /// <summary>
    /// This is the base for screens: it handles the window size and the per-module language
    /// dictionary.
    /// </summary>
    public class WindowBase : Window
    {
        public WindowBaseContext windowBaseContext { get; }
        public static FontFamily CHINESE_FONT_FAMILY { get; } = new FontFamily("Microsoft JhengHei UI");

        private int screenId;
        /// <summary>
        /// The module is the screen id without its last digit. For example, screen 22 gives module
        /// 2, which loads S2.&lt;language&gt;.xaml.
        /// </summary>
        private int moduleId => screenId / 10;

        /// <summary>
        /// This constructor leaves screenId at 0, so Navigate from such a window throws.
        /// </summary>
        public WindowBase()
        {
            // Mandatory for XAML's compilation.
        }

        public WindowBase(int screenId)
        {
            this.screenId = screenId;
            windowBaseContext = new WindowBaseContext(this);

            // The maximum size is capped to the primary screen's maximized area.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
            KeyboardNavigation.SetControlTabNavigation(this, KeyboardNavigationMode.None);
            FontFamily = CHINESE_FONT_FAMILY;
        }

        public void Navigate(WindowBase newWindow)
        {
            if (moduleId == 0) throw new ArgumentException("`moduleId` was not set!");

            // The new window takes over this window's position. It copies the size when this
            // window is normal; otherwise it uses the session's restored size and opens maximized.
            newWindow.Top = this.Top;
            newWindow.Left = this.Left;
            if (this.WindowState == WindowState.Normal)
            {
                newWindow.Height = this.Height;
                newWindow.Width = this.Width;
            }
            else
            {
                newWindow.Height = Session.restoredWindowSize.Height;
                newWindow.Width = Session.restoredWindowSize.Width;
                newWindow.WindowState = WindowState.Maximized;
            }

            newWindow.DisplayInLanguageOnShow();
            newWindow.Show();
            // The window closes only after the new one is shown.
            Close();
        }

        /// <summary>
        /// The size is a proportion of the parent, 2/3 by default. For example, 900×600 gives
        /// 600×400.
        /// </summary>
        public WindowBase ShowInCenter(Size parentSize, double proportion = 2.0 / 3.0)
        {
            Width = parentSize.Width * proportion;
            Height = parentSize.Height * proportion;
            ReplaceLanguageForScreen();
            Show();
            return this;
        }

        /// <summary>
        /// Used on every screen when user clicks "language switch" button.
        /// </summary>
        public void SwitchLanguage() => SwitchLanguageOnTrigger();

        /// <summary>
        /// This method is called only when the screen is opened.
        /// </summary>
        protected virtual void DisplayInLanguageOnShow()
        {
            App.ReplaceLanguage(Session.languageCode.ToString(), moduleId);
            ReplaceLanguageForScreen();
        }

        /// <summary>
        /// This method is called only when the user switches the language.
        /// </summary>
        protected virtual void SwitchLanguageOnTrigger()
        {
            // Passing null rather than the module id replaces the language resources without
            // picking a module.
            App.ReplaceLanguage(Session.languageCode.ToString(), null);
            ReplaceLanguageForScreen();
        }

        /// <summary>
        /// This general-purpose method is designed to be reused by various scenarios(opening or switching language).
        /// </summary>
        protected virtual void ReplaceLanguageForScreen()
            => this.Resources.MergedDictionaries[0] = new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/Lingual/UserInterface/S{moduleId}.{Session.languageCode}.xaml")
            };

        /// <summary>
        /// ReplaceLanguageForScreen is protected, so this public wrapper lets a screen relabel the child windows it owns.
        /// </summary>
        public void ReplaceLanguageForScreenPublic() { ReplaceLanguageForScreen(); }
    }
}

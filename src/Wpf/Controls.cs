using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ECOPES.Wpf;
using System.ComponentModel.DataAnnotations;
using ECOPES.Wpf.ValueConverters;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace ECOPES.Wpf
{
    /// <summary>
    /// Runs DataAnnotations attributes of one property on a bound object, so that XAML shows the
    /// same messages as the model. Both target and property name must be set before validation
    /// runs.
    /// </summary>
    public class GeneralValidationRule : ValidationRule
    {
        public object? target { get; set; }

        public string? targetPropertyName { get; set; }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (target is null || targetPropertyName is null)
            {
                throw new ArgumentNullException("Target and targetPropertyName cannot be null for GeneralValidationRule.");
            }

            var validationContext = new ValidationContext(target) { MemberName = targetPropertyName };
            List<System.ComponentModel.DataAnnotations.ValidationResult> results = new();
            return new System.Windows.Controls.ValidationResult(
                Validator.TryValidateProperty(value, validationContext, results),
                new ObservableCollection<string>(results.Select(result => result.ErrorMessage!)));
        }
    }

    public class HyperlinkUtility
    {
        /// <summary>
        /// Opens the link with the program the system has for it, e.g. the default browser.
        /// </summary>
        public static void OpenUrl(string url) => System.Diagnostics.Process.Start(url);
    }

    public class PasswordBoxUtility
    {
        /// <summary>
        /// The password is copied as ANSI bytes up to the terminating zero, so a character that takes
        /// two bytes in the code page keeps both. The unmanaged copy is zeroed and freed even when
        /// the copy fails.
        /// </summary>
        public static void Read(PasswordBox passwordBox, out byte[] passwordArray)
        {
            using var securePassword = passwordBox.SecurePassword;
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocAnsi(securePassword);
                int length = 0;
                while (Marshal.ReadByte(valuePtr, length) != 0) length++;
                passwordArray = new byte[length];
                Marshal.Copy(valuePtr, passwordArray, 0, length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocAnsi(valuePtr);
            }
        }
    }
}

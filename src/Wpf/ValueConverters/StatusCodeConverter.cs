/*
 * Turns a status code string into a TextBlock whose text is the resource under that key, styled by
 * the converter parameter. POPUP_TEXTBLOCK gives bold, centred text, and TEXTBOX_MESSAGE gives
 * wrapping text with the code itself in brackets as its tooltip.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace ECOPES.Wpf.ValueConverters
{
    public class StatusCodeConverter : IValueConverter
    {
        public static StatusCodeConverter Instance { get; } = new StatusCodeConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var raw = value as string;
            // Only an object target with a parameter is handled. A non-string value also becomes
            // null here, and an unknown parameter falls through to DoNothing.
            if (targetType == typeof(object) && parameter is not null)
            {
                // No status, e.g. once a field's errors are gone, shows nothing.
                if (raw is null) return null;
                switch (parameter as string)
                {
                    case "POPUP_TEXTBLOCK":
                        return ConvertToPopUpMessage(raw);
                    case "TEXTBOX_MESSAGE":
                        return ConvertToTextBoxMessage(raw);
                }
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private TextBlock ConvertToPopUpMessage(string value)
        {
            TextBlock tbk = new()
            {
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                FontWeight = FontWeights.Bold
            };
            // SetResourceReference keeps the text tied to the key, so it follows a later language
            // switch in the merged dictionaries.
            tbk.SetResourceReference(TextBlock.TextProperty, value);

            return tbk;
        }

        private TextBlock ConvertToTextBoxMessage(string value)
        {
            TextBlock tbk = new()
            {
                TextWrapping = TextWrapping.Wrap,
                ToolTip = "(" + value + ")"
            };
            // The tooltip shows the raw key, for example "(F000)", while the text shows its
            // resource.
            tbk.SetResourceReference(TextBlock.TextProperty, value);

            return tbk;
        }
    }
}

/*
 * Picks the content for the current language from a bound value: values[0] is the content,
 * values[1] the LanguageCode and an optional values[2] a Style. A LanguageString becomes its Tc or
 * En text, and a per-language FormattedTextViewer array becomes a wrapping TextBlock of weighted
 * runs.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using ECOPES.Entity;
using ECOPES.Record.Common;
using ECOPES.Record.Rubric;

namespace ECOPES.Wpf.ValueConverters
{
    public class LanguageConverter : IMultiValueConverter
    {
        public static LanguageConverter Instance { get; } = new LanguageConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return Binding.DoNothing;
            }

            LanguageCode language;
            try
            {
                // When values[1] is not a LanguageCode, the cast throws and the culture decides: a
                // culture name starting with zh gives ZH, and any other gives EN.
                language = (LanguageCode)values[1];
            }
            catch
            {
                language = culture.Name.StartsWith("zh") ? LanguageCode.ZH : LanguageCode.EN;
            }

            switch (values[0])
            {
                case LanguageString sentence:
                    // Only ZH picks the Tc text; every other language falls back to En.
                    return language switch
                    {
                        LanguageCode.ZH => sentence.Tc,
                        _ => sentence.En
                    };

                case Dictionary<LanguageCode, FormattedTextViewer[]> paragraph:
                    // The indexer needs an entry for the chosen language. Each fragment's weight
                    // goes through FontWeight.FromOpenTypeWeight, so 700 renders bold.
                    var content = paragraph[language].Select(f => new Run(f.text) { FontWeight = FontWeight.FromOpenTypeWeight((int)f.fontWeight) });
                    TextBlock tb = new() { TextWrapping = TextWrapping.Wrap };
                    if (values.Length > 2 && values[2] is Style style)
                    {
                        tb.Style = style;
                    }
                    tb.Inlines.AddRange(content.ToArray());
                    return tb;
            }

            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Styled text span tagged with a language code and font weight.
 */
using ECOPES.Entity;
using ECOPES.Record.Abstract;

namespace ECOPES.Record.Rubric
{
    public class FormattedTextViewer : IFormattedText
    {
        public int id { get; set; }
        public string text { get; set; }
        public FontWeightEnum fontWeight { get; set; }
        public LanguageCode languageCode { get; set; }

        /// <summary>
        /// Sets BOLD on this same instance and returns it, so the call can be chained in an
        /// initializer expression.
        /// </summary>
        public FormattedTextViewer ToBold()
        {
            fontWeight = FontWeightEnum.BOLD;
            return this;
        }
    }
}

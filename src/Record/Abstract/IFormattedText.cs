/*
 * Read-only text fragment with an id, font weight and language.
 */
using ECOPES.Entity;

namespace ECOPES.Record.Abstract
{
    public interface IFormattedText
    {
        int id { get; }
        string text { get; }
        FontWeightEnum fontWeight { get; }
        LanguageCode languageCode { get; }
    }
}

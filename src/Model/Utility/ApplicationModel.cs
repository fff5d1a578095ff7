/*
 * Holds the pack URI templates for language resource dictionaries, and picks the interface
 * language from the executable's file name.
 */
using ECOPES.Entity;
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace ECOPES.Model.Utility;

public static class ApplicationModel
{
    /// <summary>
    /// The doubled braces leave {0} and {1} as literal composite-format placeholders, to be filled
    /// later by string.Format.
    /// </summary>
    static internal readonly ReadOnlyCollection<string> DICTIONARY_PATHS = new(new string[]
    {
        $"pack://application:,,,/Lingual/UserInterface/Global.{{0}}.xaml",
        $"pack://application:,,,/Lingual/Message/Common.{{0}}.xaml",
        $"pack://application:,,,/Lingual/Message/S{{1}}.{{0}}.xaml",
    });

    static internal readonly string DICTIONARY_PATH_LAST = DICTIONARY_PATHS[2];

    internal const string DICTIONARY_PATH_SCREEN = "pack://application:,,,/Lingual/UserInterface/S{1}.{0}.xaml";

    public static LanguageCode GetLanguageByExeFilename(string filename = null)
    {
        // A null filename falls back to the location of the executing assembly.
        filename = filename == null ? Assembly.GetExecutingAssembly().Location : filename;

        // The check ignores case, so "AppEng.EXE" gives EN. Any other name, including an empty
        // one, gives ZH.
        return filename.EndsWith("Eng.exe", StringComparison.OrdinalIgnoreCase)
            ? LanguageCode.EN
            : LanguageCode.ZH;
    }
}

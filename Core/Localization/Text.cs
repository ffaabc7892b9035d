/*
 * Picks a text in the language in use. Languages are the setting codes "pt", "en" and "es"; the
 * setting "auto" (or any other code) follows the system's culture, with English where it is neither
 * Portuguese nor Spanish.
 */
using System.Globalization;

namespace ZebraEmulator.Core.Localization;

public static class Text
{
    public static string Current { get; set; } = FromSetting("auto");

    public static string FromSetting(string? code) => code switch
    {
        "pt" or "en" or "es" => code,
        _ => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "pt" => "pt",
            "es" => "es",
            _ => "en"
        }
    };

    public static string T(string pt, string en, string es) => Current switch
    {
        "pt" => pt,
        "es" => es,
        _ => en
    };
}

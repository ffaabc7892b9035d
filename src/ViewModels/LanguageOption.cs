/*
 * Pairs a language code with a display name, which ToString returns for display.
 */
namespace ZebraEmulator.App.ViewModels;

public sealed record LanguageOption(string Code, string Name)
{
    public override string ToString() => Name;
}

/*
 * Number formats shown in the window, in the language in use.
 */
using System.Globalization;

namespace ZebraEmulator.Core.Localization;

public static class Formats
{
    private static CultureInfo Culture => Text.Current switch
    {
        "pt" => CultureInfo.GetCultureInfo("pt-BR"),
        "es" => CultureInfo.GetCultureInfo("es-ES"),
        _ => CultureInfo.GetCultureInfo("en-US")
    };

    /// <summary>0.75 gives "75%".</summary>
    public static string Percent(double value) => Math.Round(value * 100).ToString(Culture) + "%";

    /// <summary>512 gives "512 B", 1536 gives "1.5 KB", and so on up to megabytes.</summary>
    public static string Bytes(long count) => count switch
    {
        < 1024 => $"{count} B",
        < 1024 * 1024 => (count / 1024.0).ToString("0.#", Culture) + " KB",
        _ => (count / (1024.0 * 1024)).ToString("0.#", Culture) + " MB"
    };

    public static string Labels(int count) => count == 1
        ? Text.T("1 etiqueta", "1 label", "1 etiqueta")
        : $"{count} " + Text.T("etiquetas", "labels", "etiquetas");

    /// <summary>"101.6 × 152.4 mm · 203 dpi"</summary>
    public static string LabelSize(double widthMm, double heightMm, int dpi) =>
        $"{widthMm.ToString("0.#", Culture)} × {heightMm.ToString("0.#", Culture)} mm · {dpi} dpi";
}

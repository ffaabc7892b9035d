/*
 * The density and size a label is rendered at. Being a record, its ToString lists every field, so
 * the preview cache can use it as part of its key.
 */
namespace ZebraEmulator.Core.Models;

public sealed record LabelSettings
{
    public int Dpi { get; init; } = 203;
    public double WidthMm { get; init; } = 101.6;
    public double HeightMm { get; init; } = 152.4;

    /// <summary>The label's own ^PW and ^LL, converted from dots at this density, replace the width and height.</summary>
    public LabelSettings ForLabel(ZplLabel label) => this with
    {
        WidthMm = label.WidthDots is { } width ? Math.Round(width * 25.4 / Dpi, 1) : WidthMm,
        HeightMm = label.HeightDots is { } height ? Math.Round(height * 25.4 / Dpi, 1) : HeightMm
    };
}

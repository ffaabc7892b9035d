/*
 * The saved settings, with the defaults that a first start uses.
 */
namespace ZebraEmulator.Core.Storage;

public sealed record AppSettings
{
    public int Port { get; init; } = 9100;
    public bool LocalOnly { get; init; }
    public int Dpi { get; init; } = 203;
    public double WidthMm { get; init; } = 101.6;
    public double HeightMm { get; init; } = 152.4;
    public bool UseLabelary { get; init; }
    public int MaxJobs { get; init; } = 200;
    public string Language { get; init; } = "auto";
    public bool CheckForUpdates { get; init; } = true;
}

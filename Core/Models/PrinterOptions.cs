/*
 * How the emulated printer listens and what it reports itself as.
 */
using System.Net;

namespace ZebraEmulator.Core.Models;

public sealed record PrinterOptions
{
    public IPAddress BindAddress { get; init; } = IPAddress.Any;
    public int Port { get; init; } = 9100;
    public int Dpi { get; init; } = 203;
    public string Model { get; init; } = "ZPL II";
}

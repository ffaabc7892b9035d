/*
 * One line of the printer's activity log.
 */
namespace ZebraEmulator.Core.Models;

public enum PrinterLogLevel
{
    Info,
    Warning,
    Error
}

public sealed record PrinterLogEntry(DateTimeOffset Time, string Origin, string Message, PrinterLogLevel Level = PrinterLogLevel.Info);

/*
 * Turns one printer log entry into display strings and flags, all computed once when constructed.
 */
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.App.ViewModels;

public sealed class LogEntryViewModel(PrinterLogEntry entry) : ViewModelBase
{
    /// <summary>
    /// Uses a 24-hour clock to the second and drops the date.
    /// </summary>
    public string Time { get; } = entry.Time.ToString("HH:mm:ss");

    public string Origin { get; } = entry.Origin.ToUpperInvariant();

    public string Message { get; } = entry.Message;

    public bool IsWarning { get; } = entry.Level == PrinterLogLevel.Warning;

    public bool IsError { get; } = entry.Level == PrinterLogLevel.Error;
}

/*
 * One job as the printer received it: its raw bytes, where they came from ("ip:port" for the
 * network, "arquivo:" + name for an opened file), when, and the labels and downloads parsed from them.
 */
using ZebraEmulator.Core.Parsing;

namespace ZebraEmulator.Core.Models;

public sealed class PrintJob
{
    public PrintJob(byte[] rawBytes, string remoteEndPoint, DateTimeOffset receivedAt)
    {
        RawBytes = rawBytes;
        RemoteEndPoint = remoteEndPoint;
        ReceivedAt = receivedAt;
        var parsed = ZplJobParser.Parse(rawBytes);
        Labels = parsed.Labels;
        Downloads = parsed.Downloads;
    }

    public byte[] RawBytes { get; }
    public string RemoteEndPoint { get; }
    public DateTimeOffset ReceivedAt { get; }
    public IReadOnlyList<ZplLabel> Labels { get; }

    /// <summary>Graphics, fonts and stored formats (~DG, ~DY, ^DF …) that the labels may recall.</summary>
    public IReadOnlyList<string> Downloads { get; }

    public bool IsIncomplete => Labels.Any(l => !l.IsComplete);

    /// <summary>The label preceded by every download of the job, so that it renders on its own.</summary>
    public string GetRenderableZpl(ZplLabel label) =>
        Downloads.Count == 0 ? label.Zpl : string.Join("\n", Downloads) + "\n" + label.Zpl;
}

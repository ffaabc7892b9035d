/*
 * Splits the bytes of one job into its labels, the ^XA … ^XZ blocks, and the downloads that those
 * labels may recall: ~DG, ~DY and the other ~D commands outside the blocks, and blocks that store a
 * format with ^DF. Host queries such as ~HS and any other text outside the blocks are no labels.
 */
using System.Text;
using System.Text.RegularExpressions;
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.Core.Parsing;

public sealed record ZplParseResult(IReadOnlyList<ZplLabel> Labels, IReadOnlyList<string> Downloads);

public static partial class ZplJobParser
{
    public static ZplParseResult Parse(byte[] bytes)
    {
        var text = Encoding.UTF8.GetString(bytes);
        var labels = new List<ZplLabel>();
        var downloads = new List<string>();
        var position = 0;

        while (position < text.Length)
        {
            var start = text.IndexOf("^XA", position, StringComparison.OrdinalIgnoreCase);
            AddDownloads(text[position..(start < 0 ? text.Length : start)], downloads);
            if (start < 0)
                break;

            var end = text.IndexOf("^XZ", start + 3, StringComparison.OrdinalIgnoreCase);
            var complete = end >= 0;
            position = complete ? end + 3 : text.Length;
            var block = text[start..position];

            if (DownloadFormat().IsMatch(block))
                downloads.Add(block);
            else
                labels.Add(new ZplLabel
                {
                    Index = labels.Count,
                    Zpl = block,
                    Quantity = Number(Quantity(), block) ?? 1,
                    WidthDots = Number(PrintWidth(), block),
                    HeightDots = Number(LabelLength(), block),
                    IsComplete = complete
                });
        }

        return new ZplParseResult(labels, downloads);
    }

    /// <summary>Keeps each ~D command outside a block, up to the next command.</summary>
    private static void AddDownloads(string outside, List<string> downloads)
    {
        foreach (Match match in DownloadCommand().Matches(outside))
            downloads.Add(match.Value.TrimEnd());
    }

    /// <summary>The last occurrence wins, as on a printer where a later command overrides an earlier one.</summary>
    private static int? Number(Regex command, string block) =>
        command.Matches(block) is { Count: > 0 } matches && int.TryParse(matches[^1].Groups[1].Value, out var value) && value > 0
            ? value
            : null;

    [GeneratedRegex(@"~D[A-Z][^~^]*", RegexOptions.IgnoreCase)]
    private static partial Regex DownloadCommand();

    [GeneratedRegex(@"\^DF", RegexOptions.IgnoreCase)]
    private static partial Regex DownloadFormat();

    [GeneratedRegex(@"\^PQ\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex Quantity();

    [GeneratedRegex(@"\^PW\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex PrintWidth();

    [GeneratedRegex(@"\^LL\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex LabelLength();
}

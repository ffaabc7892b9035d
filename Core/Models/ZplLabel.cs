/*
 * One ^XA … ^XZ block of a job, with what the printer reads from it: the copies asked by ^PQ, the
 * print width ^PW and label length ^LL in dots, and whether the block was closed by ^XZ.
 */
namespace ZebraEmulator.Core.Models;

public sealed record ZplLabel
{
    public int Index { get; init; }

    /// <summary>The ^XA … ^XZ text, or the text from ^XA to the end of the job when unclosed.</summary>
    public string Zpl { get; init; } = "";

    public int Quantity { get; init; } = 1;

    public int? WidthDots { get; init; }

    public int? HeightDots { get; init; }

    public bool IsComplete { get; init; } = true;
}

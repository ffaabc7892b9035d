/*
 * A renderer turns a label's ZPL into an image at the given settings. Name tells renderers apart
 * in the preview cache.
 */
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.Core.Rendering;

public interface IZplRenderer
{
    string Name { get; }

    Task<RenderResult> RenderPngAsync(string zpl, LabelSettings settings, CancellationToken cancellationToken);
}

/// <summary>The rendered bytes (a PNG, or a PDF from RenderPdfAsync) and what the renderer could not draw.</summary>
public sealed record RenderResult(byte[] Png, IReadOnlyList<string> Warnings);

public sealed class ZplRenderException(string message, Exception? inner = null) : Exception(message, inner);

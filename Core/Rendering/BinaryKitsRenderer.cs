/*
 * The local renderer, drawing with BinaryKits.Zpl.Viewer. Commands it does not know become
 * warnings; a text it cannot draw becomes a ZplRenderException.
 */
using BinaryKits.Zpl.Label.Elements;
using BinaryKits.Zpl.Viewer;
using BinaryKits.Zpl.Viewer.ElementDrawers;
using SkiaSharp;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.Core.Rendering;

public sealed class BinaryKitsRenderer : IZplRenderer
{
    public string Name => "BinaryKits";

    public Task<RenderResult> RenderPngAsync(string zpl, LabelSettings settings, CancellationToken cancellationToken) =>
        Task.Run(() => Render(zpl, settings, pdf: false), cancellationToken);

    /// <summary>The same drawing as a PDF document; its bytes stand in the result's Png.</summary>
    public Task<RenderResult> RenderPdfAsync(string zpl, LabelSettings settings) =>
        Task.Run(() => Render(zpl, settings, pdf: true));

    private static RenderResult Render(string zpl, LabelSettings settings, bool pdf)
    {
        try
        {
            var storage = new PrinterStorage();
            var analysis = new ZplAnalyzer(storage).Analyze(zpl);
            // A stored format (^DF) yields a label of its own; the last label is the one to show.
            var elements = analysis.LabelInfos.LastOrDefault()?.ZplElements ?? Array.Empty<ZplElementBase>();
            var drawer = new ZplElementDrawer(storage, new DrawerOptions { OpaqueBackground = true });
            var density = (int)Math.Round(settings.Dpi / 25.4);
            var bytes = drawer.Draw(elements, settings.WidthMm, settings.HeightMm, density);
            if (pdf)
                bytes = Pdf(bytes, settings);

            var warnings = analysis.Errors
                .Concat(analysis.UnknownCommands.Select(c => Text.T("Comando não suportado", "Unsupported command", "Comando no soportado") + ": " + c))
                .ToList();
            return new RenderResult(bytes, warnings);
        }
        catch (Exception error)
        {
            throw new ZplRenderException(Text.T("Não foi possível desenhar a etiqueta", "Could not draw the label", "No se pudo dibujar la etiqueta") + ": " + error.Message, error);
        }
    }

    /// <summary>One page of the label's size in points, the drawn image filling it.</summary>
    private static byte[] Pdf(byte[] png, LabelSettings settings)
    {
        using var image = SKImage.FromEncodedData(png);
        using var output = new MemoryStream();
        using (var document = SKDocument.CreatePdf(output))
        {
            var page = new SKRect(0, 0, (float)(settings.WidthMm / 25.4 * 72), (float)(settings.HeightMm / 25.4 * 72));
            document.BeginPage(page.Width, page.Height).DrawImage(image, page);
            document.EndPage();
            document.Close();
        }
        return output.ToArray();
    }
}

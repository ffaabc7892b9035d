/*
 * The online renderer: posts the ZPL to an HTTP rendering service with the label's density in dots
 * per millimetre and its size in inches, and reads back a PNG. The service's address comes from the
 * environment variable ZEBRA_EMULATOR_LABELARY_URL, so that runs here use the stand-in in stubs/.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.Core.Rendering;

public sealed class LabelaryRenderer : IZplRenderer
{
    private readonly HttpClient _http = new()
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZEBRA_EMULATOR_LABELARY_URL") ?? "http://api.labelary.com/"),
        Timeout = TimeSpan.FromSeconds(20)
    };

    public string Name => "Labelary";

    public async Task<RenderResult> RenderPngAsync(string zpl, LabelSettings settings, CancellationToken cancellationToken)
    {
        var density = (int)Math.Round(settings.Dpi / 25.4);
        var size = string.Create(CultureInfo.InvariantCulture, $"{settings.WidthMm / 25.4:0.###}x{settings.HeightMm / 25.4:0.###}");
        using var request = new HttpRequestMessage(HttpMethod.Post, $"v1/printers/{density}dpmm/labels/{size}/0/")
        {
            Content = new StringContent(zpl, Encoding.UTF8, "application/x-www-form-urlencoded")
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("image/png"));

        try
        {
            using var response = await _http.SendAsync(request, cancellationToken);
            var body = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
                throw new ZplRenderException($"{Name} {(int)response.StatusCode}: {Encoding.UTF8.GetString(body).Trim()}");

            var warnings = response.Headers.TryGetValues("X-Warnings", out var values) ? values.ToList() : [];
            return new RenderResult(body, warnings);
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException)
        {
            throw new ZplRenderException(Text.T("Renderizador online indisponível", "Online renderer unavailable", "Renderizador en línea no disponible") + ": " + error.Message, error);
        }
    }
}

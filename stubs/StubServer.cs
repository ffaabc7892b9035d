/*
 * STAND-IN, not the real services. A small HTTP server on 127.0.0.1 that takes the place of two hosts
 * this machine can't reach:
 * - the online label renderer: POST /v1/printers/{n}dpmm/labels/{w}x{h}/{index}/ with the ZPL as the
 *   body answers a PNG drawn by BinaryKits.Zpl.Viewer at that density and size in inches, with the
 *   renderer's warnings in the X-Warnings header, or 400 with the reason when it can't be drawn;
 * - the update manifest host: any GET answers the manifest file given at the start.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ZebraEmulator.Core.Models;
using ZebraEmulator.Core.Rendering;

namespace ZebraEmulator.Stubs;

public sealed partial class StubServer(int port, string? manifestPath) : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly BinaryKitsRenderer _renderer = new();

    public string BaseUrl => $"http://127.0.0.1:{port}/";

    public void Start()
    {
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception error) when (error is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var (request, response) = (context.Request, context.Response);
        try
        {
            var route = LabelRoute().Match(request.Url!.AbsolutePath);
            if (request.HttpMethod == "POST" && route.Success)
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                var zpl = await reader.ReadToEndAsync();
                var settings = new LabelSettings
                {
                    Dpi = (int)Math.Round(int.Parse(route.Groups[1].Value) * 25.4),
                    WidthMm = Math.Round(double.Parse(route.Groups[2].Value, CultureInfo.InvariantCulture) * 25.4, 2),
                    HeightMm = Math.Round(double.Parse(route.Groups[3].Value, CultureInfo.InvariantCulture) * 25.4, 2)
                };
                try
                {
                    var result = await _renderer.RenderPngAsync(zpl, settings, CancellationToken.None);
                    if (result.Warnings.Count > 0)
                        response.Headers["X-Warnings"] = string.Join(" | ", result.Warnings).ReplaceLineEndings(" ");
                    await WriteAsync(response, 200, "image/png", result.Png);
                }
                catch (ZplRenderException error)
                {
                    await WriteAsync(response, 400, "text/plain", Encoding.UTF8.GetBytes(error.Message));
                }
            }
            else if (request.HttpMethod == "GET" && manifestPath is not null)
                await WriteAsync(response, 200, "application/json", await File.ReadAllBytesAsync(manifestPath));
            else
                await WriteAsync(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
        }
        catch (Exception error) when (error is IOException or HttpListenerException or FormatException)
        {
            try { await WriteAsync(response, 500, "text/plain", Encoding.UTF8.GetBytes(error.Message)); } catch (Exception) { }
        }
    }

    private static async Task WriteAsync(HttpListenerResponse response, int status, string type, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        await response.OutputStream.WriteAsync(body);
        response.Close();
    }

    [GeneratedRegex(@"^/v1/printers/(\d+)dpmm/labels/([\d.]+)x([\d.]+)/\d+/?$")]
    private static partial Regex LabelRoute();
}

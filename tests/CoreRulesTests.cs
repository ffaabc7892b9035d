/*
 * The rules that the jobs rest on, in the Core library: parsing, the host's errors, rendering,
 * storage and the update check.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZebraEmulator.Core.Models;
using ZebraEmulator.Core.Network;
using ZebraEmulator.Core.Parsing;
using ZebraEmulator.Core.Rendering;
using ZebraEmulator.Core.Storage;
using ZebraEmulator.Core.Updates;
using Xunit;
using static ZebraEmulator.Tests.TestEnvironment;

namespace ZebraEmulator.Tests;

/// <summary>
/// Tests of the Core library alone; the online renderer and update checks go over HTTP to StandIn.
/// </summary>
public sealed class CoreRulesTests
{
    /// <summary>An EAN-13 barcode with letters, which the local renderer can't draw.</summary>
    private const string Malformed = "^XA^FO10,10^BEN,100^FDabc^FS^XZ";

    /// <summary>
    /// Every test text is plain ASCII, so each character is one byte.
    /// </summary>
    private static byte[] Bytes(string text) => Encoding.ASCII.GetBytes(text);

    [Fact]
    public void Parser_SplitsLabels_ReadsPqPwLl_KeepsDownloads_IgnoresQueries()
    {
        // The job holds a graphic download before the first label, a ~HS query after its ^XZ and a
        // CRLF between labels. It must keep two labels, read ^PW, ^LL and ^PQ into width, height
        // and quantity, and give the second label quantity 1 with no size.
        var job = new PrintJob(Bytes("~DGR:LOGO.GRF,2,1,FF00\n^XA^PW406^LL203^PQ3^FDa^FS^XZ~HS\r\n^XA^FO1,1^XGR:LOGO.GRF^FS^XZ"), "1.2.3.4:5", DateTimeOffset.Now);

        Assert.Equal(2, job.Labels.Count);
        Assert.Equal((3, 406, 203), (job.Labels[0].Quantity, job.Labels[0].WidthDots!.Value, job.Labels[0].HeightDots!.Value));
        Assert.Equal((1, null, null), (job.Labels[1].Quantity, job.Labels[1].WidthDots, job.Labels[1].HeightDots));
        Assert.False(job.IsIncomplete);
        // The renderable ZPL puts the download, a newline and then the label, so ^XG can find the
        // graphic; the query is left out.
        Assert.Equal("~DGR:LOGO.GRF,2,1,FF00\n^XA^FO1,1^XGR:LOGO.GRF^FS^XZ", job.GetRenderableZpl(job.Labels[1]));
    }

    [Fact]
    public void Parser_MarksUnclosedLabel_AndKeepsStoredFormats()
    {
        // The ^DF block stores a format and ends with ^XZ, so it lands in Downloads; the second
        // label lacks ^XZ and is kept but marked incomplete.
        var result = ZplJobParser.Parse(Bytes("^XA^DFR:F.ZPL^FS^FN1^XZ^XA^XFR:F.ZPL^FN1^FDx^FS"));

        var label = Assert.Single(result.Labels);
        Assert.False(label.IsComplete);
        Assert.Equal("^XA^XFR:F.ZPL^FN1^FDx^FS", label.Zpl);
        Assert.Equal("^XA^DFR:F.ZPL^FS^FN1^XZ", Assert.Single(result.Downloads));
    }

    [Fact]
    public void LabelSettings_ForLabel_TakesTheLabelsWidthAndLength()
    {
        var settings = new LabelSettings { Dpi = 203, WidthMm = 50, HeightMm = 30 };

        // 406 dots at 203 dpi are 2 inches, or 50.8 mm, and 203 dots are 1 inch, or 25.4 mm; a
        // label with no sizes leaves the settings as they were.
        Assert.Equal(settings with { WidthMm = 50.8, HeightMm = 25.4 }, settings.ForLabel(new ZplLabel { WidthDots = 406, HeightDots = 203 }));
        Assert.Equal(settings, settings.ForLabel(new ZplLabel()));
    }

    [Fact]
    public async Task Host_BusyPortThrowsListenerStartException_FileWithoutLabelIsNoJob()
    {
        // Port 0 lets the system pick a free port, which this listener then holds so that the
        // host's start on it fails.
        var busy = new TcpListener(IPAddress.Loopback, 0);
        busy.Start();
        var host = new PrinterHost();
        try
        {
            var port = ((IPEndPoint)busy.LocalEndpoint).Port;
            var error = await Assert.ThrowsAsync<ListenerStartException>(() => host.StartAsync(new PrinterOptions { BindAddress = IPAddress.Loopback, Port = port }));
            Assert.Contains(port.ToString(), error.Message);
            Assert.Null(host.BoundPort);
        }
        finally
        {
            busy.Stop();
        }

        // A file with no ^XA label gives no job, and a file job's end point is arquivo: followed
        // by the file name.
        Assert.Null(host.JobFromFile(Bytes("~HS just text"), "a.zpl"));
        Assert.Equal("arquivo:b.zpl", host.JobFromFile(Bytes("^XA^XZ"), "b.zpl")!.RemoteEndPoint);
    }

    [Fact]
    public async Task LocalRenderer_DrawsAtTheSettingsSize_AndReportsUnknownCommands()
    {
        var renderer = new BinaryKitsRenderer();
        var result = await renderer.RenderPngAsync("^XA^FO10,10^GB100,100,3^FS^XZ", new LabelSettings { Dpi = 203, WidthMm = 50.8, HeightMm = 25.4 }, CancellationToken.None);
        Assert.Equal((406, 203), PngSize(result.Png));
        Assert.Empty(result.Warnings);

        // ^ZZ123 is not a known command, so it gives a warning yet still renders, while Malformed
        // throws.
        var warned = await renderer.RenderPngAsync("^XA^ZZ123^FO10,10^GB100,100,3^FS^XZ", new LabelSettings(), CancellationToken.None);
        Assert.NotEmpty(warned.Warnings);
        await Assert.ThrowsAsync<ZplRenderException>(() => renderer.RenderPngAsync(Malformed, new LabelSettings(), CancellationToken.None));
    }

    [Fact]
    public async Task OnlineRenderer_ReadsTheStandInsPng_AndFailsAsZplRenderException()
    {
        _ = StandIn;
        // The server turns 12 dots/mm back into round(12 × 25.4) = 305 dpi, so a one-inch label
        // comes back 305 dots wide rather than 300.
        var result = await new LabelaryRenderer().RenderPngAsync("^XA^FO10,10^GB100,100,3^FS^XZ", new LabelSettings { Dpi = 300, WidthMm = 25.4, HeightMm = 25.4 }, CancellationToken.None);
        Assert.Equal((305, 305), PngSize(result.Png)); // 300 dpi is 12 dots/mm
        var error = await Assert.ThrowsAsync<ZplRenderException>(() => new LabelaryRenderer().RenderPngAsync(Malformed, new LabelSettings(), CancellationToken.None));
        // The server answers 400 for a label it can't draw, and the renderer's exception carries
        // that status in its message.
        Assert.Contains("400", error.Message);

        var previous = Environment.GetEnvironmentVariable("ZEBRA_EMULATOR_LABELARY_URL");
        Environment.SetEnvironmentVariable("ZEBRA_EMULATOR_LABELARY_URL", $"http://127.0.0.1:{FreePort()}/");
        var unreachable = new LabelaryRenderer();
        // The variable is restored before the call, so this relies on the renderer taking the
        // address when it is constructed.
        Environment.SetEnvironmentVariable("ZEBRA_EMULATOR_LABELARY_URL", previous);
        await Assert.ThrowsAsync<ZplRenderException>(() => unreachable.RenderPngAsync("^XA^XZ", new LabelSettings(), CancellationToken.None));
    }

    [Fact]
    public void JobStore_LoadsNewestFirstUpToMax_NamesUnreadable_PrunesAndDeletes()
    {
        var paths = NewDataFolder();
        var store = new JobStore(paths);
        var start = DateTimeOffset.Now;
        for (var i = 0; i < 3; i++)
            store.Save(new PrintJob(Bytes($"^XA^FD{i}^FS^XZ^XA^XZ"), $"10.0.0.{i}:9", start.AddSeconds(i)));
        var broken = Directory.CreateDirectory(Path.Combine(paths.JobsDirectory, "99999999-broken")).Name;
        // A job folder with unreadable JSON, which LoadAll must report by name instead of failing.
        File.WriteAllText(Path.Combine(paths.JobsDirectory, broken, "job.json"), "{");

        // Three jobs one second apart, each with two labels; LoadAll(2) must give the two newest,
        // newest first, with the received time kept.
        var jobs = store.LoadAll(2, out var skipped);
        Assert.Equal(["10.0.0.2:9", "10.0.0.1:9"], jobs.Select(j => j.RemoteEndPoint));
        Assert.Equal(2, jobs[0].Labels.Count);
        Assert.Equal(start.AddSeconds(2), jobs[0].ReceivedAt);
        Assert.Equal([broken], skipped);

        store.Prune(2);
        Assert.Equal(["10.0.0.2:9"], store.LoadAll(10, out _).Select(j => j.RemoteEndPoint));
        store.DeleteAll();
        Assert.Empty(store.LoadAll(10, out _));
    }

    [Fact]
    public void SettingsStore_BrokenFileGivesDefaultsAndLoadError()
    {
        var paths = NewDataFolder();
        var store = new SettingsStore(paths);
        File.WriteAllText(Path.Combine(paths.Root, "settings.json"), "{ not json");

        // A broken settings file gives the default settings and sets LoadError; a save followed by
        // a reload clears it.
        Assert.Equal(new AppSettings(), store.Load());
        Assert.NotNull(store.LoadError);
        store.Save(new AppSettings { Port = 9200 });
        Assert.Equal(9200, store.Load().Port);
        Assert.Null(store.LoadError);
    }

    [Fact]
    public async Task UpdateChecker_AvailableUpToDateFailed()
    {
        var url = StandIn.BaseUrl + "update.json";
        using var http = new HttpClient();

        // The served manifest is newer than 1.0.0 and not newer than NewerVersion, and an
        // unreachable address gives Failed with an error.
        Assert.Equal(UpdateStatus.Available, (await new UpdateChecker(http, url).CheckAsync("1.0.0")).Status);
        Assert.Equal(UpdateStatus.UpToDate, (await new UpdateChecker(http, url).CheckAsync(NewerVersion)).Status);
        var failed = await new UpdateChecker(http, $"http://127.0.0.1:{FreePort()}/update.json").CheckAsync("1.0.0");
        Assert.Equal(UpdateStatus.Failed, failed.Status);
        Assert.NotNull(failed.Error);
    }

    /// <summary>
    /// PNG stores width and height as big-endian 32-bit numbers at bytes 16 to 23, after the 8-byte
    /// signature and the IHDR chunk's length and type.
    /// </summary>
    private static (int Width, int Height) PngSize(byte[] png) =>
        ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
}

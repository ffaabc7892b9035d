/*
 * The program's jobs, through its view models as App joins them to the printer host, the stores
 * and the renderers, on the UI thread of a headless Avalonia session.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZebraEmulator.App.ViewModels;
using ZebraEmulator.App.Views;
using ZebraEmulator.Core.Network;
using ZebraEmulator.Core.Storage;
using Xunit;
using static ZebraEmulator.Tests.TestEnvironment;

namespace ZebraEmulator.Tests;

/// <summary>
/// Each test builds its own data folder, printer host and view model, and stops the host at the end
/// so the port it took is freed.
/// </summary>
public sealed class AppJobTests
{
    /// <summary>
    /// One complete label, ended by ^XZ, that asks for two copies with ^PQ2; the tests look for
    /// that command in the label's quantity text.
    /// </summary>
    private const string Label = "^XA^FO50,50^A0N,40,40^FDHello^FS^PQ2^XZ";

    /// <summary>
    /// The settings are written to the folder before the view model starts, since StartAsync takes
    /// them from there; Port 0 lets the system pick a free port, which is read back as
    /// host.BoundPort.
    /// </summary>
    private static async Task<(MainViewModel Vm, PrinterHost Host, AppDataPaths Paths, RecordingWindow Window)> StartAsync(AppSettings? settings = null)
    {
        var paths = NewDataFolder();
        new SettingsStore(paths).Save(settings ?? new AppSettings { Port = 0, LocalOnly = true, CheckForUpdates = false });
        var host = new PrinterHost();
        var window = new RecordingWindow();
        var vm = new MainViewModel(host, paths) { Window = window };
        await vm.StartAsync();
        return (vm, host, paths, window);
    }

    private static async Task<string> SendAsync(int port, string data)
    {
        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, port);
        var stream = client.GetStream();
        await stream.WriteAsync(Encoding.ASCII.GetBytes(data));
        // Closing only the sending side marks the end of the job while the socket stays open to
        // read the printer's answer.
        client.Client.Shutdown(SocketShutdown.Send);
        using var reader = new StreamReader(stream, Encoding.ASCII);
        return await reader.ReadToEndAsync();
    }

    [Fact]
    public Task NetworkJob_IsListedRenderedAndKept() => OnUiThread(async () =>
    {
        var (vm, host, paths, _) = await StartAsync();
        Assert.True(vm.Printer.IsOnline);

        await SendAsync(host.BoundPort!.Value, Label);
        // Rendering runs in the background, so the test polls until the selected label has a
        // preview.
        await WaitUntil(() => vm.SelectedLabel?.Preview is not null);

        Assert.Equal("127.0.0.1", vm.SelectedJob!.Source);
        Assert.Contains("^PQ2", vm.SelectedLabel!.QuantityText);
        var folder = Assert.Single(Directory.GetDirectories(paths.JobsDirectory));
        // The PNG file is awaited separately from the preview, and job.zpl must hold the received
        // text exactly.
        await WaitUntil(() => File.Exists(Path.Combine(folder, "label-1.png")));
        Assert.Equal(Label, File.ReadAllText(Path.Combine(folder, "job.zpl")));
        await host.StopAsync();
    });

    [Fact]
    public Task SimulatedFaults_AreAnsweredToHostStatus_WithoutAJob() => OnUiThread(async () =>
    {
        var (vm, host, _, _) = await StartAsync();
        vm.Printer.PaperOut = true;
        vm.Printer.HeadOpen = true;

        // Two faults are set before the query, and the first two lines of the answer are checked
        // by their leading fields; the ~HS query itself must not become a job.
        var lines = (await SendAsync(host.BoundPort!.Value, "~HS")).Split("\r\n");

        Assert.StartsWith("\u0002030,1,0,", lines[0]);
        Assert.StartsWith("\u0002000,0,1,0,", lines[1]);
        Assert.True(vm.Printer.IsWarning);
        // The pause gives a wrongly created job time to show up before the list is checked to be
        // empty.
        await Task.Delay(200);
        Assert.Empty(vm.Jobs);
        await host.StopAsync();
    });

    [Fact]
    public Task OpenedFile_IsEditedRerenderedCopiedAndExported() => OnUiThread(async () =>
    {
        var (vm, host, _, window) = await StartAsync();
        window.FilesToPick.Add(("label.zpl", Encoding.ASCII.GetBytes(Label)));
        // This file holds only a query and no label, so it gives no job, and the log names it
        // instead.
        window.FilesToPick.Add(("empty.zpl", Encoding.ASCII.GetBytes("~HS")));
        await vm.OpenFileCommand.ExecuteAsync(null);

        Assert.Equal("label.zpl", Assert.Single(vm.Jobs).Source);
        Assert.Contains(vm.LogEntries, e => e.Message.Contains("empty.zpl"));
        await WaitUntil(() => vm.SelectedLabel?.Preview is not null);
        var label = vm.SelectedLabel!;
        var before = label.PreviewPng;

        // Editing the ZPL and rendering again must change the preview bytes, and restoring must
        // bring back exactly the first preview.
        label.Zpl = Label.Replace("Hello", "Changed");
        await vm.RerenderCommand.ExecuteAsync(null);
        Assert.NotEqual(before, label.PreviewPng);
        await vm.CopyZplCommand.ExecuteAsync(null);
        Assert.Equal(label.Zpl, window.Copied);
        await vm.ExportPngCommand.ExecuteAsync(null);
        await vm.ExportPdfCommand.ExecuteAsync(null);
        Assert.Equal(label.PreviewPng, window.Saved["png"]);
        // Every PDF file starts with the four bytes %PDF.
        Assert.Equal("%PDF", Encoding.ASCII.GetString(window.Saved["pdf"], 0, 4));

        await vm.RestoreZplCommand.ExecuteAsync(null);
        Assert.False(label.IsEdited);
        Assert.Equal(before, label.PreviewPng);
        await host.StopAsync();
    });

    [Fact]
    public Task History_LoadsUpToTheLimit_AndClears() => OnUiThread(async () =>
    {
        var paths = NewDataFolder();
        var store = new JobStore(paths);
        store.Save(new Core.Models.PrintJob(Encoding.ASCII.GetBytes(Label), "10.0.0.1:5000", DateTimeOffset.Now.AddMinutes(-1)));
        store.Save(new Core.Models.PrintJob(Encoding.ASCII.GetBytes(Label), "10.0.0.2:5000", DateTimeOffset.Now));
        // Two jobs are stored a minute apart and MaxJobs is 1, so only the newer one loads.
        new SettingsStore(paths).Save(new AppSettings { Port = 0, LocalOnly = true, CheckForUpdates = false, MaxJobs = 1 });
        var host = new PrinterHost();
        var vm = new MainViewModel(host, paths);
        await vm.StartAsync();

        Assert.Equal("10.0.0.2", Assert.Single(vm.Jobs).Source);
        var rendering = vm.SelectedLabel!;
        vm.ClearHistoryCommand.Execute(null);
        Assert.Empty(vm.Jobs);
        // The label selected before clearing must still have no preview a second later, and the
        // jobs folder must be gone.
        await Task.Delay(1000);
        Assert.Null(rendering.Preview);
        Assert.False(Directory.Exists(paths.JobsDirectory));
        await host.StopAsync();
    });

    [Fact]
    public Task ChangedSettings_AreSaved() => OnUiThread(async () =>
    {
        var (vm, host, paths, _) = await StartAsync();
        vm.Printer.Dpi = 300;
        vm.Printer.UseLabelary = true;

        // A fresh store reads back from disk, so this shows the changes were saved without any
        // explicit save call.
        var saved = new SettingsStore(paths).Load();
        Assert.Equal(300, saved.Dpi);
        Assert.True(saved.UseLabelary);
        await host.StopAsync();
    });

    [Fact]
    public Task OnlineRenderer_PreviewsBesideTheLocalOne() => OnUiThread(async () =>
    {
        var (vm, host, _, _) = await StartAsync();
        vm.OpenFiles([("label.zpl", Encoding.ASCII.GetBytes(Label))]);
        // The online renderer is turned on after the file is open, and its preview must still
        // arrive as a second column with no error.
        vm.Printer.UseLabelary = true;

        await WaitUntil(() => vm.SelectedLabel?.ComparePreview is not null);
        Assert.Equal(2, vm.SelectedLabel!.PreviewColumns);
        Assert.Null(vm.SelectedLabel.CompareError);
        await host.StopAsync();
    });

    [Fact]
    public Task UpdateCheck_OffersTheStandInsNewerVersion() => OnUiThread(async () =>
    {
        var (vm, host, _, window) = await StartAsync();
        await vm.CheckUpdatesNowCommand.ExecuteAsync(null);

        Assert.Equal(NewerVersion, vm.AvailableUpdate?.Version);
        await vm.DownloadUpdateCommand.ExecuteAsync(null);
        // The expected address uses http, which AppInfo.DownloadPage passes through unchanged; any
        // other scheme would be replaced by its fixed download page.
        Assert.Equal("http://127.0.0.1/download", Assert.Single(window.Opened));
        await host.StopAsync();
    });

    [Fact]
    public Task Window_ShowsTheJobs_AndCopiesToTheClipboard() => OnUiThread(async () =>
    {
        var (vm, host, _, _) = await StartAsync();
        var window = new MainWindow { DataContext = vm };
        window.Show();
        vm.OpenFiles([("label.zpl", Encoding.ASCII.GetBytes(Label))]);

        // Although StartAsync gave the view model a RecordingWindow, the copied text is expected
        // on the real window's clipboard.
        Assert.Equal(vm.WindowTitle, window.Title);
        await vm.CopyZplCommand.ExecuteAsync(null);
        Assert.Equal(Label, await Avalonia.Input.Platform.ClipboardExtensions.TryGetTextAsync(window.Clipboard!));
        window.Close();
        await host.StopAsync();
    });
}

/*
 * What the tests share: one headless Avalonia session with the program's App, one stand-in server
 * (online renderer and update manifest) that the program's settings point at, and a data folder of
 * each test's own.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Headless;
using ZebraEmulator.Core.Storage;
using ZebraEmulator.Stubs;

namespace ZebraEmulator.Tests;

public static class TestEnvironment
{
    public const string NewerVersion = "9.0.0";

    public static readonly StubServer StandIn = StartStandIn();

    public static readonly HeadlessUnitTestSession Session = HeadlessUnitTestSession.StartNew(typeof(TestEnvironment));

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App.App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>Runs a test on the UI thread, as the program runs its view models.</summary>
    public static Task OnUiThread(Func<Task> test)
    {
        _ = StandIn;
        return Session.Dispatch(async () => { await test(); return true; }, CancellationToken.None);
    }

    public static AppDataPaths NewDataFolder() =>
        new(Directory.CreateTempSubdirectory("zebra-emulator-test-").FullName);

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            if (waited > 15000)
                throw new TimeoutException();
            await Task.Delay(50);
        }
    }

    private static StubServer StartStandIn()
    {
        var manifest = Path.Combine(Directory.CreateTempSubdirectory("zebra-emulator-manifest-").FullName, "update.json");
        File.WriteAllText(manifest, $$"""{"version":"{{NewerVersion}}","url":"http://127.0.0.1/download"}""");
        var server = new StubServer(FreePort(), manifest);
        server.Start();
        Environment.SetEnvironmentVariable("ZEBRA_EMULATOR_LABELARY_URL", server.BaseUrl);
        Environment.SetEnvironmentVariable("ZEBRA_EMULATOR_UPDATE_URL", server.BaseUrl + "update.json");
        return server;
    }
}

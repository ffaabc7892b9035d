/*
 * The program's entry point: starts Avalonia on the desktop with the App class.
 */
using Avalonia;

namespace ZebraEmulator.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace();
}

/*
 * Starts the program: reads the saved language, creates the printer host on the UI thread (so its
 * events arrive there) and the main view model, starts them, and shows the main window.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ZebraEmulator.App.ViewModels;
using ZebraEmulator.App.Views;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Network;
using ZebraEmulator.Core.Storage;

namespace ZebraEmulator.App;

public sealed class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var paths = new AppDataPaths();
            Text.Current = Text.FromSetting(new SettingsStore(paths).Load().Language);
            var host = new PrinterHost();
            var viewModel = new MainViewModel(host, paths);
            // StartAsync loads the settings before its first await, so the window binds to loaded values.
            _ = viewModel.StartAsync();
            desktop.MainWindow = new MainWindow { DataContext = viewModel };
        }

        base.OnFrameworkInitializationCompleted();
    }
}

/*
 * Connects the printer settings screen to a PrinterHost. Edits to persisted settings raise
 * SettingsChanged, and edits that alter the label image also raise RenderSettingsChanged, except
 * while Load is filling the fields. Fault toggles are written straight into the host's state and
 * are not saved. StartAsync starts the host from the current port, bind mode and DPI, stores any
 * listener start error, and then rebuilds the endpoint list. Status text, the pill and the warning
 * flags are derived from IsOnline and the fault flags, and the attribute chains re-notify them
 * when those change.
 */
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZebraEmulator.App.Services;
using ZebraEmulator.Core.Models;
using ZebraEmulator.Core.Network;
using ZebraEmulator.Core.Rendering;
using Text = ZebraEmulator.Core.Localization.Text;
using Storage = ZebraEmulator.Core.Storage;
using ZebraEmulator.App.Localization;

namespace ZebraEmulator.App.ViewModels;

public sealed partial class PrinterViewModel : ViewModelBase
{
    public static IReadOnlyList<int> DpiOptions { get; } = [203, 300, 600];

    /// <summary>
    /// Load falls back to the first entry, "auto", when the stored language code matches none of
    /// these.
    /// </summary>
    public static IReadOnlyList<LanguageOption> LanguageOptions { get; } =
    [
        new("auto", Strings.LanguageAuto),
        new("pt", "Português"),
        new("en", "English"),
        new("es", "Español")
    ];

    private readonly PrinterHost _host;
    /// <summary>
    /// True only inside Load, so the change hooks below don't raise SettingsChanged or
    /// RenderSettingsChanged once for every field it assigns.
    /// </summary>
    private bool _loading;

    public PrinterViewModel(PrinterHost host) => _host = host;

    // Partial properties through property changed -> applied live.

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsWarning), nameof(IsStopped), nameof(PowerText), nameof(Pill))]
    public partial bool IsOnline { get; private set; }

    [ObservableProperty] public partial string? StartError { get; private set; }

    /// <summary>
    /// Nullable because an input box can be empty; every reader of Port falls back to 9100 when it
    /// is null.
    /// </summary>
    [ObservableProperty] private decimal? _port;
    [ObservableProperty] private bool _localOnly;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ModelEyebrow))] private int _dpi;
    [ObservableProperty] private decimal? _widthMm;
    [ObservableProperty] private decimal? _heightMm;
    [ObservableProperty] private decimal? _maxJobs;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(LanguageChangePending))]
    private LanguageOption? _selectedLanguage;
    [ObservableProperty] private bool _checkForUpdates;
    [ObservableProperty] private bool _useLabelary;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsWarning), nameof(Pill))]
    private bool _paused;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsWarning), nameof(Pill))]
    private bool _paperOut;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsWarning), nameof(Pill))]
    private bool _headOpen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsWarning), nameof(Pill))]
    private bool _ribbonOut;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Pill), nameof(OtherEndpoints))]
    public partial IReadOnlyList<string> Endpoints { get; private set; } = [];

    /// <summary>Fires when the label geometry changed: the preview must re-render.</summary>
    public event Action? RenderSettingsChanged;

    /// <summary>Fires when any persisted setting changed: the host Settings get saved.</summary>
    public event Action? SettingsChanged;

    public string ModelEyebrow => $"{_host.Options.Model} · {Dpi} DPI";

    public bool IsStopped => !IsOnline;

    /// <summary>
    /// A fault flag counts as a warning only while the printer is online; when stopped, StatusText
    /// shows the stopped state instead.
    /// </summary>
    public bool IsWarning => IsOnline && ErrorFlag() is not null;

    /// <summary>"Operando" / "Atenção · …" / "Parada" for the printer card.</summary>
    public string StatusText => IsOnline
        ? ErrorFlag() is { } flag ? $"{Text.T("Atenção", "Warning", "Atención")} · {flag}" : Text.T("Operando", "Running", "Operando")
        : Text.T("Parada", "Stopped", "Detenida");

    /// <summary>"Atenção · cabeça aberta · 192.168.0.10:9100" for the summary header.</summary>
    public string Pill => Endpoints.Count > 0 && IsOnline
        ? $"{StatusText} · {Endpoints[0]}"
        : StatusText;

    /// <summary>"Also at …" line of the printer card, when there is more than one address.</summary>
    public string? OtherEndpoints => Endpoints.Count > 1
        ? Text.T("Também em ", "Also at ", "También en ") + string.Join(", ", Endpoints.Skip(1))
        : null;

    public string PowerText => IsOnline
        ? Text.T("Desligar", "Turn off", "Apagar")
        : Text.T("Ligar", "Turn on", "Encender");

    /// <summary>
    /// Empty size fields fall back to 101.6 × 152.4 mm, which is 4 × 6 inches.
    /// </summary>
    public LabelSettings LabelSettings => new()
    {
        Dpi = Dpi,
        WidthMm = (double)(WidthMm ?? 101.6m),
        HeightMm = (double)(HeightMm ?? 152.4m)
    };

    /// <summary>
    /// The cast drops any fraction, so 12.7 becomes 12; an empty field gives 200.
    /// </summary>
    public int MaxJobsValue => (int)(MaxJobs ?? 200);

    /// <summary>
    /// Compares the language the selected option resolves to with the one in use, so picking "auto"
    /// shows no pending change when auto already resolves to the current language; it expects Load
    /// to have set SelectedLanguage.
    /// </summary>
    public bool LanguageChangePending => Text.FromSetting(SelectedLanguage!.Code) != Text.Current;

    public void Load(Storage.AppSettings settings)
    {
        _loading = true;
        Port = settings.Port;
        LocalOnly = settings.LocalOnly;
        Dpi = settings.Dpi;
        WidthMm = (decimal)settings.WidthMm;
        HeightMm = (decimal)settings.HeightMm;
        UseLabelary = settings.UseLabelary;
        MaxJobs = settings.MaxJobs;
        SelectedLanguage = LanguageOptions.FirstOrDefault(o => o.Code == settings.Language)
            ?? LanguageOptions[0];
        CheckForUpdates = settings.CheckForUpdates;
        _loading = false;

        // Runs after _loading is cleared and builds Endpoints from the loaded port and LocalOnly,
        // before the host has been started.
        RefreshAddresses();
    }

    /// <summary>
    /// Mirrors Load, using the same defaults for empty fields.
    /// </summary>
    public Storage.AppSettings ToSettings() => new()
    {
        Port = (int)(Port ?? 9100),
        LocalOnly = LocalOnly,
        Dpi = Dpi,
        WidthMm = (double)(WidthMm ?? 101.6m),
        HeightMm = (double)(HeightMm ?? 152.4m),
        UseLabelary = UseLabelary,
        MaxJobs = MaxJobsValue,
        Language = SelectedLanguage!.Code,
        CheckForUpdates = CheckForUpdates
    };

    public async Task StartAsync()
    {
        var port = (int)(Port ?? 9100);
        try
        {
            // LocalOnly binds to loopback only; otherwise the listener binds to every interface.
            await _host.StartAsync(new PrinterOptions
            {
                BindAddress = LocalOnly ? IPAddress.Loopback : IPAddress.Any,
                Port = port,
                Dpi = Dpi
            });
            StartError = null;
            IsOnline = true;
        }
        catch (ListenerStartException ex)
        {
            // Only a listener start failure is caught and shown; any other exception propagates to
            // the caller.
            StartError = ex.Message;
            IsOnline = false;
        }

        // Runs on both success and failure so the endpoints match the port the host actually
        // reports.
        RefreshAddresses();
        // ModelEyebrow also reads the host's model, which none of this class's property
        // notifications cover.
        OnPropertyChanged(nameof(ModelEyebrow));
    }

    [RelayCommand]
    private async Task TogglePowerAsync()
    {
        if (IsOnline)
        {
            // Stopping leaves StartError as it is; only a later start attempt clears or replaces
            // it.
            await _host.StopAsync();
            IsOnline = false;
        }
        else
        {
            await StartAsync();
        }
    }

    [RelayCommand]
    private async Task ApplyNetworkAsync()
    {
        // Restarts only if the printer is running or its last start failed; while it is switched
        // off, new network settings wait for the next power on.
        if (IsOnline || StartError is not null)
        {
            await StartAsync();
        }
    }

    /// <summary>Reads the effective endpoints (host:port pairs) after a (re)start.</summary>
    private void RefreshAddresses()
    {
        // Prefers the port the host reports; if it reports none, uses the Port field, or 9100 when
        // that is empty.
        var port = _host.BoundPort ?? (int)(Port ?? 9100);
        IReadOnlyList<string> hosts = LocalOnly ? ["127.0.0.1"] : LocalAddresses.Get();
        if (hosts.Count == 0)
        {
            // An empty address list still gives one loopback endpoint, so Endpoints never ends up
            // empty.
            hosts = ["127.0.0.1"];
        }

        Endpoints = hosts.Select(h => $"{h}:{port}").ToList();
    }

    private string? ErrorFlag()
    {
        // Checks run in a fixed priority order, and only the first match is shown: with both head
        // open and paper out set, the text reads head open.
        if (HeadOpen)
        {
            return Text.T("cabeça aberta", "head open", "cabezal abierto");
        }
        if (PaperOut)
        {
            return Text.T("sem papel", "paper out", "sin papel");
        }
        if (RibbonOut)
        {
            return Text.T("sem ribbon", "ribbon out", "sin cinta");
        }
        if (Paused)
        {
            return Text.T("pausada", "paused", "en pausa");
        }
        return null;
    }

    private void Changed(bool affectsRender)
    {
        // Swallows every notification while Load runs.
        if (_loading)
        {
            return;
        }

        SettingsChanged?.Invoke();
        if (affectsRender)
        {
            RenderSettingsChanged?.Invoke();
        }
    }

    partial void OnPortChanged(decimal? value) => Changed(false);
    partial void OnLocalOnlyChanged(bool value) => Changed(false);
    /// <summary>
    /// Only DPI, width, height and the Labelary switch pass true, because they change what the
    /// preview draws.
    /// </summary>
    partial void OnDpiChanged(int value) => Changed(true);
    partial void OnWidthMmChanged(decimal? value) => Changed(true);
    partial void OnHeightMmChanged(decimal? value) => Changed(true);
    partial void OnMaxJobsChanged(decimal? value) => Changed(false);
    partial void OnSelectedLanguageChanged(LanguageOption? value) => Changed(false);
    partial void OnCheckForUpdatesChanged(bool value) => Changed(false);
    partial void OnUseLabelaryChanged(bool value) => Changed(true);

    /// <summary>
    /// Fault flags go straight to the host's live state, bypassing Changed, so they are never
    /// saved.
    /// </summary>
    partial void OnPausedChanged(bool value) => _host.State.Paused = value;
    partial void OnPaperOutChanged(bool value) => _host.State.PaperOut = value;
    partial void OnHeadOpenChanged(bool value) => _host.State.HeadOpen = value;
    partial void OnRibbonOutChanged(bool value) => _host.State.RibbonOut = value;
}

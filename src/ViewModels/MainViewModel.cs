/*
 * Coordinates the main window by tying the printer host, job store, settings store and renderers
 * to observable job and log lists. Jobs come from the host's JobReceived event or from opened
 * files and pass through AddJob. AddJob inserts each job at the top, trims the list to the
 * printer's limit, saves it to disk and renders its label images in the background. Changing the
 * selected job or its selected label re-renders the preview. The constructor only subscribes to
 * events. StartAsync must run afterwards to load settings and history, start the printer and arm
 * the daily update timer.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZebraEmulator.App.Localization;
using ZebraEmulator.App.Services;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Models;
using ZebraEmulator.Core.Network;
using ZebraEmulator.Core.Rendering;
using ZebraEmulator.Core.Storage;
using ZebraEmulator.Core.Updates;

namespace ZebraEmulator.App.ViewModels;

public sealed partial class MainViewModel : ViewModelBase
{
    /// <summary>
    /// AddLog drops the oldest entries once the log grows past this count.
    /// </summary>
    private const int MaxLogEntries = 500;

    private readonly PrinterHost _host;
    private readonly JobStore _jobStore;
    private readonly SettingsStore _settingsStore;
    private readonly AppDataPaths _paths;
    private readonly BinaryKitsRenderer _renderer = new();
    /// <summary>
    /// Lazy, so the online renderer is only built the first time a render runs with UseLabelary
    /// switched on.
    /// </summary>
    private readonly Lazy<LabelaryRenderer> _labelary = new(() => new LabelaryRenderer());
    /// <summary>
    /// The 15-second timeout limits how long a single update check can wait on the network.
    /// </summary>
    private readonly UpdateChecker _updates = new(new HttpClient { Timeout = TimeSpan.FromSeconds(15) }, AppInfo.UpdateManifestUrl);
    /// <summary>
    /// Started in StartAsync and stopped in RestartAsync. Each tick runs an automatic check, which
    /// returns early if the user has turned update checks off.
    /// </summary>
    private readonly DispatcherTimer _updateTimer = new() { Interval = TimeSpan.FromHours(24) };

    public ObservableCollection<JobViewModel> Jobs { get; } = [];
    public ObservableCollection<LogEntryViewModel> LogEntries { get; } = [];

    /// <summary>
    /// Render-setting changes re-render the selected label without forcing, and the returned task
    /// is discarded. Any other settings change is saved straight away and may shrink the history.
    /// </summary>
    public MainViewModel(PrinterHost host, AppDataPaths paths)
    {
        _host = host;
        _paths = paths;
        _jobStore = new JobStore(paths);
        _settingsStore = new SettingsStore(paths);
        Printer = new PrinterViewModel(host);
        Printer.RenderSettingsChanged += () => _ = RenderSelectedAsync(false);
        Printer.SettingsChanged += SaveSettings;

        // Jobs received from the host are always saved to disk.
        host.JobReceived += job => AddJob(job, true);
        host.Log += AddLog;

        _updateTimer.Tick += (_, _) => _ = CheckForUpdatesAsync(false);
    }

    public string DataFolder => _paths.Root;

    public IWindowServices? Window { get; set; }

    public PrinterViewModel Printer { get; }

    /// <summary>
    /// Changing the selection refreshes the derived properties and the enabled state of the four
    /// commands that act on a label. OnSelectedJobChanged then moves the change subscription.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedLabel), nameof(HasSelection))]
    [NotifyCanExecuteChangedFor(nameof(CopyZplCommand), nameof(ExportPngCommand), nameof(ExportPdfCommand), nameof(RerenderCommand))]
    public partial JobViewModel? SelectedJob { get; set; }

    public LabelViewModel? SelectedLabel => SelectedJob?.SelectedLabel;

    public bool HasSelection => SelectedJob is not null;

    public bool HasJobs => Jobs.Count > 0;

    /// <summary>
    /// The steps must stay sorted in ascending order, because ZoomIn takes the first larger step
    /// and ZoomOut takes the last smaller one.
    /// </summary>
    static readonly double[] ZoomSteps = [0.25, 0.33, 0.5, 0.67, 0.75, 1.0, 1.25, 1.5, 2.0, 3.0, 4.0];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomText))]
    public partial double Zoom { get; set; } = 1.0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZoomText), nameof(PreviewScroll), nameof(PreviewStretch))]
    public partial bool FitToWindow { get; set; } = true;

    public string ZoomText => FitToWindow ? Text.T("Ajustar", "Fit", "Ajustar") : Formats.Percent(Zoom);

    public ScrollBarVisibility PreviewScroll => FitToWindow ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;

    public Stretch PreviewStretch => FitToWindow ? Stretch.Uniform : Stretch.None;

    /// <summary>
    /// The 0.001 tolerance skips the current step. At 0.33 the next step is 0.5, because 0.33 is
    /// not greater than 0.331. A free value such as 0.6 moves to 0.67. At 4.0 no step is larger, so
    /// the zoom stays at 4.0.
    /// </summary>
    [RelayCommand]
    private void ZoomIn() => SetZoom(ZoomSteps.FirstOrDefault(z => z > Zoom + 0.001, ZoomSteps[^1]));

    /// <summary>
    /// From 1.0 this gives 0.75. At 0.25 no step is smaller, so the zoom stays at 0.25.
    /// </summary>
    [RelayCommand]
    private void ZoomOut() => SetZoom(ZoomSteps.LastOrDefault(z => z < Zoom - 0.001, ZoomSteps[0]));

    [RelayCommand]
    private void ToggleFit()
    {
        // Leaving fit mode shows the label at 100%. Going back to fit mode keeps the last Zoom
        // value for later.
        if (FitToWindow)
            SetZoom(1.0);
        else
            FitToWindow = true;
    }

    /// <summary>
    /// Any explicit zoom switches fit mode off, so the preview scrolls at its natural size instead
    /// of stretching.
    /// </summary>
    private void SetZoom(double zoom)
    {
        FitToWindow = false;
        Zoom = zoom;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WindowTitle))]
    public partial int UnreadCount { get; set; }

    /// <summary>
    /// A plain property that raises no change notification. While it is false, each new job adds
    /// one to UnreadCount.
    /// </summary>
    public bool IsWindowActive { get; set; } = true;

    /// <summary>
    /// With three unread jobs the title becomes "(3) " followed by the app name.
    /// </summary>
    public string WindowTitle => UnreadCount > 0 ? $"({UnreadCount}) {Strings.AppName}" : Strings.AppName;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdate), nameof(UpdateText))]
    public partial UpdateManifest? AvailableUpdate { get; private set; }

    public bool HasUpdate => AvailableUpdate is not null;

    public string UpdateText => AvailableUpdate is { } update
        ? Text.T($"Nova versão {update.Version} disponível. Você está na {AppInfo.VersionText}.", $"Version {update.Version} is available. You have {AppInfo.VersionText}.", $"Versión {update.Version} disponible. Tienes la {AppInfo.VersionText}.")
        : "";

    public string VersionText => Text.T("Versão", "Version", "Versión") + " " + AppInfo.VersionText;

    /// <summary>
    /// Settings load first, because LoadHistoryAsync reads MaxJobsValue and the update check reads
    /// CheckForUpdates from them. A settings load error is logged as a warning instead of being
    /// thrown.
    /// </summary>
    public async Task StartAsync()
    {
        Printer.Load(_settingsStore.Load());
        if (_settingsStore.LoadError is { } settingsError)
            AddLog(new(DateTimeOffset.Now, Strings.Settings, settingsError, PrinterLogLevel.Warning));

        await LoadHistoryAsync();
        await Printer.StartAsync();

        _updateTimer.Start();
        if (Printer.CheckForUpdates)
            _ = CheckForUpdatesAsync(false);
    }

    /// <summary>
    /// A manual check ignores the CheckForUpdates setting. An automatic check only logs when an
    /// update is available. UpToDate and Failed results stay silent because no case matches them
    /// unless the check is manual.
    /// </summary>
    private async Task CheckForUpdatesAsync(bool manual)
    {
        if (!manual && !Printer.CheckForUpdates)
            return;

        var result = await _updates.CheckAsync(AppInfo.Version);
        var origin = Text.T("Atualização", "Update", "Actualización");

        switch (result.Status)
        {
            case UpdateStatus.Available:
                // Setting AvailableUpdate first means the log line below reads the UpdateText that
                // was just refreshed.
                AvailableUpdate = result.Manifest;
                AddLog(new(DateTimeOffset.Now, origin, UpdateText, PrinterLogLevel.Info));
                break;

            case UpdateStatus.UpToDate when manual:
                AddLog(new(DateTimeOffset.Now, origin, Text.T("Você já tem a versão mais nova", "You have the latest version", "Ya tienes la versión más reciente") + " (" + AppInfo.VersionText + ")", PrinterLogLevel.Info));
                break;

            case UpdateStatus.Failed when manual:
                AddLog(new(DateTimeOffset.Now, origin, Text.T("Não foi possível verificar", "Could not check", "No se pudo comprobar") + ": " + result.Error, PrinterLogLevel.Warning));
                break;
        }
    }

    [RelayCommand]
    private Task CheckUpdatesNowAsync() => CheckForUpdatesAsync(true);

    [RelayCommand]
    private async Task DownloadUpdateAsync()
    {
        if (Window is not null && AvailableUpdate is { } update)
            await Window.OpenUrlAsync(AppInfo.DownloadPage(update.Url));
    }

    [RelayCommand]
    private async Task OpenTermsAsync()
    {
        if (Window is not null)
            await Window.OpenUrlAsync(AppInfo.TermsPage);
    }

    [RelayCommand]
    private void DismissUpdate() => AvailableUpdate = null;

    /// <summary>
    /// Stops the timer and the printer host before restarting, so neither keeps running into the
    /// restart.
    /// </summary>
    [RelayCommand]
    private async Task RestartAsync()
    {
        _updateTimer.Stop();
        await _host.StopAsync();
        AppRestarter.Restart();
    }

    /// <summary>
    /// The limit is read on the UI thread before the disk read moves to the thread pool. The tuple
    /// carries the skipped names out of the lambda because an out value cannot cross it. An I/O or
    /// permission error is logged and leaves the history empty.
    /// </summary>
    private async Task LoadHistoryAsync()
    {
        var maximum = Printer.MaxJobsValue;

        IReadOnlyList<PrintJob> loaded;
        IReadOnlyList<string> skipped;
        try
        {
            (loaded, skipped) = await Task.Run(() => { var jobs = _jobStore.LoadAll(maximum, out var s); return (jobs, s); });
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            AddLog(new(DateTimeOffset.Now, HistoryOrigin, Text.T("Não foi possível ler o histórico", "Could not read the history", "No se pudo leer el historial") + ": " + error.Message, PrinterLogLevel.Error));
            return;
        }

        foreach (var job in loaded)
            Jobs.Add(new JobViewModel(job));

        OnPropertyChanged(nameof(HasJobs));
        // Selects the first loaded job, or null when the history is empty.
        SelectedJob = Jobs.FirstOrDefault();

        // Each skipped job gets its own warning, naming only what LoadAll reported.
        foreach (var name in skipped)
            AddLog(new(DateTimeOffset.Now, HistoryOrigin, Text.T("Job ignorado", "Job skipped", "Trabajo ignorado") + ": " + name, PrinterLogLevel.Warning));

        if (loaded.Count > 0)
            AddLog(new(DateTimeOffset.Now, HistoryOrigin, $"{loaded.Count} " + Text.T("job(s) carregados de", "job(s) loaded from", "trabajo(s) cargados de") + " " + _paths.JobsDirectory));
    }

    /// <summary>
    /// The host parses each file. A null result means no label was found, and the loop moves on so
    /// that one bad file does not stop the others.
    /// </summary>
    public void OpenFiles(IEnumerable<(string Name, byte[] Data)> files)
    {
        foreach (var (name, data) in files)
        {
            var job = _host.JobFromFile(data, name);
            if (job is null)
            {
                AddLog(new(DateTimeOffset.Now, FileOrigin, name + ": " + Text.T("nenhuma etiqueta encontrada", "no label found", "ninguna etiqueta encontrada"), PrinterLogLevel.Warning));
                continue;
            }

            AddLog(new(DateTimeOffset.Now, FileOrigin, Text.T("Aberto", "Opened", "Abierto") + " " + name + " · " + Formats.Labels(job.Labels.Count)));
            AddJob(job, true);
        }
    }

    private static string HistoryOrigin => Text.T("Histórico", "History", "Historial");
    private static string FileOrigin => Text.T("Arquivo", "File", "Archivo");

    [RelayCommand]
    private async Task OpenFileAsync()
    {
        if (Window is not null)
            OpenFiles(await Window.PickZplFilesAsync());
    }

    /// <summary>
    /// Enabled only while a job is selected. SelectedJob re-evaluates this through
    /// NotifyCanExecuteChangedFor.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task CopyZplAsync()
    {
        if (Window is not null && SelectedLabel is { } label)
            await Window.CopyTextAsync(label.Zpl);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task ExportPngAsync()
    {
        // The command can run before a preview exists, so it quietly does nothing until the label
        // has a PNG.
        if (Window is null || SelectedLabel?.PreviewPng is not { } png)
            return;

        await Window.SaveFileAsync(SuggestedName(), "png", Text.T("Imagem PNG", "PNG image", "Imagen PNG"), png);
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task ExportPdfAsync()
    {
        // Nothing is exported until the label has been rendered at least once, because the PDF is
        // rendered with that label's RenderedSettings. A render error is logged under the export
        // origin instead of being thrown.
        if (Window is null || SelectedLabel is not { } label || label.RenderedSettings is not { } settings)
            return;

        try
        {
            var result = await _renderer.RenderPdfAsync(label.Zpl, settings);
            await Window.SaveFileAsync(SuggestedName(), "pdf", Text.T("Documento PDF", "PDF document", "Documento PDF"), result.Png);
        }
        catch (ZplRenderException error)
        {
            AddLog(new(DateTimeOffset.Now, Text.T("Exportar", "Export", "Exportar"), error.Message, PrinterLogLevel.Error));
        }
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private Task RerenderAsync() => RenderSelectedAsync(true);

    /// <summary>
    /// Reverts the label's code and then forces a render, since the existing preview was made from
    /// the edited code.
    /// </summary>
    [RelayCommand]
    private Task RestoreZplAsync()
    {
        SelectedLabel?.RestoreOriginal();
        return RenderSelectedAsync(true);
    }

    /// <summary>
    /// Clearing the selection first unsubscribes from the job before every job is disposed. The
    /// completion message is logged even if deleting from disk failed, in which case RunStorage has
    /// already logged its own error.
    /// </summary>
    [RelayCommand]
    private void ClearHistory()
    {
        SelectedJob = null;
        foreach (var job in Jobs)
            job.Dispose();
        Jobs.Clear();
        OnPropertyChanged(nameof(HasJobs));

        RunStorage(() => _jobStore.DeleteAll(), Text.T("apagar o histórico", "delete the history", "borrar el historial"));
        AddLog(new(DateTimeOffset.Now, HistoryOrigin, Text.T("Histórico apagado", "History deleted", "Historial borrado")));
    }

    [RelayCommand]
    private async Task OpenDataFolderAsync()
    {
        // Creates the folder first so the system always has a folder to open.
        Directory.CreateDirectory(_paths.Root);
        if (Window is not null)
            await Window.OpenFolderAsync(_paths.Root);
    }

    public void OnWindowActivated()
    {
        IsWindowActive = true;
        UnreadCount = 0;
    }

    /// <summary>
    /// Only the selected job is watched, so label changes in other jobs never trigger a preview
    /// render.
    /// </summary>
    partial void OnSelectedJobChanged(JobViewModel? oldValue, JobViewModel? newValue)
    {
        if (oldValue is not null)
            oldValue.PropertyChanged -= OnJobPropertyChanged;

        if (newValue is not null)
            newValue.PropertyChanged += OnJobPropertyChanged;

        _ = RenderSelectedAsync(false);
    }

    /// <summary>
    /// SelectedLabel here is computed from the job, so the job's change must be raised again on
    /// this object before rendering.
    /// </summary>
    private void OnJobPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SelectedLabel))
            return;

        OnPropertyChanged(nameof(SelectedLabel));
        _ = RenderSelectedAsync(false);
    }

    /// <summary>
    /// The check runs before the insert, because afterwards Jobs[0] is the new job. The new job is
    /// selected only when nothing was selected or the user was on the newest job, so browsing older
    /// jobs is not interrupted. Label images are saved only if saving the job succeeded.
    /// </summary>
    private void AddJob(PrintJob job, bool persist)
    {
        var atTop = SelectedJob is null || (Jobs.Count > 0 && SelectedJob == Jobs[0]);
        var viewModel = new JobViewModel(job);
        Jobs.Insert(0, viewModel);
        TrimHistory();
        OnPropertyChanged(nameof(HasJobs));

        if (atTop)
            SelectedJob = viewModel;

        if (!IsWindowActive)
            UnreadCount++;

        if (persist && RunStorage(() => _jobStore.Save(job), Text.T("salvar o job", "save the job", "guardar el trabajo")))
            _ = SaveLabelImagesAsync(viewModel);
    }

    /// <summary>
    /// Renders the labels one at a time with the local renderer only, since the online renderer is
    /// passed as null. Only unedited labels have their image written to disk. Callers start this
    /// task and do not wait for it.
    /// </summary>
    private async Task SaveLabelImagesAsync(JobViewModel job)
    {
        foreach (var label in job.Labels)
        {
            await label.EnsureRenderedAsync(_renderer, null, Printer.LabelSettings);
            if (label.IsEdited)
                continue;

            if (label.PreviewPng is { } png)
                RunStorage(() => _jobStore.SaveLabelPng(job.Job, label.Index, png), Text.T("salvar a imagem da etiqueta", "save the label image", "guardar la imagen de la etiqueta"));
        }
    }

    /// <summary>
    /// New jobs are inserted at index 0, so the oldest job sits at the end and is removed first. If
    /// the selected job is about to be removed, the selection moves to Jobs[0]. With a limit of 2
    /// and three jobs, only the last one is disposed and removed. Pruning on disk runs on every
    /// call, even when no job was removed.
    /// </summary>
    private void TrimHistory()
    {
        while (Jobs.Count > Printer.MaxJobsValue)
        {
            if (SelectedJob == Jobs[^1])
                SelectedJob = Jobs[0];

            Jobs[^1].Dispose();
            Jobs.RemoveAt(Jobs.Count - 1);
        }

        RunStorage(() => _jobStore.Prune(Printer.MaxJobsValue), Text.T("aplicar o limite do histórico", "apply the history limit", "aplicar el límite del historial"));
    }

    /// <summary>
    /// Trims only when the new limit is lower than the number of jobs already in the list.
    /// </summary>
    private void SaveSettings()
    {
        RunStorage(() => _settingsStore.Save(Printer.ToSettings()), Text.T("salvar as configurações", "save the settings", "guardar la configuración"));

        if (Jobs.Count > Printer.MaxJobsValue)
            TrimHistory();
    }

    /// <summary>
    /// Returns false after logging an I/O or permission error. Any other exception propagates to
    /// the caller.
    /// </summary>
    private bool RunStorage(Action action, string what)
    {
        try
        {
            action();
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            AddLog(new(DateTimeOffset.Now, HistoryOrigin, Text.T("Não foi possível", "Could not", "No se pudo") + " " + what + ": " + error.Message, PrinterLogLevel.Error));
            return false;
        }
    }

    /// <summary>
    /// Removes entries from the front, where the oldest ones are.
    /// </summary>
    private void AddLog(PrinterLogEntry entry)
    {
        LogEntries.Add(new LogEntryViewModel(entry));
        while (LogEntries.Count > MaxLogEntries)
            LogEntries.RemoveAt(0);
    }

    /// <summary>
    /// A forced render always calls RenderAsync. Otherwise EnsureRenderedAsync is used. The online
    /// renderer is only passed when UseLabelary is on.
    /// </summary>
    private async Task RenderSelectedAsync(bool force)
    {
        if (SelectedLabel is not { } label)
            return;

        var labelary = Printer.UseLabelary ? _labelary.Value : null;

        if (force)
            await label.RenderAsync(_renderer, labelary, Printer.LabelSettings);
        else
            await label.EnsureRenderedAsync(_renderer, labelary, Printer.LabelSettings);

        ExportPngCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Builds a name such as "label-yyyyMMdd-HHmmss-1", where the word follows the UI language and
    /// the 1-based label number is Index + 1. The null-forgiving operators rely on the callers
    /// having already checked SelectedLabel.
    /// </summary>
    private string SuggestedName()
    {
        var job = SelectedJob!;
        var label = SelectedLabel!;
        return $"{Text.T("etiqueta", "label", "etiqueta")}-{job.Job.ReceivedAt:yyyyMMdd-HHmmss}-{label.Index + 1}";
    }
}

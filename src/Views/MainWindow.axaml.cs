/*
 * Connects the main window to its MainViewModel. When the DataContext becomes one, the view model
 * gets a WindowServices for this window, and the window watches LogEntries to keep the log
 * scrolled. Focus changes are passed to the view model. A file drag shows the drop overlay, and
 * dropped files are read into name and byte pairs for OpenFiles.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System.Linq;
using ZebraEmulator.App.Services;
using ZebraEmulator.App.ViewModels;

namespace ZebraEmulator.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent(loadXaml: true);
        LogList.ItemTemplate = new FuncDataTemplate<LogEntryViewModel>((_, _) => BuildLogEntry());
        AddHandler(DragDrop.DragEnterEvent, OnDragEnter);
        AddHandler(DragDrop.DragLeaveEvent, (_, _) => DropOverlay.IsVisible = false);
        AddHandler(DragDrop.DropEvent, OnDrop);
        Activated += (_, _) => ViewModel?.OnWindowActivated();
        Deactivated += (_, _) => { if (ViewModel is { } vm) vm.IsWindowActive = false; };
    }

    private MainViewModel? ViewModel => DataContext as MainViewModel;

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        MainViewModel? vm = ViewModel;
        if (vm == null) return;
        vm.Window = new WindowServices(this);
        vm.LogEntries.CollectionChanged += OnLogChanged;
    }

    private void OnLogChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Auto-scroll log view to end.
        if (LogScroll.Offset.Y >= LogScroll.Extent.Height - LogScroll.Viewport.Height - 24)
        {
            // Posting at Background priority lets the scroll run after layout has measured the new
            // entry.
            Dispatcher.UIThread.Post(() => LogScroll.ScrollToEnd(), DispatcherPriority.Background);
        }
    }

    private void CloseClearFlyout(object sender, RoutedEventArgs e) => ClearButton.Flyout?.Hide();

    private void OnDragEnter(object? sender, DragEventArgs e)
    {
        bool fileDrag = e.DataTransfer.Contains(DataFormat.File);
        // Only file drags get the Copy effect and the overlay; any other data shows no drop
        // cursor.
        e.DragEffects = fileDrag ? DragDropEffects.Copy : DragDropEffects.None;
        DropOverlay.IsVisible = fileDrag;
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        DropOverlay.IsVisible = false;
        MainViewModel? vm = ViewModel;
        if (vm == null) return;
        IStorageItem[]? items = e.DataTransfer.TryGetFiles();
        // A drop that carries no files ends here without changing the view model.
        if (items == null) return;
        vm.OpenFiles(await WindowServices.ReadAllAsync(items));
    }
}

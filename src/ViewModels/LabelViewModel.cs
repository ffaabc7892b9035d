/*
 * Holds one label's editable ZPL text and its rendered previews. EnsureRenderedAsync builds a key
 * from the text's hash, the settings and the name of the comparison renderer, and skips the render
 * when the key matches the last applied one. RenderAsync runs the primary render and the optional
 * comparison render at the same time. A version counter ensures only the newest render's results
 * are applied. New bitmaps replace old ones, and the old ones are disposed.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using ZebraEmulator.App.Services;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Models;
using ZebraEmulator.Core.Parsing;
using ZebraEmulator.Core.Rendering;

namespace ZebraEmulator.App.ViewModels;

public sealed partial class LabelViewModel : ViewModelBase, IDisposable
{
/// <summary>
/// The text taken from the job, used by IsEdited and RestoreOriginal.
/// </summary>
private readonly string _originalZpl;
/// <summary>
/// Raised at the start of each render, and compared again when the render completes.
/// </summary>
private int _renderVersion;
/// <summary>
/// This is set only when a render's results are applied, so a render that was overtaken does not
/// mark the cache as fresh.
/// </summary>
private string? _renderedWith;

[ObservableProperty]
[NotifyPropertyChangedFor(nameof(IsEdited))]
public partial string Zpl { get; set; }

[ObservableProperty]
public partial Bitmap? Preview { get; private set; }
/// <summary>
/// The raw bytes behind Preview, which are null when the primary render failed.
/// </summary>
public byte[]? PreviewPng { get; private set; }

[ObservableProperty]
public partial Bitmap? ComparePreview { get; private set; }

[ObservableProperty]
public partial string? CompareError { get; private set; }

[ObservableProperty]
[NotifyPropertyChangedFor(nameof(PreviewColumns))]
public partial bool IsComparing { get; private set; }

public int PreviewColumns => IsComparing ? 2 : 1;

[ObservableProperty]
public partial string? Error { get; private set; }

[ObservableProperty]
public partial IReadOnlyList<string> Warnings { get; private set; }

[ObservableProperty]
public partial bool IsRendering { get; private set; }

[ObservableProperty]
public partial string SizeText { get; private set; }

public LabelSettings? RenderedSettings { get; private set; }

public LabelViewModel(PrintJob job, ZplLabel label)
{
Index = label.Index;
Count = job.Labels.Count;
Quantity = label.Quantity;
IsComplete = label.IsComplete;
Warnings = [];
SizeText = "";
// Zpl goes through the generated setter, so IsEdited is notified too.
_originalZpl = job.GetRenderableZpl(label);
Zpl = _originalZpl;
}

public int Index { get; }
public int Count { get; }
public string Number => (Index + 1).ToString();
public string Title => Count == 1
? Text.T("Etiqueta", "Label", "Etiqueta")
: Text.T($"Etiqueta {Index + 1} de {Count}", $"Label {Index + 1} of {Count}", $"Etiqueta {Index + 1} de {Count}");
public int Quantity { get; }
public bool IsComplete { get; }
public string? QuantityText => Quantity > 1
? $"{Quantity} {Text.T("cópias", "copies", "copias")} (^PQ{Quantity})"
: null;

public bool IsEdited => Zpl != _originalZpl;

public void RestoreOriginal() => Zpl = _originalZpl;

/// <summary>
/// Renders the label preview unless it was already rendered with the same text, settings and comparison.
/// Stale results are discarded.
/// </summary>
public Task EnsureRenderedAsync(IZplRenderer primary, IZplRenderer? compare, LabelSettings defaults)
{
// The key joins the text hash, the ToString of defaults and the comparison renderer's name, which
// is empty when compare is null.
var key = $"{Zpl.GetHashCode()}|{defaults}|{compare?.Name}";
return key == _renderedWith
? Task.CompletedTask
: RenderAsync(primary, compare, defaults, key);
}

/// <summary>Re-renders regardless of the cache.</summary>
public Task RenderAsync(IZplRenderer primary, IZplRenderer? compare, LabelSettings defaults) =>
RenderAsync(primary, compare, defaults, $"{Zpl.GetHashCode()}|{defaults}|{compare?.Name}");

private async Task RenderAsync(IZplRenderer primary, IZplRenderer? compare, LabelSettings defaults, string key)
{
// The version is captured before any await, so a later call can supersede this one.
var version = ++_renderVersion;
// This snapshot keeps the parsing and both renders on the same text even if the user edits during
// the await.
var zpl = Zpl;
// If the text parses to at least one label, that label adjusts the defaults through ForLabel.
// Otherwise the defaults are used unchanged.
var settings = Metadata(zpl) is { } header ? defaults.ForLabel(header) : defaults;

IsRendering = true;
IsComparing = compare is not null;
// The size text updates right away, before the render finishes.
SizeText = Formats.LabelSize(settings.WidthMm, settings.HeightMm, settings.Dpi);

// Both tasks start before either is awaited, so they run at the same time. Without a comparison
// renderer, an already completed (null, null) task stands in.
var task = TryRenderAsync(primary, zpl, settings);
var compareTask = compare is null
? Task.FromResult<(RenderResult? Result, string? Error)>((null, null))
: TryRenderAsync(compare, zpl, settings);
var (result, error) = await task;
var (compareResult, compareErrorMessage) = await compareTask;

//Renders can finish out of order (the user typing while the parser is busy):
//only the latest edit is shown.
if (version != _renderVersion)
return;

ReplacePreview(result?.Png);
Error = error;
Warnings = result?.Warnings ?? [];
ReplaceComparePreview(compareResult?.Png);
CompareError = compareErrorMessage;
RenderedSettings = settings;
_renderedWith = key;
IsRendering = false;
}

private static async Task<(RenderResult? Result, string? Error)> TryRenderAsync(
IZplRenderer renderer,
string zpl,
LabelSettings settings)
{
try
{
var result = await renderer.RenderPngAsync(zpl, settings, CancellationToken.None);
return (result, null);
}
catch (ZplRenderException e)
{
// Only ZplRenderException becomes an error message. Other exceptions reach the awaiting caller.
return (null, e.Message);
}
}

/// <summary>
/// Parses the text as a whole job and takes its first label, or null when there is none.
/// </summary>
private static ZplLabel? Metadata(string zpl) =>
ZplJobParser.Parse(System.Text.Encoding.UTF8.GetBytes(zpl)).Labels.FirstOrDefault();

private void ReplacePreview(byte[]? png)
{
var previous = Preview;
PreviewPng = png;
Preview = png is null ? null : new Bitmap(new MemoryStream(png));
// The old bitmap is disposed only after the property points at its replacement.
previous?.Dispose();
}

private void ReplaceComparePreview(byte[]? png)
{
var previous = ComparePreview;
ComparePreview = png is null ? null : new Bitmap(new MemoryStream(png));
previous?.Dispose();
}

public void Dispose()
{
// PreviewPng is not cleared here. The version bump makes a render still running drop its results.
_renderVersion++;
Preview?.Dispose();
ComparePreview?.Dispose();
}
}

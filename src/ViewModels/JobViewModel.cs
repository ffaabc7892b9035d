/*
 * Wraps one received PrintJob for display. The constructor builds a LabelViewModel for each label,
 * selects the first one, and computes the origin and summary texts once. Dispose passes on to
 * every label, and each label releases its own preview bitmaps.
 */
using ZebraEmulator.App.Services;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.App.ViewModels;

public sealed class JobViewModel : ViewModelBase, IDisposable
{
private LabelViewModel? _selectedLabel;

public JobViewModel(PrintJob job)
{
Job = job;
Labels = job.Labels
.Select(label => new LabelViewModel(job, label))
.ToList();
// With no labels this is null, and the setter stores null because Labels is empty.
SelectedLabel = Labels.FirstOrDefault();
IsFromFile = job.RemoteEndPoint.StartsWith("arquivo:", StringComparison.Ordinal);
Source = IsFromFile
? job.RemoteEndPoint["arquivo:".Length..]
: job.RemoteEndPoint.Split(':')[0];
// A job with no labels only carried downloads, so the summary counts Downloads instead of labels.
Summary = Labels.Count == 0
? $"{Text.T("Só gráficos", "Graphics only", "Solo gráficos")} ({job.Downloads.Count}) · {Formats.Bytes(job.RawBytes.Length)}"
: $"{Formats.Labels(Labels.Count)} · {Formats.Bytes(job.RawBytes.Length)}";
}

public PrintJob Job { get; }
public IReadOnlyList<LabelViewModel> Labels { get; }
public bool HasManyLabels => Labels.Count > 1;
public bool HasLabels => Labels.Count > 0;
public string Time => Job.ReceivedAt.ToString("HH:mm:ss");
public string Source { get; }
public string SourceEyebrow => IsFromFile ? Text.T("ARQUIVO", "FILE", "ARCHIVO") : Source;
public bool IsFromFile { get; }
public string Summary { get; }
public bool IsIncomplete => Job.IsIncomplete;

public LabelViewModel? SelectedLabel
{
get => _selectedLabel;
set
{
// A job with labels keeps its selection; re-notify so the view shows it again.
if (value is null && Labels.Count > 0)
{
OnPropertyChanged();
return;
}

// This is reached only for a non-null value or for a job without labels.
SetProperty(ref _selectedLabel, value);
}
}

public void Dispose()
{
foreach (var label in Labels)
{
label.Dispose();
}
}
}

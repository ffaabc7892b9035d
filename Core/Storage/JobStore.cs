/*
 * Keeps the job history on disk: one folder a job under the jobs directory, named by the time it
 * arrived (so that names sort oldest first) and its source, holding the raw bytes (job.zpl), where
 * and when they came from (job.json) and the rendered label images (label-N.png).
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.Core.Storage;

public sealed partial class JobStore(AppDataPaths paths)
{
    private sealed record JobInfo(string RemoteEndPoint, DateTimeOffset ReceivedAt);

    public void Save(PrintJob job)
    {
        var folder = Directory.CreateDirectory(FolderOf(job)).FullName;
        File.WriteAllBytes(Path.Combine(folder, "job.zpl"), job.RawBytes);
        File.WriteAllText(Path.Combine(folder, "job.json"), JsonSerializer.Serialize(new JobInfo(job.RemoteEndPoint, job.ReceivedAt)));
    }

    /// <summary>Index is the label's 0-based index; the file is numbered from 1.</summary>
    public void SaveLabelPng(PrintJob job, int index, byte[] png) =>
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(FolderOf(job)).FullName, $"label-{index + 1}.png"), png);

    /// <summary>The newest jobs first, at most <paramref name="max"/>; folders that can't be read are named in skipped.</summary>
    public IReadOnlyList<PrintJob> LoadAll(int max, out IReadOnlyList<string> skipped)
    {
        var jobs = new List<PrintJob>();
        var unreadable = new List<string>();
        foreach (var folder in Folders().Reverse())
        {
            if (jobs.Count >= max)
                break;

            try
            {
                var info = JsonSerializer.Deserialize<JobInfo>(File.ReadAllText(Path.Combine(folder, "job.json")))
                    ?? throw new JsonException("empty");
                jobs.Add(new PrintJob(File.ReadAllBytes(Path.Combine(folder, "job.zpl")), info.RemoteEndPoint, info.ReceivedAt));
            }
            catch (Exception error) when (error is IOException or JsonException)
            {
                unreadable.Add(Path.GetFileName(folder));
            }
        }

        skipped = unreadable;
        return jobs;
    }

    /// <summary>Deletes the oldest jobs beyond the newest <paramref name="max"/>.</summary>
    public void Prune(int max)
    {
        var folders = Folders().ToList();
        foreach (var folder in folders.Take(Math.Max(0, folders.Count - max)))
            Directory.Delete(folder, true);
    }

    public void DeleteAll()
    {
        if (Directory.Exists(paths.JobsDirectory))
            Directory.Delete(paths.JobsDirectory, true);
    }

    /// <summary>Oldest first.</summary>
    private IEnumerable<string> Folders() => Directory.Exists(paths.JobsDirectory)
        ? Directory.GetDirectories(paths.JobsDirectory).Order(StringComparer.Ordinal)
        : [];

    private string FolderOf(PrintJob job)
    {
        var source = Unsafe().Replace(job.RemoteEndPoint, "_");
        return Path.Combine(paths.JobsDirectory, $"{job.ReceivedAt.UtcDateTime:yyyyMMdd-HHmmss-fffffff}-{source[..Math.Min(source.Length, 40)]}");
    }

    [GeneratedRegex(@"[^A-Za-z0-9.\-]")]
    private static partial Regex Unsafe();
}

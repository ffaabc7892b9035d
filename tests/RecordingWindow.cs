/*
 * The window's services as a test sees them: files to hand to the picker, and what the view model
 * saved, copied and opened.
 */
using ZebraEmulator.App.Services;

namespace ZebraEmulator.Tests;

public sealed class RecordingWindow : IWindowServices
{
    public List<(string Path, byte[] Bytes)> FilesToPick { get; } = [];
    public Dictionary<string, byte[]> Saved { get; } = [];
    public string? Copied { get; private set; }
    public List<string> Opened { get; } = [];

    public Task<IReadOnlyList<(string Path, byte[] Bytes)>> PickZplFilesAsync() =>
        Task.FromResult<IReadOnlyList<(string Path, byte[] Bytes)>>(FilesToPick);

    public Task<bool> SaveFileAsync(string suggestedName, string extension, string typeName, byte[] data)
    {
        Saved[extension] = data;
        return Task.FromResult(true);
    }

    public Task CopyTextAsync(string text)
    {
        Copied = text;
        return Task.CompletedTask;
    }

    public Task OpenFolderAsync(string path)
    {
        Opened.Add(path);
        return Task.CompletedTask;
    }

    public Task OpenUrlAsync(string url)
    {
        Opened.Add(url);
        return Task.CompletedTask;
    }
}

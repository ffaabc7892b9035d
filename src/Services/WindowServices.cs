/*
 * IWindowServices for one window, through its top level: the storage provider's pickers, the
 * clipboard and the launcher. ReadAllAsync reads dropped or picked files into name and byte pairs.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;

namespace ZebraEmulator.App.Services;

/// <summary>
/// Each member reaches the platform through the TopLevel given here: its StorageProvider, Clipboard
/// or Launcher.
/// </summary>
public sealed class WindowServices(TopLevel window) : IWindowServices
{
    /// <summary>
    /// Listed first in the picker's filter, ahead of all files, and it counts .txt and .prn files
    /// as ZPL too.
    /// </summary>
    private static readonly FilePickerFileType ZplFiles = new("ZPL") { Patterns = ["*.zpl", "*.txt", "*.prn"] };

    public async Task<IReadOnlyList<(string Path, byte[] Bytes)>> PickZplFilesAsync()
    {
        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter = [ZplFiles, FilePickerFileTypes.All]
        });
        return await ReadAllAsync(files);
    }

    public async Task<bool> SaveFileAsync(string suggestedName, string extension, string typeName, byte[] data)
    {
        var file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = suggestedName + "." + extension,
            DefaultExtension = extension,
            FileTypeChoices = [new FilePickerFileType(typeName) { Patterns = ["*." + extension] }],
            ShowOverwritePrompt = true
        });
        // A cancelled dialog gives null, which is reported as false with nothing written.
        if (file is null)
            return false;

        await using var stream = await file.OpenWriteAsync();
        // Cuts the file to zero first, so overwriting a longer existing file leaves none of its
        // old tail after the new bytes.
        stream.SetLength(0);
        await stream.WriteAsync(data);
        return true;
    }

    public async Task CopyTextAsync(string text)
    {
        // With no clipboard available, the copy is skipped without error.
        if (window.Clipboard is { } clipboard)
            await clipboard.SetTextAsync(text);
    }

    public Task OpenFolderAsync(string path) => window.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(path));

    /// <summary>
    /// new Uri throws UriFormatException for text that is not a valid absolute address.
    /// </summary>
    public Task OpenUrlAsync(string url) => window.Launcher.LaunchUriAsync(new Uri(url));

    /// <summary>Files only: a dropped folder is passed over.</summary>
    public static async Task<IReadOnlyList<(string Name, byte[] Data)>> ReadAllAsync(IEnumerable<IStorageItem> items)
    {
        var files = new List<(string, byte[])>();
        // Each file is read whole into memory and listed under its name rather than its full path,
        // in the order given.
        foreach (var file in items.OfType<IStorageFile>())
        {
            await using var stream = await file.OpenReadAsync();
            var data = new MemoryStream();
            await stream.CopyToAsync(data);
            files.Add((file.Name, data.ToArray()));
        }

        return files;
    }
}

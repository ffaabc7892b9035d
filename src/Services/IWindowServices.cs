/*
 * Declares an asynchronous contract whose members are all awaited; only the two file members
 * report a result, a list of files or a saved flag, while the others complete with no value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZebraEmulator.App.Services;

/// <summary>
/// Encapsulates OS/window capabilities (file picker, save dialog, clipboard, folder and URL opening) so that the
/// ViewModel remains platform-independent and unit-testable with a fake implementation.
/// </summary>
public interface IWindowServices
{
    /// <summary>Prompts for one or more ZPL files; returns each one's name/path and raw bytes. Empty when cancelled.</summary>
    Task<IReadOnlyList<(string Path, byte[] Bytes)>> PickZplFilesAsync();

    /// <summary>Prompts for a destination and writes <paramref name="data"/>. Returns false when cancelled.</summary>
    Task<bool> SaveFileAsync(string suggestedName, string extension, string typeName, byte[] data);

    /// <summary>
    /// Returns no success flag, unlike the save member.
    /// </summary>
    Task CopyTextAsync(string text);

    /// <summary>
    /// Takes a path string rather than file bytes.
    /// </summary>
    Task OpenFolderAsync(string path);

    /// <summary>
    /// Nothing in the signature reports whether the link opened.
    /// </summary>
    Task OpenUrlAsync(string url);
}

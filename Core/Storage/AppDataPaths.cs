/*
 * Where the program keeps its data: the user's application-data folder, or the folder that the
 * environment variable ZEBRA_EMULATOR_DATA names, so that runs and tests keep theirs apart.
 */
namespace ZebraEmulator.Core.Storage;

public sealed class AppDataPaths
{
    public AppDataPaths(string? root = null)
    {
        Root = root
            ?? Environment.GetEnvironmentVariable("ZEBRA_EMULATOR_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZebraEmulator");
    }

    public string Root { get; }

    public string JobsDirectory => Path.Combine(Root, "jobs");
}

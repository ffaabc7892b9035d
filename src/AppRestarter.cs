/*
 * Starts the program again with the same arguments and ends this one, so that a new language
 * takes effect everywhere.
 */
using System.Diagnostics;

namespace ZebraEmulator.App;

public static class AppRestarter
{
    public static void Restart()
    {
        var start = new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false };
        // Started as "dotnet ZebraEmulator.dll", the host needs the program's file again.
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
            start.ArgumentList.Add(typeof(AppRestarter).Assembly.Location);
        foreach (var argument in Environment.GetCommandLineArgs().Skip(1))
            start.ArgumentList.Add(argument);
        Process.Start(start);
        Environment.Exit(0);
    }
}

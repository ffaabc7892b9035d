/*
 * STAND-IN start: dotnet run --project stubs -- [port] [manifest.json]
 * Serves the online renderer stand-in and, when a manifest file is given, the update manifest.
 */
using ZebraEmulator.Stubs;

var port = args.Length > 0 ? int.Parse(args[0]) : 8089;
using var server = new StubServer(port, args.Length > 1 ? Path.GetFullPath(args[1]) : null);
server.Start();
Console.WriteLine($"Stand-in listening on {server.BaseUrl} (renderer: v1/printers/..., manifest: any GET)");
await Task.Delay(Timeout.Infinite);

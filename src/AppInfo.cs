/*
 * The program's version and the addresses it opens. The update manifest's address can be moved by
 * the environment variable ZEBRA_EMULATOR_UPDATE_URL, so that runs here use the stand-in in stubs/.
 */
using System.Reflection;

namespace ZebraEmulator.App;

public static class AppInfo
{
    /// <summary>The assembly's version as major.minor.build, for comparing with the manifest's.</summary>
    public static string Version { get; } = (Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0)).ToString(3);

    public static string VersionText => "v" + Version;

    public static string UpdateManifestUrl { get; } =
        Environment.GetEnvironmentVariable("ZEBRA_EMULATOR_UPDATE_URL") ?? "https://zebra-emulator.invalid/update.json";

    public static string TermsPage => "https://zebra-emulator.invalid/terms";

    /// <summary>The manifest's download address, where only a web address is opened.</summary>
    public static string DownloadPage(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
            ? uri.ToString()
            : "https://zebra-emulator.invalid/download";
}

/*
 * Asks the update manifest host whether a newer version exists. The manifest is a JSON object with
 * the newest version and the address of its download.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace ZebraEmulator.Core.Updates;

public sealed record UpdateManifest(string Version, string Url);

public enum UpdateStatus
{
    Available,
    UpToDate,
    Failed
}

public sealed record UpdateCheckResult(UpdateStatus Status, UpdateManifest? Manifest = null, string? Error = null);

public sealed class UpdateChecker(HttpClient http, string url)
{
    /// <summary>
    /// Web defaults match property names without regard to case, so the manifest's "version" and
    /// "url" bind to Version and Url.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<UpdateCheckResult> CheckAsync(string currentVersion)
    {
        try
        {
            var manifest = await http.GetFromJsonAsync<UpdateManifest>(url, Json);
            // A null body, a version that System.Version cannot parse, or a blank Url counts as
            // Failed, not as up to date.
            if (manifest is null || !Version.TryParse(manifest.Version, out var newest) || string.IsNullOrWhiteSpace(manifest.Url))
                return new UpdateCheckResult(UpdateStatus.Failed, Error: "invalid manifest");

            // Versions compare part by part, so "1.10" is newer than "1.9"; an equal or older
            // manifest gives UpToDate. currentVersion must parse as a Version.
            return newest > Version.Parse(currentVersion)
                ? new UpdateCheckResult(UpdateStatus.Available, manifest)
                : new UpdateCheckResult(UpdateStatus.UpToDate, manifest);
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException)
        {
            // Network errors, timeouts, malformed JSON and a non-JSON content type all end here as
            // Failed.
            return new UpdateCheckResult(UpdateStatus.Failed, Error: error.Message);
        }
    }
}

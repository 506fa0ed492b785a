using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BridaTec.App;

public sealed record AvailableUpdate(Version Version, string VersionText, string DownloadUrl, string Notes);

public static class UpdateChecker
{
    private const string ManifestUrl = "https://downloads.example/updates/latest.json";
    private const string RegistryPath = @"Software\BridaTec\Updates";
    private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(24);
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(7) };

    public static async Task<AvailableUpdate?> CheckAsync()
    {
        if (!ShouldCheckNow()) return null;
        // The attempt is recorded before the request, so a timeout or failed download still defers
        // the next check by 24 hours.
        RecordCheckAttempt();

        try
        {
            using var response = await Client.GetAsync(ManifestUrl);
            if (!response.IsSuccessStatusCode) return null;

            await using var stream = await response.Content.ReadAsStreamAsync();
            var manifest = await JsonSerializer.DeserializeAsync<UpdateManifest>(stream);
            // A JSON `null` body deserializes to null, and a version string that is not numeric is
            // rejected.
            if (manifest is null || !Version.TryParse(manifest.Version, out var latest)) return null;
            if (!TryValidateDownloadUrl(manifest.DownloadUrl, out var downloadUrl)) return null;

            // An assembly without a version is treated as 0.0, so any parseable manifest version
            // counts as newer.
            var current = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0);
            return latest > current
                ? new AvailableUpdate(
                    latest,
                    manifest.Version,
                    downloadUrl,
                    string.IsNullOrWhiteSpace(manifest.Notes)
                        ? "A newer BridaTec release is ready to install."
                        : manifest.Notes.Trim())
                : null;
        }
        catch
        {
            // Any failure, including the 7-second timeout or malformed JSON, is treated as no
            // update available.
            return null;
        }
    }

    private static bool ShouldCheckNow()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath);
            // A missing key, a missing value or an unparseable timestamp all count as never
            // checked, so the check runs.
            return !DateTimeOffset.TryParse(key?.GetValue("LastCheckUtc")?.ToString(), out var lastCheck) ||
                   DateTimeOffset.UtcNow - lastCheck.ToUniversalTime() >= CheckInterval;
        }
        catch
        {
            // If the registry cannot be read, the check runs anyway.
            return true;
        }
    }

    private static void RecordCheckAttempt()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
            key?.SetValue("LastCheckUtc", DateTimeOffset.UtcNow.ToString("O"));
        }
        catch
        {
            // The startup check is opportunistic and must never interrupt the user.
        }
    }

    private static bool TryValidateDownloadUrl(string? value, out string validated)
    {
        validated = "";
        // Only HTTPS links on the two listed hosts whose path ends in the setup executable are
        // accepted.
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) ||
            uri.Scheme != Uri.UriSchemeHttps ||
            (!string.Equals(uri.Host, "downloads.example", StringComparison.OrdinalIgnoreCase) &&
             !string.Equals(uri.Host, "www.downloads.example", StringComparison.OrdinalIgnoreCase)) ||
            !uri.AbsolutePath.EndsWith("BridaTecSetup.exe", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The normalized absolute form is what gets passed on and later opened.
        validated = uri.AbsoluteUri;
        return true;
    }

    private sealed class UpdateManifest
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = "";

        [JsonPropertyName("downloadUrl")]
        public string DownloadUrl { get; set; } = "";

        [JsonPropertyName("notes")]
        public string Notes { get; set; } = "";
    }
}

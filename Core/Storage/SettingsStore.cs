/*
 * Reads and writes the settings as settings.json in the data folder. A missing file gives the
 * defaults; a broken one gives the defaults too, and LoadError says why.
 */
using System.Text.Json;
using ZebraEmulator.Core.Localization;

namespace ZebraEmulator.Core.Storage;

public sealed class SettingsStore(AppDataPaths paths)
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

    private string FilePath => Path.Combine(paths.Root, "settings.json");

    public string? LoadError { get; private set; }

    public AppSettings Load()
    {
        LoadError = null;
        if (!File.Exists(FilePath))
            return new AppSettings();

        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), Json) ?? new AppSettings();
        }
        catch (Exception error) when (error is JsonException or IOException or UnauthorizedAccessException)
        {
            LoadError = Text.T("Configurações inválidas, usando os padrões", "Invalid settings, using the defaults", "Configuración no válida, se usan los valores predeterminados") + $" ({FilePath}): {error.Message}";
            return new AppSettings();
        }
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(paths.Root);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(settings, Json));
    }
}

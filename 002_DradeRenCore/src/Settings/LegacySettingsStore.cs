namespace DradeRen.Core.Settings;

/// <summary>
/// Reads the older build's robot settings file and never writes it. The file holds one
/// "Key=Value" line per setting (for example "Automation.WorkMode=LINE"); blank lines and lines
/// starting with "#" are skipped, and a value may itself contain "=". The store adds
/// Settings.Status, Settings.FilePath, Settings.RootPath and Settings.FileExists itself.
/// </summary>
public sealed class LegacySettingsStore : ISettingsStore
{
    /// <summary>
    /// Without a path the store reads this file beside the application.
    /// </summary>
    private const string DefaultFileName = "LegacySettings.ini";

    private readonly string settingsFilePath;

    public LegacySettingsStore(string? settingsFilePath = null)
    {
        this.settingsFilePath = string.IsNullOrWhiteSpace(settingsFilePath)
            ? Path.Combine(AppContext.BaseDirectory, DefaultFileName)
            : Path.GetFullPath(settingsFilePath);
    }

    /// <summary>
    /// A missing or unreadable file gives a failed result with a message; it does not throw.
    /// </summary>
    public SettingsLoadResult Load(string profileName)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        if (!File.Exists(settingsFilePath))
        {
            AddFileValues(values, "Missing", fileExists: false);
            return new SettingsLoadResult(
                false,
                profileName,
                values,
                "Legacy settings file was not found: " + settingsFilePath);
        }

        string[] lines;
        try
        {
            lines = File.ReadAllLines(settingsFilePath);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            AddFileValues(values, "Unreadable", fileExists: true);
            return new SettingsLoadResult(
                false,
                profileName,
                values,
                "Unable to read legacy settings file: " + exception.Message);
        }

        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            int separator = trimmed.IndexOf('=');
            if (trimmed.Length == 0 || trimmed.StartsWith('#') || separator <= 0)
            {
                continue;
            }

            values[trimmed[..separator].Trim()] = trimmed[(separator + 1)..].Trim();
        }

        // Set after the file's own lines, so the file cannot claim another path or status.
        AddFileValues(values, "Loaded", fileExists: true);
        return new SettingsLoadResult(
            true,
            profileName,
            values,
            "Legacy settings loaded read-only from " + settingsFilePath + ".");
    }

    /// <summary>
    /// Always refused: the legacy file stays as the older build wrote it.
    /// </summary>
    public SettingsSaveResult Save(string profileName, IReadOnlyDictionary<string, string> values)
    {
        return new SettingsSaveResult(
            false,
            profileName,
            "Legacy settings are read-only; nothing was written to " + settingsFilePath + ".");
    }

    private void AddFileValues(Dictionary<string, string> values, string status, bool fileExists)
    {
        values["Settings.Status"] = status;
        values["Settings.FilePath"] = settingsFilePath;
        values["Settings.RootPath"] = Path.GetDirectoryName(settingsFilePath) ?? string.Empty;
        values["Settings.FileExists"] = fileExists ? bool.TrueString : bool.FalseString;
    }
}

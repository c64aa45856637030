namespace DradeRen.Core.Settings;

/// <summary>
/// Describes the result of attempting to save settings.
/// </summary>
public sealed class SettingsSaveResult
{
    public SettingsSaveResult(bool isSuccess, string profileName, string message)
    {
        IsSuccess = isSuccess;
        // Falls back to "default" the same way as the load result.
        ProfileName = string.IsNullOrWhiteSpace(profileName) ? "default" : profileName;
        Message = message ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public string ProfileName { get; }

    public string Message { get; }
}

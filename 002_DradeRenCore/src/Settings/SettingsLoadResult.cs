/*
 * Carries the outcome of reading settings: a success flag, the profile name, the key-value pairs
 * that were read, and a message. A blank profile name becomes "default" and a null message becomes
 * empty, while the values dictionary is stored as given.
 */
namespace DradeRen.Core.Settings;

/// <summary>
/// Contains values read from the current settings source.
/// </summary>
public sealed class SettingsLoadResult
{
    public SettingsLoadResult(
        bool isSuccess,
        string profileName,
        IReadOnlyDictionary<string, string> values,
        string message)
    {
        IsSuccess = isSuccess;
        ProfileName = string.IsNullOrWhiteSpace(profileName) ? "default" : profileName;
        Values = values;
        Message = message ?? string.Empty;
    }

    public bool IsSuccess { get; }

    public string ProfileName { get; }

    public IReadOnlyDictionary<string, string> Values { get; }

    public string Message { get; }
}

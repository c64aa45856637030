/*
 * Turns a settings load result and a save attempt result into a RobotSettingsReadinessEvidence
 * record. Readiness needs three conditions, checked in order: the load succeeded, the loaded
 * values hold the required summary keys, and the save attempt failed with a message mentioning
 * read-only. The first unmet condition becomes the stop reason. When all are met, the stop reason
 * is empty and the evidence is ready. The evidence id comes from a SHA-256 hash of the outcome and
 * key values, so the same inputs always give the same id.
 */
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Settings;

/// <summary>
/// Builds read-only robot settings readiness evidence.
/// </summary>
public sealed class RobotSettingsReadinessEvidenceService : IRobotSettingsReadinessEvidenceService
{
    /// <summary>
    /// Throws ArgumentNullException when either argument is null; every other outcome is reported
    /// through the returned evidence.
    /// </summary>
    public RobotSettingsReadinessEvidence Build(SettingsLoadResult loadResult, SettingsSaveResult saveResult)
    {
        if (loadResult is null)
        {
            throw new ArgumentNullException(nameof(loadResult));
        }

        if (saveResult is null)
        {
            throw new ArgumentNullException(nameof(saveResult));
        }

        IReadOnlyDictionary<string, string> values = loadResult.Values;
        // Every listed key must hold non-blank text, except Line.CategoryList, which only has to
        // be present and may be empty.
        bool hasRequiredSummaryFields = HasValue(values, "Settings.Status")
            && HasValue(values, "Settings.FilePath")
            && HasValue(values, "Automation.WorkMode")
            && HasValue(values, "Automation.SelectedScreenList")
            && HasValue(values, "Input.MouseAction")
            && values.ContainsKey("Line.CategoryList")
            && HasValue(values, "Screen.ProfileSummary");
        // Readiness expects the save to have been refused: a failed save whose message contains
        // "read-only" in any letter case. A successful save, or a failure for some other reason,
        // leaves this false.
        bool isReadOnlySaveBlocked = !saveResult.IsSuccess
            && saveResult.Message.IndexOf("read-only", StringComparison.OrdinalIgnoreCase) >= 0;

        string stopReason = GetStopReason(
            loadResult,
            hasRequiredSummaryFields,
            isReadOnlySaveBlocked);
        bool isReady = string.IsNullOrWhiteSpace(stopReason);
        string message = isReady
            ? "Robot settings read-only readiness evidence passed."
            : "Robot settings read-only readiness evidence is blocked: " + stopReason + ".";
        // The hash input covers the outcome and the summary values, but not Settings.FilePath or
        // the two messages, so those can change without changing the id.
        string evidenceId = CreateEvidenceId(new object[]
        {
            isReady,
            stopReason,
            loadResult.ProfileName ?? string.Empty,
            GetValue(values, "Settings.Status"),
            GetValue(values, "Automation.WorkMode"),
            GetValue(values, "Automation.SelectedScreenList"),
            GetValue(values, "Input.MouseAction"),
            GetValue(values, "Line.CategoryList"),
            GetValue(values, "Screen.ProfileSummary"),
            isReadOnlySaveBlocked
        });

        return new RobotSettingsReadinessEvidence(
            isReady,
            hasRequiredSummaryFields,
            isReadOnlySaveBlocked,
            loadResult.ProfileName,
            GetValue(values, "Settings.Status"),
            GetValue(values, "Settings.FilePath"),
            GetValue(values, "Automation.WorkMode"),
            GetValue(values, "Automation.SelectedScreenList"),
            GetValue(values, "Input.MouseAction"),
            GetValue(values, "Line.CategoryList"),
            GetValue(values, "Screen.ProfileSummary"),
            loadResult.Message,
            saveResult.Message,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// A load failure is reported before missing fields, and missing fields before an unblocked
    /// save. For example, a failed load with incomplete fields reports robot-settings-load-failed.
    /// </summary>
    private static string GetStopReason(
        SettingsLoadResult loadResult,
        bool hasRequiredSummaryFields,
        bool isReadOnlySaveBlocked)
    {
        if (!loadResult.IsSuccess)
        {
            return "robot-settings-load-failed";
        }

        if (!hasRequiredSummaryFields)
        {
            return "robot-settings-summary-incomplete";
        }

        if (!isReadOnlySaveBlocked)
        {
            return "robot-settings-save-not-blocked";
        }

        return string.Empty;
    }

    /// <summary>
    /// A key that is present but holds a null or whitespace value counts as missing.
    /// </summary>
    private static bool HasValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value)
            && !string.IsNullOrWhiteSpace(value);
    }

    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value) ? value : string.Empty;
    }

    private static string CreateEvidenceId(params object[] parts)
    {
        // Parts are joined with "|" using invariant formatting, so true becomes "True" whatever
        // the current culture is.
        string joined = string.Join("|", parts.Select(part =>
            Convert.ToString(part, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty));
        byte[] bytes = Encoding.UTF8.GetBytes(joined);
        using SHA256 sha = SHA256.Create();
        byte[] hash = sha.ComputeHash(bytes);

        var builder = new StringBuilder("robot-settings-readiness-");
        // Only the first 8 of the 32 hash bytes are used, which gives 16 lowercase hex characters
        // after the prefix.
        for (int index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }
}

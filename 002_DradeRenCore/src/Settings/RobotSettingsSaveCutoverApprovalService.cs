/*
 * Decides whether a robot settings save cutover may be approved by diffing loaded settings against
 * proposed values and checking a fixed chain of conditions. Evaluate derives every flag, and
 * ResolveStopReason returns the code for the first condition that fails; an empty code means
 * approval. Whatever the outcome, the result marks the WinUI save command as not executable and a
 * future production-write switch as required. The evidence id is a truncated SHA-256 of the
 * decision, paths, flags and changes, so identical inputs always yield the same id. No file is
 * read or written here; paths are only composed from loaded values.
 */
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Settings;

/// <summary>
/// Evaluates explicit approval requirements for robot settings local-write cutover.
/// Approval still does not execute a write because the WinUI command remains read-only.
/// </summary>
public sealed class RobotSettingsSaveCutoverApprovalService : IRobotSettingsSaveCutoverApprovalService
{
    /// <summary>
    /// Matched with ordinal comparison, so case, spacing and punctuation must be exact.
    /// </summary>
    public const string ManualConfirmationPhrase = "APPROVE ROBOT SETTINGS SAVE CUTOVER";

    private const string EvidenceIdPrefix = "robot-settings-save-cutover-";

    /// <summary>
    /// Lookups ignore case. A proposed change to any key outside this set counts as unsupported and
    /// blocks approval.
    /// </summary>
    private static readonly HashSet<string> AllowedWritableKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "Automation.WorkModeCode",
        "Automation.SelectedScreenList",
        "Automation.SearchDelaySeconds",
        "Automation.AfterActionWaitSeconds",
        "Automation.RunTargetCount",
        "Input.MouseActionTypeCode",
        "Line.CategoryList",
        "Line.AutoLaunchEnabled",
        "Line.AppPath",
        "Line.LaunchWaitSeconds",
        "Line.TextSendSettleMilliseconds",
        "Line.NextTargetSettleMilliseconds"
    };

    public RobotSettingsSaveCutoverApprovalEvidence Evaluate(RobotSettingsSaveCutoverApprovalRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        RobotSettingsReadinessEvidence? readinessEvidence = request.ReadinessEvidence;
        SettingsLoadResult? loadResult = request.LoadResult;
        // When there is no load result or it has no values, an empty dictionary is used, so every
        // proposed key is compared against an empty current value.
        IReadOnlyDictionary<string, string> currentValues = loadResult?.Values
            ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        IReadOnlyList<RobotSettingsSaveChange> changes = BuildChanges(currentValues, request.ProposedValues);
        string readinessEvidenceId = readinessEvidence?.EvidenceId ?? string.Empty;

        // Readiness requires all three: the evidence is ready, its read-only save is blocked, and
        // it has a non-blank evidence id.
        bool readinessPassed = readinessEvidence?.IsReady == true
            && readinessEvidence.IsReadOnlySaveBlocked
            && HasText(readinessEvidenceId);
        bool loadPassed = loadResult?.IsSuccess ?? false;
        string settingsFilePath = GetValue(currentValues, "Settings.FilePath");
        // Only a value equal to "True" ignoring case passes; a missing key reads as empty and
        // fails.
        bool settingsFileExists = string.Equals(
            GetValue(currentValues, "Settings.FileExists"),
            bool.TrueString,
            StringComparison.OrdinalIgnoreCase);
        // The backup path is the settings path plus ".bak." and the request timestamp as
        // yyyyMMdd-HHmmss in invariant culture. It stays empty when there is no settings path,
        // which later makes backupPlanReady false.
        string backupPath = HasText(settingsFilePath)
            ? settingsFilePath + ".bak." + request.Timestamp.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture)
            : string.Empty;
        // The rollback preview points at the settings file itself, or is empty when no path was
        // loaded.
        string rollbackPreviewPath = HasText(settingsFilePath)
            ? settingsFilePath
            : string.Empty;
        int changeCount = changes.Count;
        int allowedChangeCount = changes.Count(change => change.IsAllowed);
        int unsupportedChangeCount = changes.Count(change => !change.IsAllowed);
        bool hasChanges = changeCount > 0;
        bool diffVisible = request.DiffVisible;
        // The evidence-ids, backup and rollback flags each need both the operator-facing flag in
        // the request and non-blank data behind it.
        bool evidenceIdsVisible = request.EvidenceIdsVisible && HasText(readinessEvidenceId);
        bool backupPlanReady = request.BackupPreviewVisible && HasText(backupPath);
        bool rollbackPlanReady = request.RollbackPreviewVisible && HasText(rollbackPreviewPath);
        bool manualConfirmationMatches = string.Equals(
            request.ManualConfirmation,
            ManualConfirmationPhrase,
            StringComparison.Ordinal);

        string stopReason = ResolveStopReason(
            readinessEvidence,
            readinessPassed,
            loadResult,
            loadPassed,
            settingsFileExists,
            hasChanges,
            unsupportedChangeCount,
            diffVisible,
            evidenceIdsVisible,
            backupPlanReady,
            rollbackPlanReady,
            manualConfirmationMatches,
            request.OperatorConfirmed);
        // Approval depends only on the stop reason being blank; every blocking path returns a
        // non-empty code.
        bool canApproveCutover = string.IsNullOrWhiteSpace(stopReason);
        string evidenceId = CreateEvidenceId(
            canApproveCutover,
            stopReason,
            readinessEvidenceId,
            settingsFilePath,
            backupPath,
            rollbackPreviewPath,
            changes,
            readinessPassed,
            loadPassed,
            settingsFileExists,
            diffVisible,
            evidenceIdsVisible,
            backupPlanReady,
            rollbackPlanReady,
            manualConfirmationMatches,
            request.OperatorConfirmed);
        string message = canApproveCutover
            ? "Robot settings save cutover evidence is complete. WinUI settings save still requires a future explicit production-write switch."
            : "Robot settings save cutover is blocked: " + stopReason + ".";

        return new RobotSettingsSaveCutoverApprovalEvidence(
            canApproveCutover,
            winUiSaveCommandCanExecute: false,
            requiresFutureProductionWriteSwitch: true,
            message,
            readinessEvidenceId,
            settingsFilePath,
            backupPath,
            rollbackPreviewPath,
            changeCount,
            allowedChangeCount,
            unsupportedChangeCount,
            readinessPassed,
            loadPassed,
            settingsFileExists,
            hasChanges,
            diffVisible,
            evidenceIdsVisible,
            backupPlanReady,
            rollbackPlanReady,
            manualConfirmationMatches,
            request.OperatorConfirmed,
            changes,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Records one change per proposed key whose value differs from the current one, in
    /// case-insensitive key order. A missing current key or a null proposed value reads as empty.
    /// </summary>
    private static IReadOnlyList<RobotSettingsSaveChange> BuildChanges(
        IReadOnlyDictionary<string, string> currentValues,
        IReadOnlyDictionary<string, string> proposedValues)
    {
        var changes = new List<RobotSettingsSaveChange>();
        foreach (string key in proposedValues.Keys.OrderBy(key => key, StringComparer.OrdinalIgnoreCase))
        {
            string current = GetValue(currentValues, key);
            string proposed = proposedValues.TryGetValue(key, out string? value) ? value ?? string.Empty : string.Empty;
            // Unchanged values are dropped using an ordinal comparison. For example, current "3"
            // and proposed "3" is skipped, while "3" against "03", or "true" against "True", is
            // kept as a change.
            if (string.Equals(current, proposed, StringComparison.Ordinal))
            {
                continue;
            }

            changes.Add(new RobotSettingsSaveChange(key, current, proposed, AllowedWritableKeys.Contains(key)));
        }

        return changes;
    }

    /// <summary>
    /// The order of these checks decides which reason is reported when several conditions fail. For
    /// example, missing readiness evidence gives the readiness-missing code even if the load also
    /// failed and no confirmation was typed.
    /// </summary>
    private static string ResolveStopReason(
        RobotSettingsReadinessEvidence? readinessEvidence,
        bool readinessPassed,
        SettingsLoadResult? loadResult,
        bool loadPassed,
        bool settingsFileExists,
        bool hasChanges,
        int unsupportedChangeCount,
        bool diffVisible,
        bool evidenceIdsVisible,
        bool backupPlanReady,
        bool rollbackPlanReady,
        bool manualConfirmationMatches,
        bool operatorConfirmed)
    {
        // Null is checked before readinessPassed, which is also false for null, so missing
        // evidence gets its own code instead of the blocked one.
        if (readinessEvidence is null)
        {
            return "robot-settings-save-cutover-readiness-missing";
        }

        if (!readinessPassed)
        {
            return "robot-settings-save-cutover-readiness-blocked";
        }

        if (loadResult is null)
        {
            return "robot-settings-save-cutover-load-missing";
        }

        if (!loadPassed)
        {
            return "robot-settings-save-cutover-load-failed";
        }

        if (!settingsFileExists)
        {
            return "robot-settings-save-cutover-file-missing";
        }

        if (!hasChanges)
        {
            return "robot-settings-save-cutover-no-changes";
        }

        if (unsupportedChangeCount > 0)
        {
            return "robot-settings-save-cutover-unsupported-changes";
        }

        if (!diffVisible)
        {
            return "robot-settings-save-cutover-diff-hidden";
        }

        if (!evidenceIdsVisible)
        {
            return "robot-settings-save-cutover-evidence-ids-hidden";
        }

        if (!backupPlanReady)
        {
            return "robot-settings-save-cutover-backup-preview-missing";
        }

        if (!rollbackPlanReady)
        {
            return "robot-settings-save-cutover-rollback-preview-missing";
        }

        if (!manualConfirmationMatches)
        {
            return "robot-settings-save-cutover-confirmation-mismatch";
        }

        if (!operatorConfirmed)
        {
            return "robot-settings-save-cutover-operator-confirmation-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// Treats a missing key and a null value alike as an empty string, so callers never handle
    /// null.
    /// </summary>
    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value) ? value ?? string.Empty : string.Empty;
    }

    private static bool HasText(string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// The id is deterministic: the decision, stop reason, paths and flags are joined with "|",
    /// followed by one key=current=&gt;proposed:allowed entry per change. The result is hashed with
    /// SHA-256 over UTF-8.
    /// </summary>
    private static string CreateEvidenceId(
        bool canApproveCutover,
        string stopReason,
        string readinessEvidenceId,
        string settingsFilePath,
        string backupPath,
        string rollbackPreviewPath,
        IReadOnlyList<RobotSettingsSaveChange> changes,
        bool readinessPassed,
        bool loadPassed,
        bool settingsFileExists,
        bool diffVisible,
        bool evidenceIdsVisible,
        bool backupPlanReady,
        bool rollbackPlanReady,
        bool manualConfirmationMatches,
        bool operatorConfirmed)
    {
        var parts = new List<string>
        {
            canApproveCutover ? "approved" : "blocked",
            stopReason ?? string.Empty,
            readinessEvidenceId ?? string.Empty,
            settingsFilePath ?? string.Empty,
            backupPath ?? string.Empty,
            rollbackPreviewPath ?? string.Empty,
            FormatBool(readinessPassed),
            FormatBool(loadPassed),
            FormatBool(settingsFileExists),
            FormatBool(diffVisible),
            FormatBool(evidenceIdsVisible),
            FormatBool(backupPlanReady),
            FormatBool(rollbackPlanReady),
            FormatBool(manualConfirmationMatches),
            FormatBool(operatorConfirmed)
        };

        // Sorting here keeps the id independent of the order of the changes list that was passed
        // in.
        foreach (RobotSettingsSaveChange change in changes.OrderBy(change => change.Key, StringComparer.OrdinalIgnoreCase))
        {
            parts.Add(change.Key + "=" + change.CurrentValue + "=>" + change.ProposedValue + ":" + FormatBool(change.IsAllowed));
        }

        string joinedParts = string.Join("|", parts);
        using SHA256 sha256 = SHA256.Create();
        byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(joinedParts));
        // 32 hash bytes become 64 lowercase hex characters once the dashes are removed.
        string hash = BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLowerInvariant();
        // Only the first 16 hex characters, which are the first 8 hash bytes, follow the prefix.
        return EvidenceIdPrefix + hash[..16];
    }

    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

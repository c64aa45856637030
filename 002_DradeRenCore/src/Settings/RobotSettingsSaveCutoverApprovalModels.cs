/*
 * Holds the data passed into and out of the robot settings save cutover approval check. The
 * request carries the readiness evidence, the load result and the proposed key-value pairs. It
 * also carries flags telling what a UI showed and what the operator confirmed. The approval
 * evidence records each sub-check's result, the list of changes and the final decision.
 * RobotSettingsSaveChange describes one key whose proposed value differs from its current value.
 * All three types expose only get-only properties.
 */
namespace DradeRen.Core.Settings;

/// <summary>
/// Request used by WinUI or tests before any robot settings save cutover can be approved.
/// </summary>
public sealed class RobotSettingsSaveCutoverApprovalRequest
{
    /// <summary>
    /// readinessEvidence and loadResult may be null; the approval service reports a missing one as
    /// its stop reason instead of throwing.
    /// </summary>
    public RobotSettingsSaveCutoverApprovalRequest(
        RobotSettingsReadinessEvidence readinessEvidence,
        SettingsLoadResult loadResult,
        IReadOnlyDictionary<string, string> proposedValues,
        DateTimeOffset timestamp,
        string manualConfirmation,
        bool diffVisible,
        bool evidenceIdsVisible,
        bool backupPreviewVisible,
        bool rollbackPreviewVisible,
        bool operatorConfirmed)
    {
        ReadinessEvidence = readinessEvidence;
        LoadResult = loadResult;
        // Proposed values are copied into a new dictionary, so later edits to the caller's
        // dictionary do not change this request.
        ProposedValues = CopyProposedValues(proposedValues);
        Timestamp = timestamp;
        // A null confirmation becomes empty, which never matches the non-empty required phrase.
        ManualConfirmation = manualConfirmation ?? string.Empty;
        DiffVisible = diffVisible;
        EvidenceIdsVisible = evidenceIdsVisible;
        BackupPreviewVisible = backupPreviewVisible;
        RollbackPreviewVisible = rollbackPreviewVisible;
        OperatorConfirmed = operatorConfirmed;
    }

    public RobotSettingsReadinessEvidence? ReadinessEvidence { get; }

    public SettingsLoadResult? LoadResult { get; }

    public IReadOnlyDictionary<string, string> ProposedValues { get; }

    public DateTimeOffset Timestamp { get; }

    public string ManualConfirmation { get; }

    public bool DiffVisible { get; }

    public bool EvidenceIdsVisible { get; }

    public bool BackupPreviewVisible { get; }

    public bool RollbackPreviewVisible { get; }

    public bool OperatorConfirmed { get; }

    private static IReadOnlyDictionary<string, string> CopyProposedValues(IReadOnlyDictionary<string, string>? proposedValues)
    {
        // Keys are case-insensitive, so when the source has keys that differ only in case, the
        // last one enumerated wins. A null source gives an empty dictionary, which the service
        // treats as having no changes.
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (proposedValues is null)
        {
            return values;
        }

        foreach (KeyValuePair<string, string> pair in proposedValues)
        {
            values[pair.Key] = pair.Value;
        }

        return values;
    }
}

/// <summary>
/// One supported/unsupported candidate save change for explicit cutover approval UI.
/// </summary>
public sealed class RobotSettingsSaveChange
{
    /// <summary>
    /// isAllowed records whether the key is in the service's writable set. Unsupported changes are
    /// still kept so they can be shown.
    /// </summary>
    public RobotSettingsSaveChange(string key, string currentValue, string proposedValue, bool isAllowed)
    {
        Key = key ?? string.Empty;
        CurrentValue = currentValue ?? string.Empty;
        ProposedValue = proposedValue ?? string.Empty;
        IsAllowed = isAllowed;
    }

    public string Key { get; }

    public string CurrentValue { get; }

    public string ProposedValue { get; }

    public bool IsAllowed { get; }
}

/// <summary>
/// Evidence produced before the WinUI settings save command may become cutover-executable.
/// </summary>
public sealed class RobotSettingsSaveCutoverApprovalEvidence
{
    /// <summary>
    /// Null strings become empty and a null change list becomes an empty array, so consumers need
    /// no null checks.
    /// </summary>
    public RobotSettingsSaveCutoverApprovalEvidence(
        bool canApproveCutover,
        bool winUiSaveCommandCanExecute,
        bool requiresFutureProductionWriteSwitch,
        string message,
        string readinessEvidenceId,
        string settingsFilePath,
        string backupPath,
        string rollbackPreviewPath,
        int changeCount,
        int allowedChangeCount,
        int unsupportedChangeCount,
        bool readinessPassed,
        bool loadPassed,
        bool settingsFileExists,
        bool hasChanges,
        bool diffVisible,
        bool evidenceIdsVisible,
        bool backupPlanReady,
        bool rollbackPlanReady,
        bool manualConfirmationMatches,
        bool operatorConfirmed,
        IReadOnlyList<RobotSettingsSaveChange> changes,
        string evidenceId,
        string stopReason)
    {
        CanApproveCutover = canApproveCutover;
        WinUiSaveCommandCanExecute = winUiSaveCommandCanExecute;
        RequiresFutureProductionWriteSwitch = requiresFutureProductionWriteSwitch;
        Message = message ?? string.Empty;
        ReadinessEvidenceId = readinessEvidenceId ?? string.Empty;
        SettingsFilePath = settingsFilePath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        RollbackPreviewPath = rollbackPreviewPath ?? string.Empty;
        ChangeCount = changeCount;
        AllowedChangeCount = allowedChangeCount;
        UnsupportedChangeCount = unsupportedChangeCount;
        ReadinessPassed = readinessPassed;
        LoadPassed = loadPassed;
        SettingsFileExists = settingsFileExists;
        HasChanges = hasChanges;
        DiffVisible = diffVisible;
        EvidenceIdsVisible = evidenceIdsVisible;
        BackupPlanReady = backupPlanReady;
        RollbackPlanReady = rollbackPlanReady;
        ManualConfirmationMatches = manualConfirmationMatches;
        OperatorConfirmed = operatorConfirmed;
        Changes = changes ?? Array.Empty<RobotSettingsSaveChange>();
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanApproveCutover { get; }

    /// <summary>
    /// The approval service sets this to false even when CanApproveCutover is true.
    /// </summary>
    public bool WinUiSaveCommandCanExecute { get; }

    public bool RequiresFutureProductionWriteSwitch { get; }

    public string Message { get; }

    /// <summary>
    /// This is the id of the readiness evidence the request was based on. It differs from
    /// EvidenceId, which identifies this approval evidence.
    /// </summary>
    public string ReadinessEvidenceId { get; }

    public string SettingsFilePath { get; }

    public string BackupPath { get; }

    public string RollbackPreviewPath { get; }

    /// <summary>
    /// As the approval service computes them, ChangeCount equals AllowedChangeCount plus
    /// UnsupportedChangeCount.
    /// </summary>
    public int ChangeCount { get; }

    public int AllowedChangeCount { get; }

    public int UnsupportedChangeCount { get; }

    public bool ReadinessPassed { get; }

    public bool LoadPassed { get; }

    public bool SettingsFileExists { get; }

    public bool HasChanges { get; }

    public bool DiffVisible { get; }

    public bool EvidenceIdsVisible { get; }

    public bool BackupPlanReady { get; }

    public bool RollbackPlanReady { get; }

    public bool ManualConfirmationMatches { get; }

    public bool OperatorConfirmed { get; }

    public IReadOnlyList<RobotSettingsSaveChange> Changes { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

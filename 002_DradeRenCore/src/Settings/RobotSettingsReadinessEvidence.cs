namespace DradeRen.Core.Settings;

/// <summary>
/// Read-only robot settings readiness: the summary values seen at load time, whether a save was
/// refused as read-only, and the outcome with its evidence id and stop reason.
/// </summary>
public sealed class RobotSettingsReadinessEvidence
{
    public RobotSettingsReadinessEvidence(
        bool isReady,
        bool hasRequiredSummaryFields,
        bool isReadOnlySaveBlocked,
        string profileName,
        string settingsStatus,
        string settingsFilePath,
        string workMode,
        string selectedScreenList,
        string mouseAction,
        string lineCategoryList,
        string screenProfileSummary,
        string loadMessage,
        string saveBlockMessage,
        string message,
        string evidenceId,
        string stopReason)
    {
        IsReady = isReady;
        HasRequiredSummaryFields = hasRequiredSummaryFields;
        IsReadOnlySaveBlocked = isReadOnlySaveBlocked;
        ProfileName = profileName ?? string.Empty;
        SettingsStatus = settingsStatus ?? string.Empty;
        SettingsFilePath = settingsFilePath ?? string.Empty;
        WorkMode = workMode ?? string.Empty;
        SelectedScreenList = selectedScreenList ?? string.Empty;
        MouseAction = mouseAction ?? string.Empty;
        LineCategoryList = lineCategoryList ?? string.Empty;
        ScreenProfileSummary = screenProfileSummary ?? string.Empty;
        LoadMessage = loadMessage ?? string.Empty;
        SaveBlockMessage = saveBlockMessage ?? string.Empty;
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsReady { get; }

    public bool HasRequiredSummaryFields { get; }

    public bool IsReadOnlySaveBlocked { get; }

    public string ProfileName { get; }

    public string SettingsStatus { get; }

    public string SettingsFilePath { get; }

    public string WorkMode { get; }

    public string SelectedScreenList { get; }

    public string MouseAction { get; }

    public string LineCategoryList { get; }

    public string ScreenProfileSummary { get; }

    public string LoadMessage { get; }

    public string SaveBlockMessage { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/*
 * An immutable record of one evidence source: its key, label and directory, whether it loaded and
 * is ready, and its evidence ID, stop reason, message and detail.
 */
namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationOperatorMachineEvidenceStatusItem
{
    /// <summary>
    /// Null strings become empty, so consumers such as the file service never see null text.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatusItem(
        string key,
        string label,
        string directoryPath,
        bool loaded,
        bool ready,
        string evidenceId,
        string stopReason,
        string message,
        string detail)
    {
        Key = key ?? string.Empty;
        Label = label ?? string.Empty;
        DirectoryPath = directoryPath ?? string.Empty;
        Loaded = loaded;
        Ready = ready;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        Message = message ?? string.Empty;
        Detail = detail ?? string.Empty;
    }

    public string Key { get; }

    public string Label { get; }

    public string DirectoryPath { get; }

    public bool Loaded { get; }

    public bool Ready { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public string Message { get; }

    public string Detail { get; }

    /// <summary>
    /// True whenever Ready is false, regardless of Loaded.
    /// </summary>
    public bool NeedsReview => !Ready;
}

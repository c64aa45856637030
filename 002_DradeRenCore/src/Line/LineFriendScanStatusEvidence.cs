/*
 * Immutable record of a friend-scan status: the raw key/value pairs it came from, parsed counters,
 * file paths, and links to the friend-list evidence. Strings default to empty and counters are
 * clamped to zero, so readers never see null or negative values.
 */
namespace DradeRen.Core.Line;

public sealed class LineFriendScanStatusEvidence
{
    public LineFriendScanStatusEvidence(
        bool isSuccess,
        string message,
        IReadOnlyDictionary<string, string> values,
        bool isStatusFormat,
        int sourceLineCount,
        bool adopted,
        int scannedCategories,
        int completedCategories,
        int totalFriends,
        int duplicateFriends,
        int switchFailed,
        int stoppedBeforeEnd,
        int currentListFallback,
        string note,
        string listPath = "",
        string statusPath = "",
        string createdAt = "",
        string evidenceId = "",
        string sourcePath = "",
        string stopReason = "",
        string friendListEvidenceId = "")
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        // Values is copied into a new case-insensitive dictionary, so lookups ignore key case.
        // Input keys that differ only by case make ToDictionary throw ArgumentException.
        Values = (values ?? new Dictionary<string, string>()).ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
        IsStatusFormat = isStatusFormat;
        SourceLineCount = Math.Max(0, sourceLineCount);
        Adopted = adopted;
        // All seven counters are clamped the same way. A value of -3 is stored as 0.
        ScannedCategories = Math.Max(0, scannedCategories);
        CompletedCategories = Math.Max(0, completedCategories);
        TotalFriends = Math.Max(0, totalFriends);
        DuplicateFriends = Math.Max(0, duplicateFriends);
        SwitchFailed = Math.Max(0, switchFailed);
        StoppedBeforeEnd = Math.Max(0, stoppedBeforeEnd);
        CurrentListFallback = Math.Max(0, currentListFallback);
        Note = note ?? string.Empty;
        ListPath = listPath ?? string.Empty;
        StatusPath = statusPath ?? string.Empty;
        CreatedAt = createdAt ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        SourcePath = sourcePath ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        FriendListEvidenceId = friendListEvidenceId ?? string.Empty;
    }

    public bool IsSuccess { get; }
    public string Message { get; }
    public IReadOnlyDictionary<string, string> Values { get; }
    public bool IsStatusFormat { get; }
    public int SourceLineCount { get; }
    public bool Adopted { get; }
    public int ScannedCategories { get; }
    public int CompletedCategories { get; }
    public int TotalFriends { get; }
    public int DuplicateFriends { get; }
    public int SwitchFailed { get; }
    public int StoppedBeforeEnd { get; }
    public int CurrentListFallback { get; }
    public string Note { get; }
    public string ListPath { get; }
    public string StatusPath { get; }
    public string CreatedAt { get; }
    public string EvidenceId { get; }
    public string SourcePath { get; }
    public string StopReason { get; }
    public string FriendListEvidenceId { get; }
    /// <summary>
    /// True only when the scan succeeded and no stop reason was recorded. A successful result with
    /// stop reason "switch-failed" is therefore not a verified full capture.
    /// </summary>
    public bool IsVerifiedFullCapture => IsSuccess && string.IsNullOrWhiteSpace(StopReason);
}

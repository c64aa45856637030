/*
 * Decides whether a captured LINE friend list and its scan status together count as a verified
 * full capture, and records that decision. The service runs every check null-safely and takes the
 * first failing check, in a fixed order, as the stop reason. An empty stop reason means ready. A
 * short deterministic ID is derived by hashing the inputs and the check results, and the evidence
 * class holds the outcome immutably, with null strings stored as empty and negative counts clamped
 * to zero.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Line;

public sealed class LineFriendCaptureParityGateEvidence
{
    /// <summary>
    /// Stores the outcome as given, except that null strings become empty and every count is raised
    /// to at least zero, so -3 is stored as 0. Readiness is taken as passed in, not derived from
    /// the individual flags.
    /// </summary>
    public LineFriendCaptureParityGateEvidence(
        bool isReady,
        string message,
        string evidenceId,
        string stopReason,
        string friendListEvidenceId,
        string scanStatusEvidenceId,
        bool friendListReady,
        bool scanStatusReady,
        bool statusAdopted,
        bool categoryCompletionComplete,
        bool completionNotePresent,
        bool friendCountMatches,
        bool duplicateCountMatches,
        bool noSwitchFailures,
        bool noEarlyStop,
        bool noCurrentListFallback,
        bool verifiedFullCapture,
        int friendListCount,
        int scanStatusFriendCount,
        int friendListDuplicateCount,
        int scanStatusDuplicateCount,
        int scannedCategories,
        int completedCategories)
    {
        IsReady = isReady;
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        FriendListEvidenceId = friendListEvidenceId ?? string.Empty;
        ScanStatusEvidenceId = scanStatusEvidenceId ?? string.Empty;
        FriendListReady = friendListReady;
        ScanStatusReady = scanStatusReady;
        StatusAdopted = statusAdopted;
        CategoryCompletionComplete = categoryCompletionComplete;
        CompletionNotePresent = completionNotePresent;
        FriendCountMatches = friendCountMatches;
        DuplicateCountMatches = duplicateCountMatches;
        NoSwitchFailures = noSwitchFailures;
        NoEarlyStop = noEarlyStop;
        NoCurrentListFallback = noCurrentListFallback;
        VerifiedFullCapture = verifiedFullCapture;
        FriendListCount = Math.Max(0, friendListCount);
        ScanStatusFriendCount = Math.Max(0, scanStatusFriendCount);
        FriendListDuplicateCount = Math.Max(0, friendListDuplicateCount);
        ScanStatusDuplicateCount = Math.Max(0, scanStatusDuplicateCount);
        ScannedCategories = Math.Max(0, scannedCategories);
        CompletedCategories = Math.Max(0, completedCategories);
    }

    /// <summary>
    /// As set by Evaluate, true exactly when no check produced a stop reason.
    /// </summary>
    public bool IsReady { get; }

    public string Message { get; }

    /// <summary>
    /// Hash-derived ID from CreateEvidenceId. The file service writes it to the gate summary and
    /// reports it in its results.
    /// </summary>
    public string EvidenceId { get; }

    public string StopReason { get; }

    /// <summary>
    /// IDs of the two evidence objects the gate was computed from. The file service's save
    /// validation compares them ordinally with the evidence it receives.
    /// </summary>
    public string FriendListEvidenceId { get; }

    public string ScanStatusEvidenceId { get; }

    public bool FriendListReady { get; }

    public bool ScanStatusReady { get; }

    public bool StatusAdopted { get; }

    public bool CategoryCompletionComplete { get; }

    public bool CompletionNotePresent { get; }

    public bool FriendCountMatches { get; }

    public bool DuplicateCountMatches { get; }

    public bool NoSwitchFailures { get; }

    public bool NoEarlyStop { get; }

    public bool NoCurrentListFallback { get; }

    public bool VerifiedFullCapture { get; }

    /// <summary>
    /// Both sides of each count are kept so a mismatch can be shown side by side.
    /// </summary>
    public int FriendListCount { get; }

    public int ScanStatusFriendCount { get; }

    public int FriendListDuplicateCount { get; }

    public int ScanStatusDuplicateCount { get; }

    public int ScannedCategories { get; }

    public int CompletedCategories { get; }

    /// <summary>
    /// Alias for IsReady.
    /// </summary>
    public bool CanUseAsWinFormsCaptureOracle => IsReady;

    /// <summary>
    /// Constant true whatever the outcome, and written that way into the gate summary file.
    /// </summary>
    public bool WinUiRealInputMustRemainDisabled => true;
}

public sealed class LineFriendCaptureParityGateEvidenceService : ILineFriendCaptureParityGateEvidenceService
{
    /// <summary>
    /// Accepts null for either input. Every check below is null-safe, so missing evidence produces
    /// a blocked result with zero counts rather than an exception.
    /// </summary>
    public LineFriendCaptureParityGateEvidence Evaluate(LineFriendListEvidence friendListEvidence, LineFriendScanStatusEvidence scanStatusEvidence)
    {
        bool friendListReady = friendListEvidence?.IsSuccess == true;
        bool scanStatusReady = scanStatusEvidence?.IsSuccess == true;
        bool statusAdopted = scanStatusEvidence?.Adopted == true;
        // Requires at least one scanned category and every scanned category completed: 5 of 5
        // passes, while 4 of 5 and 0 of 0 both fail.
        bool categoryCompletionComplete = scanStatusEvidence is not null
            && scanStatusEvidence.ScannedCategories > 0
            && scanStatusEvidence.CompletedCategories == scanStatusEvidence.ScannedCategories;
        bool completionNotePresent = HasCompletionNote(scanStatusEvidence?.Note ?? string.Empty);
        bool friendCountMatches = friendListEvidence is not null && scanStatusEvidence is not null
            && scanStatusEvidence.TotalFriends == friendListEvidence.TotalCount;
        bool duplicateCountMatches = friendListEvidence is not null && scanStatusEvidence is not null
            && scanStatusEvidence.DuplicateFriends == friendListEvidence.DuplicateLineCount;
        bool noSwitchFailures = scanStatusEvidence is not null && scanStatusEvidence.SwitchFailed == 0;
        bool noEarlyStop = scanStatusEvidence is not null && scanStatusEvidence.StoppedBeforeEnd == 0;
        bool noCurrentListFallback = scanStatusEvidence is not null && scanStatusEvidence.CurrentListFallback == 0;
        bool verifiedFullCapture = scanStatusEvidence?.IsVerifiedFullCapture == true;
        // Links the pair: the status must name this list's evidence ID, compared ordinally, and a
        // blank list ID never matches.
        bool evidenceIdsMatch = friendListEvidence is not null && scanStatusEvidence is not null
            && !string.IsNullOrWhiteSpace(friendListEvidence.EvidenceId)
            && string.Equals(scanStatusEvidence.FriendListEvidenceId, friendListEvidence.EvidenceId, StringComparison.Ordinal);

        string stopReason = ResolveStopReason(
            friendListEvidence,
            scanStatusEvidence,
            friendListReady,
            scanStatusReady,
            evidenceIdsMatch,
            categoryCompletionComplete,
            completionNotePresent,
            friendCountMatches,
            duplicateCountMatches,
            noSwitchFailures,
            noEarlyStop,
            noCurrentListFallback,
            verifiedFullCapture);
        // Readiness comes only from the stop reason, so any check meant to block must be handled
        // in ResolveStopReason.
        bool ready = string.IsNullOrWhiteSpace(stopReason);
        var message = ready
            ? "LINE capture parity gate passed: WinForms scan evidence can be used as a read-only oracle. WinUI real input remains disabled."
            : "LINE capture parity gate blocked: " + stopReason + ".";
        // The ID covers the stop reason and the eleven check results in argument order, so
        // reordering or adding arguments changes every ID.
        var evidenceId = CreateEvidenceId(friendListEvidence, scanStatusEvidence, stopReason, friendListReady, scanStatusReady, evidenceIdsMatch, categoryCompletionComplete, completionNotePresent, friendCountMatches, duplicateCountMatches, noSwitchFailures, noEarlyStop, noCurrentListFallback, verifiedFullCapture);

        return new LineFriendCaptureParityGateEvidence(
            isReady: ready,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason,
            friendListEvidenceId: friendListEvidence?.EvidenceId ?? string.Empty,
            scanStatusEvidenceId: scanStatusEvidence?.EvidenceId ?? string.Empty,
            friendListReady: friendListReady,
            scanStatusReady: scanStatusReady,
            statusAdopted: statusAdopted,
            categoryCompletionComplete: categoryCompletionComplete,
            completionNotePresent: completionNotePresent,
            friendCountMatches: friendCountMatches,
            duplicateCountMatches: duplicateCountMatches,
            noSwitchFailures: noSwitchFailures,
            noEarlyStop: noEarlyStop,
            noCurrentListFallback: noCurrentListFallback,
            verifiedFullCapture: verifiedFullCapture,
            friendListCount: friendListEvidence?.TotalCount ?? 0,
            scanStatusFriendCount: scanStatusEvidence?.TotalFriends ?? 0,
            friendListDuplicateCount: friendListEvidence?.DuplicateLineCount ?? 0,
            scanStatusDuplicateCount: scanStatusEvidence?.DuplicateFriends ?? 0,
            scannedCategories: scanStatusEvidence?.ScannedCategories ?? 0,
            completedCategories: scanStatusEvidence?.CompletedCategories ?? 0);
    }

    /// <summary>
    /// Returns the first failure in a fixed order: list present and ready, status present and
    /// ready, IDs linked, categories complete, completion note, friend and duplicate counts, switch
    /// failures, early stop, fallback, then verified full capture. Each null check runs before the
    /// readiness check that reads StopReason from the same object, and an upstream StopReason is
    /// forwarded when it is non-blank.
    /// </summary>
    private static string ResolveStopReason(
        LineFriendListEvidence friendListEvidence,
        LineFriendScanStatusEvidence scanStatusEvidence,
        bool friendListReady,
        bool scanStatusReady,
        bool evidenceIdsMatch,
        bool categoryCompletionComplete,
        bool completionNotePresent,
        bool friendCountMatches,
        bool duplicateCountMatches,
        bool noSwitchFailures,
        bool noEarlyStop,
        bool noCurrentListFallback,
        bool verifiedFullCapture)
    {
        if (friendListEvidence is null)
        {
            return "line-capture-parity-friend-list-missing";
        }

        if (!friendListReady)
        {
            return string.IsNullOrWhiteSpace(friendListEvidence.StopReason) ? "line-capture-parity-friend-list-unavailable" : friendListEvidence.StopReason;
        }

        if (scanStatusEvidence is null)
        {
            return "line-capture-parity-scan-status-missing";
        }

        if (!scanStatusReady)
        {
            return string.IsNullOrWhiteSpace(scanStatusEvidence.StopReason) ? "line-capture-parity-scan-status-unavailable" : scanStatusEvidence.StopReason;
        }

        if (!evidenceIdsMatch)
        {
            return "line-capture-parity-evidence-id-mismatch";
        }

        if (!categoryCompletionComplete)
        {
            return "line-capture-parity-category-incomplete";
        }

        if (!completionNotePresent)
        {
            return "line-capture-parity-completion-note-missing";
        }

        if (!friendCountMatches)
        {
            return "line-capture-parity-friend-count-mismatch";
        }

        if (!duplicateCountMatches)
        {
            return "line-capture-parity-duplicate-count-mismatch";
        }

        if (!noSwitchFailures)
        {
            return "line-capture-parity-switch-failed";
        }

        if (!noEarlyStop)
        {
            return "line-capture-parity-stopped-before-end";
        }

        if (!noCurrentListFallback)
        {
            return "line-capture-parity-current-list-fallback";
        }

        if (!verifiedFullCapture)
        {
            return "line-capture-parity-full-capture-unverified";
        }

        return string.Empty;
    }

    /// <summary>
    /// Substring search, at any position and ignoring case, for any one of three fixed phrases or
    /// the word complete.
    /// </summary>
    private static bool HasCompletionNote(string note)
    {
        string text = note ?? string.Empty;
        return text.IndexOf("已完成", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("已確認完成", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("全分類建立完成", StringComparison.OrdinalIgnoreCase) >= 0
            || text.IndexOf("complete", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Builds a canonical text of labelled, tab-separated inputs, the stop reason and one Gate line
    /// per flag, such as Gate1, a tab, then True. It joins the lines with line feeds, hashes the
    /// UTF-8 bytes with SHA-256 and keeps the first 8 bytes as 16 lowercase hex digits. Equal
    /// inputs therefore always give the same ID, and invariant number formatting keeps it the same
    /// across machines.
    /// </summary>
    private static string CreateEvidenceId(
        LineFriendListEvidence friendListEvidence,
        LineFriendScanStatusEvidence scanStatusEvidence,
        string stopReason,
        params bool[] gates)
    {
        List<string> parts = new List<string>
        {
            "LINE_CAPTURE_PARITY_GATE_V1",
            "FriendListEvidenceId\t" + (friendListEvidence?.EvidenceId ?? string.Empty),
            "ScanStatusEvidenceId\t" + (scanStatusEvidence?.EvidenceId ?? string.Empty),
            "FriendListCount\t" + (friendListEvidence?.TotalCount ?? 0).ToString(CultureInfo.InvariantCulture),
            "ScanStatusFriendCount\t" + (scanStatusEvidence?.TotalFriends ?? 0).ToString(CultureInfo.InvariantCulture),
            "FriendListDuplicateCount\t" + (friendListEvidence?.DuplicateLineCount ?? 0).ToString(CultureInfo.InvariantCulture),
            "ScanStatusDuplicateCount\t" + (scanStatusEvidence?.DuplicateFriends ?? 0).ToString(CultureInfo.InvariantCulture),
            "ScannedCategories\t" + (scanStatusEvidence?.ScannedCategories ?? 0).ToString(CultureInfo.InvariantCulture),
            "CompletedCategories\t" + (scanStatusEvidence?.CompletedCategories ?? 0).ToString(CultureInfo.InvariantCulture),
            "StopReason\t" + (stopReason ?? string.Empty)
        };
        for (int i = 0; i < gates.Length; i++)
        {
            parts.Add("Gate" + (i + 1).ToString(CultureInfo.InvariantCulture) + "\t" + gates[i]);
        }

        string text = string.Join("\n", parts);
        using SHA256 sha = SHA256.Create();
        byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        StringBuilder builder = new StringBuilder();
        // Only 8 of the 32 hash bytes are used, so every ID is the fixed prefix followed by 16 hex
        // characters.
        for (int i = 0; i < bytes.Length && i < 8; i++)
        {
            builder.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return "line-capture-parity-gate-" + builder;
    }
}

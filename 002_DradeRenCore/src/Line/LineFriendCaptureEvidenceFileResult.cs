/*
 * Immutable result record holding a success flag, message and stop reason, a directory path and
 * three file paths, evidence ids, a byte count, and whether a directory was created. It also holds
 * optional friend list, scan status and parity gate evidence objects. Every string argument is
 * null-coalesced to empty, so readers need no null checks on text.
 */
namespace DradeRen.Core.Line;

public sealed class LineFriendCaptureEvidenceFileResult
{
    public LineFriendCaptureEvidenceFileResult(
        bool isSuccess,
        string directoryPath,
        string friendListPath,
        string scanStatusPath,
        string captureParityGatePath,
        string message,
        string stopReason,
        string evidenceId = "",
        string friendListEvidenceId = "",
        string scanStatusEvidenceId = "",
        long totalBytes = 0,
        bool createdDirectory = false,
        LineFriendListEvidence? friendListEvidence = null,
        LineFriendScanStatusEvidence? scanStatusEvidence = null,
        LineFriendCaptureParityGateEvidence? captureParityGateEvidence = null)
    {
        IsSuccess = isSuccess;
        DirectoryPath = directoryPath ?? string.Empty;
        FriendListPath = friendListPath ?? string.Empty;
        ScanStatusPath = scanStatusPath ?? string.Empty;
        // The captureParityGatePath argument is exposed as ParityGatePath.
        ParityGatePath = captureParityGatePath ?? string.Empty;
        Message = message ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        FriendListEvidenceId = friendListEvidenceId ?? string.Empty;
        ScanStatusEvidenceId = scanStatusEvidenceId ?? string.Empty;
        // A negative byte total is floored at zero, and the totalBytes argument is exposed as
        // BytesWritten.
        BytesWritten = Math.Max(0, totalBytes);
        CreatedDirectory = createdDirectory;
        FriendListEvidence = friendListEvidence;
        ScanStatusEvidence = scanStatusEvidence;
        CaptureParityGateEvidence = captureParityGateEvidence;
    }

    public bool IsSuccess { get; }

    public string DirectoryPath { get; }

    public string FriendListPath { get; }

    public string ScanStatusPath { get; }

    public string ParityGatePath { get; }

    public string Message { get; }

    public string StopReason { get; }

    public string EvidenceId { get; }

    public string FriendListEvidenceId { get; }

    public string ScanStatusEvidenceId { get; }

    public long BytesWritten { get; }

    public bool CreatedDirectory { get; }

    /// <summary>
    /// These three evidence objects stay null when not supplied; only the strings are defaulted.
    /// </summary>
    public LineFriendListEvidence? FriendListEvidence { get; }

    public LineFriendScanStatusEvidence? ScanStatusEvidence { get; }

    public LineFriendCaptureParityGateEvidence? CaptureParityGateEvidence { get; }
}

namespace DradeRen.Core.Line;

/// <summary>
/// Saves and loads the LINE capture evidence bundle directory.
/// </summary>
public interface ILineFriendCaptureEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? baseDirectory = null);

    LineFriendCaptureEvidenceFileResult Save(
        LineFriendListEvidence friendListEvidence,
        LineFriendScanStatusEvidence scanStatusEvidence,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        string directoryPath,
        bool overwrite = true);

    LineFriendCaptureEvidenceFileResult Load(string directoryPath);
}

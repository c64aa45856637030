namespace DradeRen.Core.Line;

/// <summary>
/// Compares a friend list with its scan status before either may serve as a capture oracle.
/// </summary>
public interface ILineFriendCaptureParityGateEvidenceService
{
    LineFriendCaptureParityGateEvidence Evaluate(LineFriendListEvidence friendListEvidence, LineFriendScanStatusEvidence scanStatusEvidence);
}

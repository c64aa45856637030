namespace DradeRen.Core.Line;

/// <summary>
/// Loads the LINE friend scan status file as evidence bound to a friend list.
/// </summary>
public interface ILineFriendScanStatusEvidenceService
{
    LineFriendScanStatusEvidence LoadDefaultEvidence(string settingsRootPath, LineFriendListEvidence friendListEvidence);

    LineFriendScanStatusEvidence LoadEvidence(string filePath, LineFriendListEvidence friendListEvidence);

    LineFriendScanStatusEvidence BuildEvidenceFromLines(IEnumerable<string> lines, string sourcePath, LineFriendListEvidence friendListEvidence);
}

namespace DradeRen.Core.Line;

/// <summary>
/// Loads the saved LINE friend list as evidence.
/// </summary>
public interface ILineFriendListEvidenceService
{
    LineFriendListEvidence LoadDefaultEvidence(string settingsRootPath = "");

    LineFriendListEvidence LoadEvidence(string filePath);

    LineFriendListEvidence BuildEvidenceFromLines(IEnumerable<string> lines, string sourcePath = "");
}

namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Saves and loads environment smoke matrix evidence as a matrix file and a summary file.
/// </summary>
public interface IEnvironmentSmokeMatrixEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? baseDirectory = null);

    EnvironmentSmokeMatrixEvidenceFileResult Save(
        EnvironmentSmokeMatrixEvidence evidence,
        string directoryPath,
        bool overwrite = true);

    EnvironmentSmokeMatrixEvidenceFileResult Load(string directoryPath);
}

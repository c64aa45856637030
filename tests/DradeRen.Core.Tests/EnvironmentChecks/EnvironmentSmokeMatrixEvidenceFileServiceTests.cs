/*
 * Saves smoke-matrix evidence to a folder, confirms it loads back, and then edits one case flag
 * directly in the saved matrix file. The test expects the next load to fail with an id-mismatch
 * stop reason, so the stored evidence id must still match the file's contents.
 */
using DradeRen.Core.EnvironmentChecks;
using Xunit;

namespace DradeRen.Core.Tests.EnvironmentChecks;

public class EnvironmentSmokeMatrixEvidenceFileServiceTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own GUID-named temp folder, so runs never share files; Dispose
    /// deletes it recursively.
    /// </summary>
    private readonly string directory = Path.Combine(Path.GetTempPath(), "env-matrix-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void EditedMatrixFileIsReportedAsIdMismatch()
    {
        EnvironmentSmokeMatrixEvidenceService matrix = new();
        EnvironmentSmokeMatrixEvidenceFileService files = new(matrix);
        // The monitor note holds a line break and a trailing space, so the first load only
        // succeeds if save keeps those characters intact.
        EnvironmentSmokeMatrixEvidence evidence = matrix.Evaluate(new[]
        {
            new EnvironmentSmokeMatrixCase("dpi-150", "DPI 150%", "DPI", true, false, false, "not yet"),
            new EnvironmentSmokeMatrixCase("monitor-single", "Single monitor", "Monitor", true, true, false, "seen on\nthe main screen ")
        });
        EnvironmentSmokeMatrixEvidenceFileResult saved = files.Save(evidence, directory);
        Assert.True(saved.IsSuccess);
        Assert.True(files.Load(directory).IsSuccess);

        // The search text matches only the dpi-150 row (passed False, skipped False, note "not
        // yet"), and it flips that row's passed flag to True.
        File.WriteAllText(saved.MatrixPath, File.ReadAllText(saved.MatrixPath).Replace("\tFalse\tFalse\tnot yet", "\tTrue\tFalse\tnot yet"));
        EnvironmentSmokeMatrixEvidenceFileResult loaded = files.Load(directory);

        Assert.False(loaded.IsSuccess);
        Assert.Equal("environment-smoke-matrix-evidence-id-mismatch", loaded.StopReason);
    }
}

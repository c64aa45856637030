/*
 * Runs WinUIEnvironmentEvidenceCommand.TryRun with the console redirected, checking the exit code,
 * output and files for each case. A save merges existing passing cases with the route smoke mark
 * and writes files that load back. Help and bad options print usage and write nothing. The
 * no-overwrite option leaves existing files unchanged, and a summary file with no matrix file
 * blocks the save.
 */
using DradeRen.Core.EnvironmentChecks;
using DradeRen.WinUI;
using Xunit;

namespace DradeRen.WinUI.Tests.EnvironmentChecks;

/// <summary>
/// Runs the command as the app does at start-up. Its Win32 probe cannot read this machine, so it
/// reports unknown values and only the route smoke case can be marked.
/// </summary>
public class WinUIEnvironmentEvidenceCommandTests : IDisposable
{
    /// <summary>
    /// Only argument lists containing this word are handled; the options are read after it.
    /// </summary>
    private const string SaveCommand = "--save-current-machine-environment-smoke-matrix-evidence";
    private readonly string directory = Path.Combine(Path.GetTempPath(), "env-command-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// Swaps Console out and error for string writers and restores them in finally, so a throw
    /// cannot leave later tests writing to the captured writers.
    /// </summary>
    private static (bool Handled, int ExitCode, string Output, string Error) Run(params string[] arguments)
    {
        TextWriter originalOut = Console.Out;
        TextWriter originalError = Console.Error;
        StringWriter output = new();
        StringWriter error = new();
        try
        {
            Console.SetOut(output);
            Console.SetError(error);
            bool handled = WinUIEnvironmentEvidenceCommand.TryRun(arguments, out int exitCode);
            return (handled, exitCode, output.ToString(), error.ToString());
        }
        finally
        {
            Console.SetOut(originalOut);
            Console.SetError(originalError);
        }
    }

    [Fact]
    public void SaveKeepsExistingPassesAddsRouteSmokeAndWritesFilesThatLoadBack()
    {
        EnvironmentSmokeMatrixEvidenceService matrix = new();
        EnvironmentSmokeMatrixEvidenceFileService files = new(matrix);
        // Seeds a matrix holding one complete dpi-150 case, so the command has existing evidence
        // to keep.
        files.Save(
            matrix.Evaluate(new[] { new EnvironmentSmokeMatrixCase("dpi-150", "DPI 150%", "DPI", true, true, false, "seen at 150%") }),
            directory);

        // Saves into the seeded folder, adding the route smoke mark.
        var result = Run(SaveCommand, "--environment-evidence-dir", directory, "--mark-winui-route-smoke");

        Assert.True(result.Handled);
        Assert.Equal(0, result.ExitCode);
        Assert.Contains("ExistingEvidenceLoaded=True", result.Output);
        Assert.Contains("EnvironmentSmokeMatrixEvidenceSaved=True", result.Output);
        EnvironmentSmokeMatrixEvidenceFileResult loaded = files.Load(directory);
        Assert.True(loaded.IsSuccess);
        EnvironmentSmokeMatrixEvidence evidence = Assert.IsType<EnvironmentSmokeMatrixEvidence>(loaded.Evidence);
        Assert.Contains("EvidenceId=" + evidence.EvidenceId, result.Output);
        // The route smoke is now complete and the seeded case is kept complete, yet the matrix is
        // not ready and the capture/input gate stays closed.
        Assert.True(evidence.RouteSmokeComplete);
        Assert.Contains(evidence.Cases, item => item.Key == "dpi-150" && item.IsComplete);
        Assert.False(evidence.IsReady);
        Assert.True(evidence.CaptureInputGateMustRemainClosed);
    }

    [Fact]
    public void HelpPrintsUsageAndWritesNothing()
    {
        // --help wins over the unknown --bogus given before it: exit 0, usage printed, no folder
        // created.
        var result = Run(SaveCommand, "--environment-evidence-dir", directory, "--bogus", "--help");

        Assert.True(result.Handled);
        Assert.Equal(0, result.ExitCode);
        Assert.Contains("Usage:", result.Output);
        Assert.False(Directory.Exists(directory));
        // Without the command word the app starts normally.
        Assert.False(Run("--help").Handled);
    }

    [Theory]
    [InlineData("--bogus", "Unknown current-machine environment smoke matrix evidence save argument: --bogus")]
    [InlineData("--environment-evidence-dir", "Missing value for argument: --environment-evidence-dir")]
    public void BadOptionFailsAndWritesNothing(string option, string message)
    {
        // As the last argument, --environment-evidence-dir has no value, which gives a separate
        // missing-value error.
        var result = Run(SaveCommand, "--mark-winui-route-smoke", option);

        Assert.True(result.Handled);
        Assert.Equal(1, result.ExitCode);
        Assert.Contains(message, result.Error);
        Assert.Contains("Usage:", result.Output);
        // A failed parse never reaches the save.
        Assert.DoesNotContain("EnvironmentSmokeMatrixEvidenceSaved", result.Output);
    }

    [Fact]
    public void NoOverwriteLeavesExistingFilesUntouched()
    {
        // The first run creates the matrix file, whose text is kept for comparison.
        Assert.Equal(0, Run(SaveCommand, "--environment-evidence-dir", directory).ExitCode);
        string matrixPath = Path.Combine(directory, "environment_smoke_matrix.tsv");
        string before = File.ReadAllText(matrixPath);

        // A second run with no-overwrite finds the file present and stops with exit 1.
        var result = Run(SaveCommand, "--environment-evidence-dir", directory, "--mark-winui-route-smoke", "--no-overwrite-environment-smoke-matrix-evidence");

        Assert.Equal(1, result.ExitCode);
        Assert.Contains("StopReason=environment-smoke-matrix-evidence-file-exists", result.Output);
        Assert.Equal(before, File.ReadAllText(matrixPath));
    }

    [Fact]
    public void SummaryWithoutMatrixBlocksTheSave()
    {
        // Only the summary file is written, with no matrix file beside it.
        Directory.CreateDirectory(directory);
        string summaryPath = Path.Combine(directory, "environment_smoke_matrix_summary.txt");
        File.WriteAllText(summaryPath, "kept");

        var result = Run(SaveCommand, "--environment-evidence-dir", directory);

        Assert.Equal(1, result.ExitCode);
        Assert.Contains("StopReason=environment-smoke-matrix-evidence-matrix-file-missing", result.Output);
        Assert.Equal("kept", File.ReadAllText(summaryPath));
        Assert.False(File.Exists(Path.Combine(directory, "environment_smoke_matrix.tsv")));
    }
}

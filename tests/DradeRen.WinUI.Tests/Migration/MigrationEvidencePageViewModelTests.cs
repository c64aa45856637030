/*
 * Drives the migration evidence page view-model through its real services against files under a
 * per-test temp root. One test saves the default manifest with a single satisfied row and loads it
 * back. Another chains the sign-off, release-readiness, rollback-readiness and final-audit saves,
 * passing later saves the folders earlier ones wrote, and checks that text with a line break or
 * outer spaces still loads. A third imports a smoke-matrix folder written by the core file
 * service, and the last loads an empty folder. Input rows are built from the default state by
 * InputItems.
 */
using DradeRen.Core.EnvironmentChecks;
using DradeRen.WinUI.ViewModels;
using Xunit;

namespace DradeRen.WinUI.Tests.Migration;

/// <summary>
/// The migration evidence job through the page's view-model and its real services.
/// </summary>
public sealed class MigrationEvidencePageViewModelTests : IDisposable
{
    /// <summary>
    /// A GUID-named root keeps each test instance's files apart; Dispose deletes the whole tree.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "agt-migration-evidence-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets a fresh view-model.
    /// </summary>
    private readonly MigrationEvidencePageViewModel viewModel = new();

    public void Dispose()
    {
        if (Directory.Exists(root))
        {
            Directory.Delete(root, recursive: true);
        }
    }

    [Fact]
    public void DefaultManifestIsEvaluatedSavedAndLoadedBack()
    {
        // A fresh default state starts with both the field-acceptance and cutover-review flags
        // false.
        var initial = viewModel.CreateDefaultState();
        Assert.False(initial.Manifest!.CanEnterFieldAcceptance);
        Assert.False(initial.CutoverMasterGate!.CanRequestGuardedProductionCutoverImplementationReview);

        var items = InputItems(initial, "rollback-plan-review", "rollback-plan.md");
        var directory = Path.Combine(root, "manifest");
        // overwrite is false and the target folder is new, so the save must not refuse.
        var saved = viewModel.Save(items, true, true, directory, overwrite: false);
        var loaded = viewModel.Load(directory);

        Assert.True(saved.Result.IsSuccess, saved.Result.StopReason);
        Assert.True(loaded.Result.IsSuccess, loaded.Result.StopReason);
        // The evidence id survives the round trip, yet one satisfied row is still not enough for
        // field acceptance.
        Assert.Equal(saved.Manifest!.EvidenceId, loaded.Manifest!.EvidenceId);
        Assert.True(loaded.Manifest.Items.Single(item => item.Key == "rollback-plan-review").Satisfied);
        Assert.False(loaded.Manifest.CanEnterFieldAcceptance);
    }

    [Fact]
    public void TextWithALineBreakOrOuterSpacesLoadsBackAsSaved()
    {
        // The note has a line break and the reviewer a trailing space; several file names below
        // also end in a space.
        const string Note = "reviewed\nby the operator";
        const string Reviewer = "Operator ";
        string Folder(string name) => Path.Combine(root, name);

        viewModel.Save(InputItems(viewModel.CreateDefaultState(), "rollback-plan-review", "rollback-plan.md", Note), true, true, Folder("manifest"), overwrite: false);
        viewModel.SaveOperatorHandoffSignOff(true, true, Folder("no-package"), Folder("sign-off"), false, true, true, true, Reviewer, Note);
        // The release save takes the sign-off folder just written as its input and writes to
        // release, which the rollback and audit saves then take as inputs.
        viewModel.SaveReleaseReadinessReview(
            true, true, Folder("sign-off"), Folder("release"), false,
            "notes.md ", "notes-id", true, "rollback.md", "rollback-id", true, "installer.md", "installer-id", true, "instructions.md", "instructions-id", true,
            true, Reviewer, Note);
        viewModel.SavePostCutoverRollbackReadiness(
            true, true, Folder("release"), Folder("rollback"), false,
            "review.md ", "review-id", true, "smoke.md", "smoke-id", true, "command.md", "command-id", true, "runbook.md", "runbook-id", true,
            "package.md", "package-id", true, "restored.md", "restored-id", true, "acceptance.md", "acceptance-id", true, "executable.md", "executable-id", true,
            "Owner", true, true, "retention.md", "retention-id", true, Reviewer, Note);
        viewModel.SaveFinalAudit(
            Folder("machine"), Folder("release"), Folder("rollback"), Folder("audit"), false,
            true, true, true, true, true, "pilot.md ", "pilot-id", true, "implementation.md", "implementation-id", true,
            "archive.md", "archive-id", true, "user.md", "user-id", true, true, true, true, true, Reviewer, Note);

        // Each load's stop reason serves as the assertion message, so a failure names the file
        // that was refused.
        var manifest = viewModel.Load(Folder("manifest")).Result;
        Assert.True(manifest.IsSuccess, manifest.StopReason);
        var signOff = viewModel.LoadOperatorHandoffSignOff(Folder("sign-off")).OperatorHandoffSignOffResult!;
        Assert.True(signOff.IsSuccess, signOff.StopReason);
        var release = viewModel.LoadReleaseReadinessReview(Folder("release")).ReleaseReadinessReviewResult!;
        Assert.True(release.IsSuccess, release.StopReason);
        var rollback = viewModel.LoadPostCutoverRollbackReadiness(Folder("rollback")).PostCutoverRollbackReadinessResult!;
        Assert.True(rollback.IsSuccess, rollback.StopReason);
        var audit = viewModel.LoadFinalAudit(Folder("audit")).FinalAuditResult!;
        Assert.True(audit.IsSuccess, audit.StopReason);
    }

    [Fact]
    public void ImportMarksEnvironmentSmokeMatrixSatisfiedFromItsEvidenceFolder()
    {
        var folder = Path.Combine(root, "environment");
        var matrixService = new EnvironmentSmokeMatrixEvidenceService();
        // Gives one passed, non-skipped case for every required key, so the evaluated matrix
        // covers every required case.
        var evidence = matrixService.Evaluate(matrixService.RequiredCaseKeys.Select(
            key => new EnvironmentSmokeMatrixCase(key, key, "smoke", isRequired: true, passed: true, skipped: false, "observed")));
        Assert.True(new EnvironmentSmokeMatrixEvidenceFileService().Save(evidence, folder).IsSuccess);

        // This row's evidence path is the folder itself, and import is expected to mark the row
        // satisfied and copy the matrix's evidence id onto it.
        var state = viewModel.ImportEvidence(InputItems(viewModel.CreateDefaultState(), "environment-smoke-matrix", folder), true, true);

        var imported = state.Manifest!.Items.Single(item => item.Key == "environment-smoke-matrix");
        // The row's note is the failure message, so a refused import explains itself.
        Assert.True(imported.Satisfied, imported.Note);
        Assert.Equal(evidence.EvidenceId, imported.EvidenceId);
    }

    [Fact]
    public void LoadFromEmptyFolderReportsTheMissingSummaryAndKeepsTheDefaultManifest()
    {
        // FullName gives the absolute path of a folder that exists but holds no files.
        var directory = Directory.CreateDirectory(Path.Combine(root, "empty")).FullName;

        var state = viewModel.Load(directory);

        Assert.False(state.Result.IsSuccess);
        Assert.Equal("winui3-migration-evidence-summary-file-missing", state.Result.StopReason);
        // Even when load fails, the state still carries the default manifest, with every row left
        // unsatisfied.
        Assert.All(state.Manifest!.Items, item => Assert.False(item.Satisfied));
    }

    /// <summary>
    /// The default rows as the page sends them, with one row marked satisfied at the given path.
    /// </summary>
    private static MigrationEvidenceInputItem[] InputItems(MigrationEvidencePageState state, string satisfiedKey, string evidencePath, string note = "reviewed")
    {
        // The marked row's evidence id is its key plus "-id", for example
        // "rollback-plan-review-id"; every other row gets true and false flags and empty strings.
        return state.Manifest!.Items
            .Select(item => item.Key == satisfiedKey
                ? new MigrationEvidenceInputItem(item.Key, true, true, evidencePath, satisfiedKey + "-id", note)
                : new MigrationEvidenceInputItem(item.Key, true, false, string.Empty, string.Empty, string.Empty))
            .ToArray();
    }
}

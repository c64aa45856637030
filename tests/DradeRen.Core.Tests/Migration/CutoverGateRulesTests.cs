/*
 * Builds a migration evidence chain in which every item is present and reviewed, checks that each
 * gate reports ready, then changes one input at a time to check which stop reason wins. The master
 * gate test chains manifest, gap report, safety review, manual approval and switch plan, saves a
 * field acceptance package to disk under a per-test temp root, and hands all of them to the gate
 * through a local helper. The final audit test chains handoff sign-off, release readiness and
 * post-cutover rollback readiness into the audit. Both tests build their read-back results from
 * the private helpers rather than from files.
 */
using DradeRen.Core.Migration;
using Xunit;

namespace DradeRen.Core.Tests.Migration;

/// <summary>
/// The rules that decide blocked or ready for the cutover master gate and the final migration
/// audit, run through the Migration services as the evidence page chains them.
/// </summary>
public sealed class CutoverGateRulesTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own folder; the Guid "N" format
    /// has no hyphens.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "agt-gate-rules-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Only the master gate test writes here, through the package save, so the folder may not
    /// exist.
    /// </summary>
    public void Dispose()
    {
        if (Directory.Exists(root))
        {
            Directory.Delete(root, recursive: true);
        }
    }

    [Fact]
    public void MasterGateIsReadyOnlyWhenEveryReviewPassesAndNeverEnablesTheCommand()
    {
        var manifestService = new WinUiMigrationEvidenceManifestService();
        // Every default manifest item is marked with both flags true, a path under the temp root,
        // an ID of its key plus "-id", and a note, so the manifest counts as complete.
        var manifest = manifestService.Evaluate(manifestService.CreateDefaultManifest().Items
            .Select(item => new WinUiMigrationEvidenceManifestItem(item.Key, true, true, Path.Combine(root, item.Key), item.Key + "-id", "reviewed")));
        var gapReport = new WinUiMigrationEvidenceGapReportService().Evaluate(manifest);
        var safetyReview = new WinUiMigrationCutoverSafetyReviewService().Evaluate(new WinUiMigrationCutoverSafetyReviewRequest(manifest, false));
        var manualApproval = new WinUiMigrationManualApprovalReviewService().Evaluate(new WinUiMigrationManualApprovalReviewRequest(manifest, safetyReview, false));
        // The confirmation phrase is taken from the service's own constant, so the plan cannot
        // fail on a mistyped phrase.
        var switchPlan = new WinUiMigrationProductionCutoverSwitchPlanService().Evaluate(new WinUiMigrationProductionCutoverSwitchPlanRequest(
            manifest, safetyReview, manualApproval, "candidate.zip", "candidate-id", "AGT.exe", "runbook.md", true,
            WinUiMigrationProductionCutoverSwitchPlanService.OperatorConfirmationPhrase, false));
        // Writes the package under the temp root; the returned result is the package input to the
        // gate.
        var package = new WinUiMigrationFieldAcceptancePackageService().Save(manifest, gapReport, safetyReview, manualApproval, switchPlan, Path.Combine(root, "package"));
        var importAudit = ImportAudit(isSuccess: true);
        var gateService = new WinUiMigrationCutoverMasterGateService();
        // Left-out arguments stay null and reach the gate through the null-forgiving operator,
        // which is how the missing-input cases are produced; every other input is the ready one
        // built above.
        WinUiMigrationCutoverMasterGate Gate(
            WinUiMigrationEvidenceGapReport? gaps = null,
            WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? audit = null,
            bool commandReportedEnabled = false) =>
            gateService.Evaluate(new WinUiMigrationCutoverMasterGateRequest(
                manifest, gaps!, safetyReview, manualApproval, switchPlan, package, audit!, commandReportedEnabled));

        // Every input is ready, so no master gate keys are missing.
        var ready = Gate(gapReport, importAudit);
        Assert.True(package.IsSuccess, package.StopReason);
        Assert.True(ready.CanRequestGuardedProductionCutoverImplementationReview, ready.StopReason);
        // Even a ready gate only allows a review request; the cutover command itself stays
        // disabled.
        Assert.False(ready.WinUiProductionCutoverCommandCanExecute);
        Assert.True(ready.WinUiProductionCutoverCommandMustRemainDisabled);
        Assert.Empty(ready.MissingMasterGateKeys);

        // A missing input is reported before anything else, and a reported command before readiness.
        Assert.Equal("winui3-cutover-master-gate-gap-report-missing", Gate(null, importAudit).StopReason);
        // With all inputs present, a command reported as enabled blocks the gate before readiness
        // is considered.
        Assert.Equal("winui3-cutover-master-gate-command-enabled", Gate(gapReport, importAudit, commandReportedEnabled: true).StopReason);
        // Only the import audit changes from the ready case, so the audit's failure alone blocks
        // the gate.
        var failedAudit = Gate(gapReport, ImportAudit(isSuccess: false));
        Assert.False(failedAudit.CanRequestGuardedProductionCutoverImplementationReview);
        Assert.Equal("winui3-cutover-master-gate-import-audit-blocked", failedAudit.StopReason);
    }

    [Fact]
    public void FinalAuditIsReadyOnlyWithReadyUpstreamEvidenceAndReferencedReviews()
    {
        // Every checklist flag is true, with a reviewer and a note, over a handoff package that
        // reads back as ready.
        var signOff = new WinUiMigrationOperatorHandoffSignOffService().Evaluate(new WinUiMigrationOperatorHandoffSignOffRequest(
            ReadyHandoffPackage(), true, true, true, true, true, true, true, "Reviewer", "ok"));
        // Each document is given as a path, an evidence ID and a reviewed flag, all three filled
        // in.
        var releaseReadiness = new WinUiMigrationReleaseReadinessReviewService().Evaluate(new WinUiMigrationReleaseReadinessReviewRequest(
            signOff, "notes.md", "notes-id", true, "rollback.md", "rollback-id", true, "installer.md", "installer-id", true,
            "operator.md", "operator-id", true, true, true, true, true, true, "Reviewer", "ok"));
        var rollbackReadiness = new WinUiMigrationPostCutoverRollbackReadinessService().Evaluate(new WinUiMigrationPostCutoverRollbackReadinessRequest(
            releaseReadiness,
            "guarded.md", "guarded-id", true,
            "smoke.md", "smoke-id", true,
            "rollback-command.md", "rollback-command-id", true,
            "runbook.md", "runbook-id", true,
            "winforms.zip", "winforms-id", true,
            "restored.md", "restored-id", true,
            "acceptance.md", "acceptance-id", true,
            "executable.md", "executable-id", true,
            "Owner", true, true, true, true, true,
            "retention.md", "retention-id", true,
            "Reviewer", "ok"));
        var auditService = new WinUiMigrationFinalAuditService();
        // Everything is ready by default; each parameter switches off one input so a single
        // failing check can be observed.
        WinUiMigrationFinalAuditResult Audit(bool operatorEvidenceReady = true, string pilotEvidenceId = "pilot-id", bool commandDisabled = true) =>
            auditService.Evaluate(new WinUiMigrationFinalAuditRequest(
                OperatorEvidence(operatorEvidenceReady), releaseReadiness, rollbackReadiness,
                true, true, true, true, true,
                "pilot.md", pilotEvidenceId, true,
                "implementation.md", "implementation-id", true,
                "archive.zip", "archive-id", true,
                "user.md", "user-id", true,
                true, true, true, commandDisabled, "Reviewer", "ok"));

        var ready = Audit();
        Assert.True(signOff.SignOffReady, signOff.StopReason);
        Assert.True(releaseReadiness.ReleaseReadinessReady, releaseReadiness.StopReason);
        Assert.True(rollbackReadiness.PostCutoverRollbackReadinessReady, rollbackReadiness.StopReason);
        Assert.True(ready.FinalAuditReady, ready.StopReason);

        // Only the environment smoke matrix item of the operator evidence is not ready, and that
        // alone blocks the audit.
        Assert.Equal("winui3-final-migration-audit-operator-machine-evidence-blocked", Audit(operatorEvidenceReady: false).StopReason);
        // A reviewed flag counts only with an evidence ID beside its path.
        Assert.Equal("winui3-final-migration-audit-side-by-side-pilot-evidence-missing", Audit(pilotEvidenceId: " ").StopReason);
        // A cutover command that is not disabled keeps the audit from becoming ready, whatever
        // else passes.
        Assert.False(Audit(commandDisabled: false).FinalAuditReady);
    }

    /// <summary>
    /// isSuccess drives the result flag, two later flags, the status text and the stop reason; the
    /// counts stay at 10 of 10 with no failures.
    /// </summary>
    private static WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult ImportAudit(bool isSuccess)
    {
        // The audit as the import audit file service reads it back from disk.
        return new WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult(
            isSuccess, false, "audit", "audit/summary.txt", "audit/review.tsv", 100,
            isSuccess, isSuccess, 10, 10, 0, 0, 0, 0, "plan-id", "manifest-id", "audit-id",
            isSuccess ? "ready" : "failed", isSuccess ? string.Empty : "import-failed");
    }

    /// <summary>
    /// Every flag is true, each ID is filled in and the stop reason is empty.
    /// </summary>
    private static WinUiMigrationOperatorHandoffPackageResult ReadyHandoffPackage()
    {
        // The package as the handoff package service reads it back from disk.
        return new WinUiMigrationOperatorHandoffPackageResult(
            true, false, "handoff", "handoff/summary.txt", "handoff/review.tsv", 100,
            true, true, true, true, true, true, true, true, true,
            "plan-id", "package-id", "audit-id", "gate-id", "handoff-id", "ready", string.Empty);
    }

    /// <summary>
    /// Two items, of which only the environment smoke matrix item's readiness follows the argument;
    /// the LINE capture bundle item is always ready.
    /// </summary>
    private static WinUiMigrationOperatorMachineEvidenceStatus OperatorEvidence(bool ready)
    {
        return new WinUiMigrationOperatorMachineEvidenceStatus(
            new WinUiMigrationOperatorMachineEvidenceStatusItem("environment-smoke-matrix", "Environment smoke matrix", "env", true, ready, "env-id", string.Empty, string.Empty, string.Empty),
            new WinUiMigrationOperatorMachineEvidenceStatusItem("line-capture-evidence-bundle", "WinForms LINE capture bundle", "line", true, true, "line-id", string.Empty, string.Empty, string.Empty),
            string.Empty);
    }
}

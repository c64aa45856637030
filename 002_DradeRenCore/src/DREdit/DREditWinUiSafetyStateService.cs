/*
 * Decides whether the DREdit WinUI save path is safe to present for review. Evaluate first
 * condenses each optional evidence object into one pass flag. ResolveStopReason then walks a fixed
 * order of gates and returns the first failure, and an empty reason means ready. The result and
 * its gate flags are hashed into an evidence id. The returned state never lets the save command
 * execute, whatever the inputs say.
 */
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

public sealed class DREditWinUiSafetyStateService : IDREditWinUiSafetyStateService
{
    private const string EvidenceIdPrefix = "dredit-winui-safety-state-";
    /// <summary>
    /// The dry-run gate accepts only a result that stopped with exactly this reason.
    /// </summary>
    private const string DryRunStopReason = "dredit-controlled-save-dry-run";

    /// <summary>
    /// Unlike the rehearsal service, a null request throws here rather than returning a blocked
    /// state.
    /// </summary>
    public DREditWinUiSafetyState Evaluate(DREditWinUiSafetyStateRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var enablement = request.ProductionEnablementEvidence;
        var cutover = request.SaveCutoverApprovalUiState;
        var rehearsal = request.TestOnlyRehearsalEvidence;
        var dryRun = request.DryRunSaveResult;
        // Enablement counts only when production save is allowed and the same evidence also
        // requires the WinUI command to stay disabled until cutover.
        var productionEnablementPassed = enablement?.CanEnableProductionSave == true &&
                                         enablement.WinUiSaveCommandMustRemainDisabledUntilCutover;
        // Both the UI state and its approval evidence must report the command as non-executable,
        // and the evidence must also require a future production-write switch.
        var cutoverApprovalReviewed = cutover?.AllApprovalControlsReviewed == true &&
                                      cutover.ApprovalEvidence.CanApproveCutover &&
                                      !cutover.WinUiSaveCommandCanExecute &&
                                      cutover.WinUiSaveCommandMustRemainDisabled &&
                                      !cutover.ApprovalEvidence.WinUiSaveCommandCanExecute &&
                                      cutover.ApprovalEvidence.RequiresFutureProductionWriteSwitch;
        // Beyond overall success, the rehearsal must show that the save and rollback passed, that
        // the real source was unchanged, and that neither write flag is set.
        var testOnlyRehearsalPassed = rehearsal?.IsSuccess == true &&
                                      rehearsal.ControlledSavePassed &&
                                      rehearsal.RollbackRehearsalPassed &&
                                      rehearsal.RealSourceUnchanged &&
                                      !rehearsal.WritesRealSample &&
                                      !rehearsal.ProductionWriteCommandCanExecute;
        // Passing requires a failed result. A null dryRun makes the lifted comparison null ==
        // false, which is false, and a successful save also fails; the result must carry the
        // dry-run stop reason and zero writes of every kind.
        var dryRunNoWritePassed = dryRun?.IsSuccess == false &&
                                  dryRun.StopReason == DryRunStopReason &&
                                  !dryRun.BackupCreated &&
                                  !dryRun.DestinationWritten &&
                                  !dryRun.LastGoodUpdated &&
                                  dryRun.BytesWritten == 0 &&
                                  dryRun.BackupBytesWritten == 0;

        var stopReason = ResolveStopReason(
            request,
            productionEnablementPassed,
            cutoverApprovalReviewed,
            testOnlyRehearsalPassed,
            dryRunNoWritePassed);
        // A whitespace-only reason would also count as ready, but ResolveStopReason returns only
        // fixed codes or an empty string.
        var isReadyForReview = string.IsNullOrWhiteSpace(stopReason);
        var productionEnablementEvidenceId = enablement?.EvidenceId ?? string.Empty;
        var cutoverApprovalEvidenceId = cutover?.ApprovalEvidence.EvidenceId ?? string.Empty;
        var testOnlyRehearsalEvidenceId = rehearsal?.EvidenceId ?? string.Empty;
        var dryRunEvidenceId = dryRun?.EvidenceId ?? string.Empty;
        var evidenceId = CreateEvidenceId(
            isReadyForReview,
            stopReason,
            request,
            productionEnablementPassed,
            cutoverApprovalReviewed,
            testOnlyRehearsalPassed,
            dryRunNoWritePassed,
            productionEnablementEvidenceId,
            cutoverApprovalEvidenceId,
            testOnlyRehearsalEvidenceId,
            dryRunEvidenceId);
        var message = isReadyForReview
            ? "DREdit WinUI safety state is ready for review. Save remains disabled until a future production-write switch."
            : "DREdit WinUI safety state is blocked: " + stopReason + ".";

        // The second, third and fourth arguments are constants: the command cannot execute, must
        // remain disabled, and needs a future production-write switch. These hold even when the
        // state is ready.
        return new DREditWinUiSafetyState(
            isReadyForReview,
            false,
            true,
            true,
            request.ProductionWritesDisabled,
            request.RealInputDisabled,
            productionEnablementPassed,
            cutoverApprovalReviewed,
            testOnlyRehearsalPassed,
            dryRunNoWritePassed,
            productionEnablementEvidenceId,
            cutoverApprovalEvidenceId,
            testOnlyRehearsalEvidenceId,
            dryRunEvidenceId,
            evidenceId,
            stopReason,
            message);
    }

    /// <summary>
    /// Checks run in this order: caller switches, enablement, dry run, rehearsal, then cutover.
    /// Missing evidence and failed evidence get different codes. For example, a request that
    /// reports the command enabled and carries no evidence stops with
    /// "dredit-winui-safety-save-command-enabled", not a missing-evidence reason.
    /// </summary>
    private static string ResolveStopReason(
        DREditWinUiSafetyStateRequest request,
        bool productionEnablementPassed,
        bool cutoverApprovalReviewed,
        bool testOnlyRehearsalPassed,
        bool dryRunNoWritePassed)
    {
        if (request.WinUiSaveCommandReportedEnabled)
        {
            return "dredit-winui-safety-save-command-enabled";
        }

        if (!request.ProductionWritesDisabled)
        {
            return "dredit-winui-safety-production-write-switch-open";
        }

        if (!request.RealInputDisabled)
        {
            return "dredit-winui-safety-real-input-open";
        }

        if (request.ProductionEnablementEvidence is null)
        {
            return "dredit-winui-safety-production-enablement-missing";
        }

        if (!productionEnablementPassed)
        {
            return "dredit-winui-safety-production-enablement-blocked";
        }

        if (request.DryRunSaveResult is null)
        {
            return "dredit-winui-safety-dry-run-missing";
        }

        if (!dryRunNoWritePassed)
        {
            return "dredit-winui-safety-dry-run-failed";
        }

        if (request.TestOnlyRehearsalEvidence is null)
        {
            return "dredit-winui-safety-test-only-rehearsal-missing";
        }

        if (!testOnlyRehearsalPassed)
        {
            return "dredit-winui-safety-test-only-rehearsal-failed";
        }

        if (request.SaveCutoverApprovalUiState is null)
        {
            return "dredit-winui-safety-cutover-approval-missing";
        }

        return cutoverApprovalReviewed
            ? string.Empty
            : "dredit-winui-safety-cutover-approval-blocked";
    }

    /// <summary>
    /// The inputs are joined with "|" in a fixed order, with bools written as lowercase text. The
    /// string is hashed with SHA-256, and the first 16 hex characters (8 bytes) are appended to the
    /// prefix. Equal inputs always give equal ids.
    /// </summary>
    private static string CreateEvidenceId(
        bool isReadyForReview,
        string stopReason,
        DREditWinUiSafetyStateRequest request,
        bool productionEnablementPassed,
        bool cutoverApprovalReviewed,
        bool testOnlyRehearsalPassed,
        bool dryRunNoWritePassed,
        string productionEnablementEvidenceId,
        string cutoverApprovalEvidenceId,
        string testOnlyRehearsalEvidenceId,
        string dryRunEvidenceId)
    {
        var normalized = string.Join("|", new[]
        {
            isReadyForReview ? "ready" : "blocked",
            stopReason ?? string.Empty,
            FormatBool(request.ProductionWritesDisabled),
            FormatBool(request.RealInputDisabled),
            FormatBool(request.WinUiSaveCommandReportedEnabled),
            FormatBool(productionEnablementPassed),
            FormatBool(cutoverApprovalReviewed),
            FormatBool(testOnlyRehearsalPassed),
            FormatBool(dryRunNoWritePassed),
            productionEnablementEvidenceId ?? string.Empty,
            cutoverApprovalEvidenceId ?? string.Empty,
            testOnlyRehearsalEvidenceId ?? string.Empty,
            dryRunEvidenceId ?? string.Empty
        });

        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(normalized));
        var hex = BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        return EvidenceIdPrefix + hex[..16];
    }

    /// <summary>
    /// Fixed lowercase text keeps the hash input independent of how bool.ToString capitalizes.
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

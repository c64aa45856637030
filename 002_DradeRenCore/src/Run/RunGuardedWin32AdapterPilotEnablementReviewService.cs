/*
 * Second review step after the pilot contract: decides from a pilot contract evidence record plus
 * final-switch, rollback and operator-confirmation flags whether pilot enablement may go to
 * review. The request class carries those inputs, with the three disabled switches defaulting to
 * true. The service rates the contract, resolves one stop reason in a fixed order, builds
 * checklist lines, hashes them into an evidence ID and returns the immutable evidence class. The
 * returned evidence always reports the pilot and start command as off and the must-remain-disabled
 * flags as set; only the review permission and echoed inputs vary.
 */
using System.Globalization;

namespace DradeRen.Core.Run;

/// <summary>
/// Read-only result of an enablement review. Constant flags such as PilotEnabled sit beside the
/// echoed request flags, so required and observed switch states can be compared.
/// </summary>
public sealed class RunGuardedWin32AdapterPilotEnablementReviewEvidence
{
    /// <summary>
    /// Null strings become empty and a null checklist becomes an empty array. A non-null checklist
    /// is stored as the same list reference, not copied.
    /// </summary>
    public RunGuardedWin32AdapterPilotEnablementReviewEvidence(
        bool canRequestPilotEnablementReview,
        bool pilotEnablementReviewOnly,
        bool pilotEnabled,
        bool winUiStartCommandCanExecute,
        bool winUiRealInputMustRemainDisabled,
        bool guardedWin32AdapterMustRemainDisabled,
        bool productionCutoverMustRemainDisabled,
        bool realInputDisabled,
        bool guardedWin32AdapterDisabled,
        bool productionCutoverDisabled,
        bool pilotContractReady,
        bool finalEnablementSwitchImplemented,
        bool finalEnablementSwitchApproved,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        string pilotContractEvidenceId,
        string pilotContractStopReason,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        CanRequestPilotEnablementReview = canRequestPilotEnablementReview;
        PilotEnablementReviewOnly = pilotEnablementReviewOnly;
        PilotEnabled = pilotEnabled;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        WinUiRealInputMustRemainDisabled = winUiRealInputMustRemainDisabled;
        GuardedWin32AdapterMustRemainDisabled = guardedWin32AdapterMustRemainDisabled;
        ProductionCutoverMustRemainDisabled = productionCutoverMustRemainDisabled;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
        PilotContractReady = pilotContractReady;
        FinalEnablementSwitchImplemented = finalEnablementSwitchImplemented;
        FinalEnablementSwitchApproved = finalEnablementSwitchApproved;
        RollbackPlanArchived = rollbackPlanArchived;
        OperatorConfirmationArchived = operatorConfirmationArchived;
        PilotContractEvidenceId = pilotContractEvidenceId ?? string.Empty;
        PilotContractStopReason = pilotContractStopReason ?? string.Empty;
        ChecklistLines = checklistLines ?? Array.Empty<string>();
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanRequestPilotEnablementReview { get; }
    public bool PilotEnablementReviewOnly { get; }
    public bool PilotEnabled { get; }
    public bool WinUiStartCommandCanExecute { get; }
    public bool WinUiRealInputMustRemainDisabled { get; }
    public bool GuardedWin32AdapterMustRemainDisabled { get; }
    public bool ProductionCutoverMustRemainDisabled { get; }
    public bool RealInputDisabled { get; }
    public bool GuardedWin32AdapterDisabled { get; }
    public bool ProductionCutoverDisabled { get; }
    public bool PilotContractReady { get; }
    public bool FinalEnablementSwitchImplemented { get; }
    public bool FinalEnablementSwitchApproved { get; }
    public bool RollbackPlanArchived { get; }
    public bool OperatorConfirmationArchived { get; }
    public string PilotContractEvidenceId { get; }
    public string PilotContractStopReason { get; }
    public IReadOnlyList<string> ChecklistLines { get; }
    public string Message { get; }
    public string EvidenceId { get; }
    public string StopReason { get; }
}

/// <summary>
/// Input to the enablement review. The three Disabled flags default to true, so a caller that omits
/// them states the switches are closed; passing false blocks the review with an "-open" stop
/// reason.
/// </summary>
public sealed class RunGuardedWin32AdapterPilotEnablementReviewRequest
{
    public RunGuardedWin32AdapterPilotEnablementReviewRequest(
        RunGuardedWin32AdapterPilotContractEvidence pilotContractEvidence,
        bool finalEnablementSwitchImplemented,
        bool finalEnablementSwitchApproved,
        bool rollbackPlanArchived,
        bool operatorConfirmationArchived,
        bool realInputDisabled = true,
        bool guardedWin32AdapterDisabled = true,
        bool productionCutoverDisabled = true)
    {
        // Stored without a null check; the service reports a null contract as the
        // "contract-missing" stop reason instead of throwing.
        PilotContractEvidence = pilotContractEvidence;
        FinalEnablementSwitchImplemented = finalEnablementSwitchImplemented;
        FinalEnablementSwitchApproved = finalEnablementSwitchApproved;
        RollbackPlanArchived = rollbackPlanArchived;
        OperatorConfirmationArchived = operatorConfirmationArchived;
        RealInputDisabled = realInputDisabled;
        GuardedWin32AdapterDisabled = guardedWin32AdapterDisabled;
        ProductionCutoverDisabled = productionCutoverDisabled;
    }

    public RunGuardedWin32AdapterPilotContractEvidence PilotContractEvidence { get; }
    public bool FinalEnablementSwitchImplemented { get; }
    public bool FinalEnablementSwitchApproved { get; }
    public bool RollbackPlanArchived { get; }
    public bool OperatorConfirmationArchived { get; }
    public bool RealInputDisabled { get; }
    public bool GuardedWin32AdapterDisabled { get; }
    public bool ProductionCutoverDisabled { get; }
}

public sealed class RunGuardedWin32AdapterPilotEnablementReviewService :
    IRunGuardedWin32AdapterPilotEnablementReviewService
{
    /// <summary>
    /// Differs from the pilot contract service's prefix, so the two kinds of evidence ID carry
    /// different prefixes.
    /// </summary>
    private const string EvidenceIdPrefix = "run-guarded-win32-adapter-pilot-enablement-review-";

    public RunGuardedWin32AdapterPilotEnablementReviewEvidence Evaluate(
        RunGuardedWin32AdapterPilotEnablementReviewRequest request)
    {
        // Only the request itself must be non-null.
        ArgumentNullException.ThrowIfNull(request);

        var pilotContract = request.PilotContractEvidence;
        // Computed once and shared by the stop reason and the checklist, so the two cannot
        // disagree about the contract.
        var pilotContractReady = HasReadyPilotContract(pilotContract);
        var stopReason = ResolveStopReason(request, pilotContract, pilotContractReady);
        var canRequest = string.IsNullOrWhiteSpace(stopReason);
        var checklistLines = BuildChecklistLines(
            request,
            pilotContract,
            pilotContractReady,
            canRequest,
            stopReason);
        // The contract's own evidence ID is part of the fingerprint, so a new contract evaluation
        // also changes this ID, which chains the two records.
        var evidenceId = CreateEvidenceId(
            pilotContract?.EvidenceId,
            pilotContract?.StopReason,
            canRequest,
            stopReason,
            checklistLines);
        // Example: a ready contract with FinalEnablementSwitchApproved false gives "Guarded Win32
        // adapter pilot enablement review is blocked:
        // run-guarded-win32-adapter-pilot-enablement-review-final-switch-approval-missing."
        var message = canRequest
            ? "Guarded Win32 adapter pilot enablement can be reviewed. The pilot remains disabled until enablement approval, rollback evidence, and operator confirmation are archived."
            : $"Guarded Win32 adapter pilot enablement review is blocked: {stopReason}.";

        // The pilot contract ID and stop reason are echoed as empty strings when the contract is
        // null.
        return new RunGuardedWin32AdapterPilotEnablementReviewEvidence(
            canRequestPilotEnablementReview: canRequest,
            pilotEnablementReviewOnly: true,
            pilotEnabled: false,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            guardedWin32AdapterMustRemainDisabled: true,
            productionCutoverMustRemainDisabled: true,
            realInputDisabled: request.RealInputDisabled,
            guardedWin32AdapterDisabled: request.GuardedWin32AdapterDisabled,
            productionCutoverDisabled: request.ProductionCutoverDisabled,
            pilotContractReady: pilotContractReady,
            finalEnablementSwitchImplemented: request.FinalEnablementSwitchImplemented,
            finalEnablementSwitchApproved: request.FinalEnablementSwitchApproved,
            rollbackPlanArchived: request.RollbackPlanArchived,
            operatorConfirmationArchived: request.OperatorConfirmationArchived,
            pilotContractEvidenceId: pilotContract?.EvidenceId ?? string.Empty,
            pilotContractStopReason: pilotContract?.StopReason ?? string.Empty,
            checklistLines: checklistLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Order: contract present, contract ready, real input, adapter and cutover still disabled,
    /// final switch implemented, final switch approved, rollback archived, operator confirmation
    /// archived. Only the first failure is returned; a blocked contract, for instance, hides an
    /// open real-input switch. The empty string means every check passed.
    /// </summary>
    private static string ResolveStopReason(
        RunGuardedWin32AdapterPilotEnablementReviewRequest request,
        RunGuardedWin32AdapterPilotContractEvidence? pilotContract,
        bool pilotContractReady)
    {
        if (pilotContract is null)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-contract-missing";
        }

        if (!pilotContractReady)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-contract-blocked";
        }

        if (!request.RealInputDisabled)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-real-input-open";
        }

        if (!request.GuardedWin32AdapterDisabled)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-adapter-open";
        }

        if (!request.ProductionCutoverDisabled)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-production-cutover-open";
        }

        if (!request.FinalEnablementSwitchImplemented)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-final-switch-missing";
        }

        if (!request.FinalEnablementSwitchApproved)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-final-switch-approval-missing";
        }

        if (!request.RollbackPlanArchived)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-rollback-archive-missing";
        }

        if (!request.OperatorConfirmationArchived)
        {
            return "run-guarded-win32-adapter-pilot-enablement-review-operator-confirmation-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// Accepts a contract only if it allowed contract review and is marked review-only. It must
    /// have the pilot and start command off, keep all three must-remain-disabled flags set, and
    /// carry a non-blank evidence ID and a blank stop reason. The pilot contract service passes
    /// these constant flags with exactly these values, so for its output the deciding inputs are
    /// the review permission, the ID and the stop reason.
    /// </summary>
    private static bool HasReadyPilotContract(
        RunGuardedWin32AdapterPilotContractEvidence? pilotContract)
    {
        return pilotContract is not null &&
               pilotContract.CanRequestPilotContractReview &&
               pilotContract.PilotContractReviewOnly &&
               !pilotContract.PilotEnabled &&
               !pilotContract.WinUiStartCommandCanExecute &&
               pilotContract.WinUiRealInputMustRemainDisabled &&
               pilotContract.GuardedWin32AdapterMustRemainDisabled &&
               pilotContract.ProductionCutoverMustRemainDisabled &&
               HasText(pilotContract.EvidenceId) &&
               string.IsNullOrWhiteSpace(pilotContract.StopReason);
    }

    /// <summary>
    /// Produces 15 lines in fixed order. Blank contract text shows as "(unknown)" and a blank stop
    /// reason as "(none)". The wording is hashed into the evidence ID, so editing a line changes
    /// every ID.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        RunGuardedWin32AdapterPilotEnablementReviewRequest request,
        RunGuardedWin32AdapterPilotContractEvidence? pilotContract,
        bool pilotContractReady,
        bool canRequest,
        string stopReason)
    {
        return new[]
        {
            $"Guarded Win32 adapter pilot enablement review: {(canRequest ? "Ready" : "Blocked")}",
            "Pilot enablement review only: Yes",
            "Guarded adapter pilot: Disabled",
            "Start command: Disabled",
            $"Real input: {(request.RealInputDisabled ? "Disabled" : "Enabled")}",
            $"Guarded Win32 adapter: {(request.GuardedWin32AdapterDisabled ? "Disabled" : "Enabled")}",
            $"Production cutover: {(request.ProductionCutoverDisabled ? "Disabled" : "Enabled")}",
            $"Pilot contract: {(pilotContractReady ? "Ready" : "Blocked")}",
            $"Pilot contract evidence ID: {FormatUnknown(pilotContract?.EvidenceId ?? string.Empty)}",
            $"Pilot contract stop reason: {FormatUnknown(pilotContract?.StopReason ?? string.Empty)}",
            $"Final enablement switch: {(request.FinalEnablementSwitchImplemented ? "Implemented" : "Missing")}",
            $"Final enablement approval: {(request.FinalEnablementSwitchApproved ? "Ready" : "Blocked")}",
            $"Rollback archive: {(request.RollbackPlanArchived ? "Ready" : "Missing")}",
            $"Operator confirmation archive: {(request.OperatorConfirmationArchived ? "Ready" : "Missing")}",
            $"Stop reason: {(string.IsNullOrWhiteSpace(stopReason) ? "(none)" : stopReason)}"
        };
    }

    /// <summary>
    /// Uses the same fingerprint layout as the pilot contract service: contract ID, contract stop
    /// reason, "True"/"False", stop reason and the ";"-joined checklist, separated by "|". The
    /// fingerprint is passed with the prefix and 12 to RunEvidenceIdHash.Create. Null contract
    /// values become empty segments.
    /// </summary>
    private static string CreateEvidenceId(
        string? pilotContractEvidenceId,
        string? pilotContractStopReason,
        bool canRequest,
        string stopReason,
        IReadOnlyList<string> checklistLines)
    {
        var fingerprint = string.Join("|",
            [
                pilotContractEvidenceId ?? string.Empty,
                pilotContractStopReason ?? string.Empty,
                canRequest.ToString(CultureInfo.InvariantCulture),
                stopReason ?? string.Empty,
                string.Join(";", checklistLines)
            ]);

        return RunEvidenceIdHash.Create(EvidenceIdPrefix, fingerprint, 12);
    }

    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Whitespace-only text is also shown as "(unknown)".
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}

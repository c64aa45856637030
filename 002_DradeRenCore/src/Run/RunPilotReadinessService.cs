/*
 * Turns a readiness request into one RunPilotReadinessEvidence record without reading or sending
 * input. Evaluate reduces each of the four optional upstream evidence objects to a single
 * readiness boolean. ResolveStopReason then walks a fixed sequence of checks and returns the first
 * failing reason code, or an empty string when every check passes. CreateEvidenceId hashes all
 * decision inputs with SHA-256 into a short deterministic id, so identical inputs always produce
 * the same id. The service keeps no state; every helper is static and works only on its arguments.
 */
namespace DradeRen.Core.Run;

/// <summary>
/// Builds local readiness evidence required before an operator-approved WinUI real-input pilot.
/// This service does not read WinUI pointer or keyboard data and does not send input.
/// </summary>
public sealed class RunPilotReadinessService
    : IRunPilotReadinessService
{
    /// <summary>
    /// This is also the starting content of the id builder; at 20 characters it gives ids of 36
    /// characters.
    /// </summary>
    private const string EvidenceIdPrefix = "run-pilot-readiness-";

    public RunPilotReadinessEvidence Evaluate(RunPilotReadinessRequest request)
    {
        // Only a null request throws; null evidence objects inside it become "missing" stop
        // reasons instead.
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        RunInputCutoverApprovalEvidence? approval = request.InputCutoverApprovalEvidence;
        DradeRen.Core.Line.LineFriendCaptureParityGateEvidence? lineGate = request.LineCaptureGateEvidence;
        DradeRen.Core.EnvironmentChecks.EnvironmentSmokeMatrixEvidence? environment = request.EnvironmentEvidence;
        RunRealExecutionResult? rehearsal = request.RehearsalExecution;

        // An approval counts only if it allows cutover and requires the future switch while still
        // reporting that the WinUI start command cannot execute, and if all four of its ids hold
        // non-whitespace text.
        bool inputCutoverApproved = approval is not null &&
            approval.CanApproveInputCutover &&
            approval.RequiresFutureRealExecutionSwitch &&
            !approval.WinUiStartCommandCanExecute &&
            HasText(approval.EvidenceId) &&
            HasText(approval.ReadinessEvidenceId) &&
            HasText(approval.LineCaptureGateEvidenceId) &&
            HasText(approval.EnvironmentMatrixEvidenceId);

        bool lineCaptureGateReady = lineGate is not null &&
            lineGate.IsReady &&
            lineGate.CanUseAsWinFormsCaptureOracle &&
            lineGate.WinUiRealInputMustRemainDisabled &&
            HasText(lineGate.EvidenceId);

        // The environment matrix must be complete and must still report that the capture input
        // gate stays closed.
        bool environmentMatrixReady = environment is not null &&
            environment.IsReady &&
            environment.MatrixComplete &&
            environment.CaptureInputGateMustRemainClosed &&
            HasText(environment.EvidenceId);

        bool rehearsalReady = rehearsal is not null &&
            rehearsal.CanInvokeCoreExecution &&
            rehearsal.DryRunReady &&
            rehearsal.SwitchEvidenceReady &&
            HasText(rehearsal.EvidenceId);

        // Both flags are false when there is no rehearsal; the comparison with true turns the
        // nullable result of the null-conditional access into a plain bool.
        bool rehearsalOnly = rehearsal is not null && rehearsal.IsRehearsal && !rehearsal.RealInputRequested;
        bool realInputSent = rehearsal?.RealInputSent == true;

        // The objects are passed along with their derived flags so that a null object can be
        // reported as missing instead of blocked.
        string stopReason = ResolveStopReason(
            approval,
            inputCutoverApproved,
            lineGate,
            lineCaptureGateReady,
            environment,
            environmentMatrixReady,
            rehearsal,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            request.WinFormsBaselineReviewed,
            request.WinUiDryRunReviewed,
            request.ActionLogReviewed,
            request.RollbackPlanReviewed,
            request.EvidenceDifferencesResolved,
            request.OperatorConfirmed);

        // ResolveStopReason returns either a reason code or an empty string, so an empty result is
        // the single condition for readiness.
        bool readyForPilotEvidenceReview = string.IsNullOrWhiteSpace(stopReason);
        // The id is computed for blocked results too; the stop reason is part of the hashed input,
        // so a ready result and a blocked one get different ids.
        string evidenceId = CreateEvidenceId(
            readyForPilotEvidenceReview,
            stopReason,
            approval?.EvidenceId ?? string.Empty,
            lineGate?.EvidenceId ?? string.Empty,
            environment?.EvidenceId ?? string.Empty,
            rehearsal?.EvidenceId ?? string.Empty,
            inputCutoverApproved,
            lineCaptureGateReady,
            environmentMatrixReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            request.WinFormsBaselineReviewed,
            request.WinUiDryRunReviewed,
            request.ActionLogReviewed,
            request.RollbackPlanReviewed,
            request.EvidenceDifferencesResolved,
            request.OperatorConfirmed);

        string message = readyForPilotEvidenceReview
            ? "WinUI pilot readiness evidence is complete. Real input remains disabled until the guarded adapter and rollback rehearsal are approved."
            : "WinUI pilot readiness is blocked: " + stopReason + ".";

        // Start-command execution is fixed to false and real input to disabled here, so no request
        // can switch them on through this service.
        return new RunPilotReadinessEvidence(
            readyForPilotEvidenceReview,
            winUiStartCommandCanExecute: false,
            winUiRealInputMustRemainDisabled: true,
            inputCutoverApproved,
            lineCaptureGateReady,
            environmentMatrixReady,
            rehearsalReady,
            rehearsalOnly,
            realInputSent,
            request.WinFormsBaselineReviewed,
            request.WinUiDryRunReviewed,
            request.ActionLogReviewed,
            request.RollbackPlanReviewed,
            request.EvidenceDifferencesResolved,
            request.OperatorConfirmed,
            message,
            approval?.EvidenceId ?? string.Empty,
            lineGate?.EvidenceId ?? string.Empty,
            environment?.EvidenceId ?? string.Empty,
            rehearsal?.EvidenceId ?? string.Empty,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// The first failing check wins. For example, an approval that is present but blocked, together
    /// with a missing line gate, returns "run-pilot-readiness-input-cutover-blocked"; the line gate
    /// problem appears only after the approval passes. Reordering these checks changes which code
    /// callers see and also changes the evidence id.
    /// </summary>
    private static string ResolveStopReason(
        RunInputCutoverApprovalEvidence? approval,
        bool inputCutoverApproved,
        DradeRen.Core.Line.LineFriendCaptureParityGateEvidence? lineGate,
        bool lineCaptureGateReady,
        DradeRen.Core.EnvironmentChecks.EnvironmentSmokeMatrixEvidence? environment,
        bool environmentMatrixReady,
        RunRealExecutionResult? rehearsal,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool winFormsBaselineReviewed,
        bool winUiDryRunReviewed,
        bool actionLogReviewed,
        bool rollbackPlanReviewed,
        bool evidenceDifferencesResolved,
        bool operatorConfirmed)
    {
        // Each upstream source is checked twice, first for absence and then for its readiness
        // flag, which gives separate "missing" and "blocked" codes.
        if (approval is null)
        {
            return "run-pilot-readiness-input-cutover-missing";
        }

        if (!inputCutoverApproved)
        {
            return "run-pilot-readiness-input-cutover-blocked";
        }

        if (lineGate is null)
        {
            return "run-pilot-readiness-line-capture-missing";
        }

        if (!lineCaptureGateReady)
        {
            return "run-pilot-readiness-line-capture-blocked";
        }

        if (environment is null)
        {
            return "run-pilot-readiness-environment-missing";
        }

        if (!environmentMatrixReady)
        {
            return "run-pilot-readiness-environment-blocked";
        }

        if (rehearsal is null)
        {
            return "run-pilot-readiness-rehearsal-missing";
        }

        if (!rehearsalReady)
        {
            return "run-pilot-readiness-rehearsal-blocked";
        }

        // A rehearsal that is not ready reports rehearsal-blocked before this check runs. A ready
        // rehearsal that sent real input reports real-input-sent even if it was also not isolated.
        if (realInputSent)
        {
            return "run-pilot-readiness-real-input-sent";
        }

        if (!rehearsalOnly)
        {
            return "run-pilot-readiness-rehearsal-not-isolated";
        }

        // Operator review flags are checked only after all upstream evidence passes, in this fixed
        // order.
        if (!winFormsBaselineReviewed)
        {
            return "run-pilot-readiness-winforms-baseline-review-missing";
        }

        if (!winUiDryRunReviewed)
        {
            return "run-pilot-readiness-winui-dry-run-review-missing";
        }

        if (!actionLogReviewed)
        {
            return "run-pilot-readiness-action-log-review-missing";
        }

        if (!rollbackPlanReviewed)
        {
            return "run-pilot-readiness-rollback-review-missing";
        }

        if (!evidenceDifferencesResolved)
        {
            return "run-pilot-readiness-evidence-differences-unresolved";
        }

        if (!operatorConfirmed)
        {
            return "run-pilot-readiness-operator-confirmation-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// The joined source string puts the ready or blocked word first, then the stop reason, the
    /// four upstream ids and twelve boolean flags; changing this order or the separator changes
    /// every id produced.
    /// </summary>
    private static string CreateEvidenceId(
        bool canEnterPilotReview,
        string stopReason,
        string inputCutoverApprovalEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        string rehearsalEvidenceId,
        bool inputCutoverApproved,
        bool lineCaptureGateReady,
        bool environmentMatrixReady,
        bool rehearsalReady,
        bool rehearsalOnly,
        bool realInputSent,
        bool winFormsBaselineReviewed,
        bool winUiDryRunReviewed,
        bool actionLogReviewed,
        bool rollbackPlanReviewed,
        bool evidenceDifferencesResolved,
        bool operatorConfirmed)
    {
        const string separator = "|";
        string source = string.Join(
            separator,
            canEnterPilotReview ? "ready" : "blocked",
            stopReason ?? string.Empty,
            inputCutoverApprovalEvidenceId ?? string.Empty,
            lineCaptureGateEvidenceId ?? string.Empty,
            environmentMatrixEvidenceId ?? string.Empty,
            rehearsalEvidenceId ?? string.Empty,
            FormatBool(inputCutoverApproved),
            FormatBool(lineCaptureGateReady),
            FormatBool(environmentMatrixReady),
            FormatBool(rehearsalReady),
            FormatBool(rehearsalOnly),
            FormatBool(realInputSent),
            FormatBool(winFormsBaselineReviewed),
            FormatBool(winUiDryRunReviewed),
            FormatBool(actionLogReviewed),
            FormatBool(rollbackPlanReviewed),
            FormatBool(evidenceDifferencesResolved),
            FormatBool(operatorConfirmed));

        // SHA-256 yields 32 bytes; only the first 8 are used.
        byte[] hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(source));
        var builder = new System.Text.StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);
        // Each byte becomes two lowercase hex digits, for example 0x0A gives "0a", so 8 bytes give
        // 16 characters; invariant culture keeps the output the same on every locale.
        for (int index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Null, empty and whitespace-only values all count as having no text.
    /// </summary>
    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Fixed lowercase literals keep the hashed text stable, unlike bool.ToString, which returns
    /// "True" or "False".
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

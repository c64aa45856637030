/*
 * Turns a cut-over approval, evidence-loaded flags and a typed confirmation into the switch
 * evidence that the execution service uses as its first gate. Evaluate derives an approval flag
 * and a confirmation match, then walks a fixed sequence of checks to find the first one that
 * fails. Real execution is enabled only when no check fails. The result always reports WinUI Start
 * as not executable and supervision as required, and it carries an evidence id hashed with SHA-256
 * from the same flags and approval ids.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Run;

public sealed class RunRealExecutionSwitchService : IRunRealExecutionSwitchService
{
    /// <summary>
    /// Compared after trimming surrounding whitespace, using ordinal, case-sensitive equality. For
    /// example, "  ENABLE WINUI REAL EXECUTION " matches, while "enable winui real execution" does
    /// not.
    /// </summary>
    public const string ManualConfirmationPhrase = "ENABLE WINUI REAL EXECUTION";

    /// <summary>
    /// Differs from the execution service's prefix, so switch ids and execution ids can be told
    /// apart.
    /// </summary>
    private const string EvidenceIdPrefix = "run-real-execution-switch-";

    public RunRealExecutionSwitchEvidence Evaluate(RunRealExecutionSwitchRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var approval = request.InputCutoverApprovalEvidence;
        // Approval counts only if both of its flags are true and all four of its ids are
        // non-blank; a null approval fails the property pattern.
        var inputCutoverApproved = approval is { CanApproveInputCutover: true, RequiresFutureRealExecutionSwitch: true } &&
            string.IsNullOrWhiteSpace(approval.EvidenceId) is false &&
            string.IsNullOrWhiteSpace(approval.ReadinessEvidenceId) is false &&
            string.IsNullOrWhiteSpace(approval.LineCaptureGateEvidenceId) is false &&
            string.IsNullOrWhiteSpace(approval.EnvironmentMatrixEvidenceId) is false;
        var manualConfirmationMatches = string.Equals(
            request.ManualConfirmation.Trim(),
            ManualConfirmationPhrase,
            StringComparison.Ordinal);
        // The stop reason alone decides enablement: canEnableRealExecution is true exactly when it
        // is empty.
        var stopReason = ResolveStopReason(
            approval,
            inputCutoverApproved,
            request.ExplicitSwitchRequested,
            request.LineCaptureEvidenceBundleLoaded,
            request.EnvironmentSmokeMatrixEvidenceLoaded,
            request.OperatorAcknowledgedRollback,
            manualConfirmationMatches);
        var canEnableRealExecution = string.IsNullOrEmpty(stopReason);
        // Fixed at false whatever the checks return; even complete evidence leaves WinUI Start
        // disabled, as the success message states.
        var winUiStartCommandCanExecute = false;
        var message = ResolveMessage(stopReason, canEnableRealExecution);
        var evidenceId = CreateEvidenceId(
            inputCutoverApproved,
            request.ExplicitSwitchRequested,
            request.LineCaptureEvidenceBundleLoaded,
            request.EnvironmentSmokeMatrixEvidenceLoaded,
            request.OperatorAcknowledgedRollback,
            manualConfirmationMatches,
            approval?.EvidenceId ?? string.Empty,
            approval?.ReadinessEvidenceId ?? string.Empty,
            approval?.LineCaptureGateEvidenceId ?? string.Empty,
            approval?.EnvironmentMatrixEvidenceId ?? string.Empty,
            stopReason);

        // Supervision is always marked as required. The approval ids are copied with the same
        // empty fallbacks that were hashed into the evidence id.
        return new RunRealExecutionSwitchEvidence(
            canEnableRealExecution,
            winUiStartCommandCanExecute,
            inputCutoverApproved,
            request.ExplicitSwitchRequested,
            request.LineCaptureEvidenceBundleLoaded,
            request.EnvironmentSmokeMatrixEvidenceLoaded,
            request.OperatorAcknowledgedRollback,
            manualConfirmationMatches,
            requiresOperatorSupervision: true,
            message,
            approval?.EvidenceId ?? string.Empty,
            approval?.ReadinessEvidenceId ?? string.Empty,
            approval?.LineCaptureGateEvidenceId ?? string.Empty,
            approval?.EnvironmentMatrixEvidenceId ?? string.Empty,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Returns the first unmet condition in this order. A request missing both the rollback
    /// acknowledgement and the phrase reports only rollback-ack-missing. A null approval is
    /// reported apart from an incomplete one.
    /// </summary>
    private static string ResolveStopReason(
        RunInputCutoverApprovalEvidence? approval,
        bool inputCutoverApproved,
        bool explicitSwitchRequested,
        bool lineCaptureEvidenceBundleLoaded,
        bool environmentSmokeMatrixEvidenceLoaded,
        bool operatorAcknowledgedRollback,
        bool manualConfirmationMatches)
    {
        if (approval is null)
        {
            return "run-real-execution-switch-approval-missing";
        }

        if (inputCutoverApproved is false)
        {
            return "run-real-execution-switch-approval-blocked";
        }

        if (explicitSwitchRequested is false)
        {
            return "run-real-execution-switch-not-requested";
        }

        if (lineCaptureEvidenceBundleLoaded is false)
        {
            return "run-real-execution-switch-line-capture-bundle-missing";
        }

        if (environmentSmokeMatrixEvidenceLoaded is false)
        {
            return "run-real-execution-switch-environment-evidence-missing";
        }

        if (operatorAcknowledgedRollback is false)
        {
            return "run-real-execution-switch-rollback-ack-missing";
        }

        if (manualConfirmationMatches is false)
        {
            return "run-real-execution-switch-confirmation-mismatch";
        }

        return string.Empty;
    }

    /// <summary>
    /// Maps each stop reason to operator text; any reason not listed gets the generic blocked text.
    /// </summary>
    private static string ResolveMessage(string stopReason, bool canEnableRealExecution)
    {
        if (canEnableRealExecution)
        {
            return "Real execution switch evidence is complete. WinUI Start remains disabled until guarded adapter enablement and final production cutover approval are archived.";
        }

        return stopReason switch
        {
            "run-real-execution-switch-approval-missing" => "Input cutover approval evidence is missing.",
            "run-real-execution-switch-approval-blocked" => "Input cutover approval evidence is not complete.",
            "run-real-execution-switch-not-requested" => "Real execution switch has not been explicitly requested.",
            "run-real-execution-switch-line-capture-bundle-missing" => "LINE capture evidence bundle has not been loaded.",
            "run-real-execution-switch-environment-evidence-missing" => "Environment smoke matrix evidence has not been loaded.",
            "run-real-execution-switch-rollback-ack-missing" => "Rollback acknowledgement is missing.",
            "run-real-execution-switch-confirmation-mismatch" => "Manual confirmation phrase does not match.",
            _ => "Real execution switch evidence is blocked.",
        };
    }

    /// <summary>
    /// Same scheme as the execution service: fields joined with pipes in invariant form, then
    /// SHA-256, then the first 8 bytes as 16 lowercase hex characters. The argument order is part
    /// of the id.
    /// </summary>
    private static string CreateEvidenceId(
        bool inputCutoverApproved,
        bool explicitSwitchRequested,
        bool lineCaptureEvidenceBundleLoaded,
        bool environmentSmokeMatrixEvidenceLoaded,
        bool operatorAcknowledgedRollback,
        bool manualConfirmationMatches,
        string inputCutoverApprovalEvidenceId,
        string readinessEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        string stopReason)
    {
        var source = string.Join(
            "|",
            FormatBool(inputCutoverApproved),
            FormatBool(explicitSwitchRequested),
            FormatBool(lineCaptureEvidenceBundleLoaded),
            FormatBool(environmentSmokeMatrixEvidenceLoaded),
            FormatBool(operatorAcknowledgedRollback),
            FormatBool(manualConfirmationMatches),
            inputCutoverApprovalEvidenceId,
            readinessEvidenceId,
            lineCaptureGateEvidenceId,
            environmentMatrixEvidenceId,
            stopReason);
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(source));
        var builder = new StringBuilder(EvidenceIdPrefix.Length + 16);
        builder.Append(EvidenceIdPrefix);
        for (var index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Lowercase words match the convention of the execution service, so ids built from the same
    /// fields stay comparable across the two services.
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

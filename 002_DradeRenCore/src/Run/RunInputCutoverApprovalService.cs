/*
 * Evaluates whether a WinUI input cutover can be approved. It uses readiness evidence, three
 * review flags, an evidence-ID visibility flag, an operator flag and a typed confirmation phrase.
 * Evaluate works out whether readiness passed and whether the phrase matches, and
 * ResolveStopReason returns the first failing check in a fixed order. An empty stop reason means
 * approval. Every outcome is hashed with SHA-256 into a repeatable ID and returned in an immutable
 * evidence object whose start-command flag is false and whose future-switch flag is true in every
 * case.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Run;

/// <summary>
/// Immutable result. The constructor turns null strings into empty strings, so readers never see
/// null text.
/// </summary>
public sealed class RunInputCutoverApprovalEvidence
{
    public RunInputCutoverApprovalEvidence(
        bool canApproveInputCutover,
        bool winUiStartCommandCanExecute,
        bool requiresFutureRealExecutionSwitch,
        string? message,
        string? readinessEvidenceId,
        string? lineCaptureGateEvidenceId,
        string? environmentMatrixEvidenceId,
        bool readinessPassed,
        bool evidenceIdsVisible,
        bool lineCaptureEvidenceReviewed,
        bool environmentMatrixEvidenceReviewed,
        bool dryRunActionLogReviewed,
        bool manualConfirmationMatches,
        bool operatorConfirmed,
        string? evidenceId,
        string? stopReason)
    {
        CanApproveInputCutover = canApproveInputCutover;
        WinUiStartCommandCanExecute = winUiStartCommandCanExecute;
        RequiresFutureRealExecutionSwitch = requiresFutureRealExecutionSwitch;
        Message = message ?? string.Empty;
        ReadinessEvidenceId = readinessEvidenceId ?? string.Empty;
        LineCaptureGateEvidenceId = lineCaptureGateEvidenceId ?? string.Empty;
        EnvironmentMatrixEvidenceId = environmentMatrixEvidenceId ?? string.Empty;
        ReadinessPassed = readinessPassed;
        EvidenceIdsVisible = evidenceIdsVisible;
        LineCaptureEvidenceReviewed = lineCaptureEvidenceReviewed;
        EnvironmentMatrixEvidenceReviewed = environmentMatrixEvidenceReviewed;
        DryRunActionLogReviewed = dryRunActionLogReviewed;
        ManualConfirmationMatches = manualConfirmationMatches;
        OperatorConfirmed = operatorConfirmed;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanApproveInputCutover { get; }

    public bool WinUiStartCommandCanExecute { get; }

    public bool RequiresFutureRealExecutionSwitch { get; }

    public string Message { get; }

    public string ReadinessEvidenceId { get; }

    public string LineCaptureGateEvidenceId { get; }

    public string EnvironmentMatrixEvidenceId { get; }

    public bool ReadinessPassed { get; }

    public bool EvidenceIdsVisible { get; }

    public bool LineCaptureEvidenceReviewed { get; }

    public bool EnvironmentMatrixEvidenceReviewed { get; }

    public bool DryRunActionLogReviewed { get; }

    public bool ManualConfirmationMatches { get; }

    public bool OperatorConfirmed { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

/// <summary>
/// A null ManualConfirmation is stored as empty, which can never equal the confirmation phrase.
/// </summary>
public sealed class RunInputCutoverApprovalRequest
{
    public RunInputCutoverApprovalRequest(
        RunReadinessEvidence? readinessEvidence,
        bool evidenceIdsVisible,
        bool lineCaptureEvidenceReviewed,
        bool environmentMatrixEvidenceReviewed,
        bool dryRunActionLogReviewed,
        string? manualConfirmation,
        bool operatorConfirmed)
    {
        ReadinessEvidence = readinessEvidence;
        EvidenceIdsVisible = evidenceIdsVisible;
        LineCaptureEvidenceReviewed = lineCaptureEvidenceReviewed;
        EnvironmentMatrixEvidenceReviewed = environmentMatrixEvidenceReviewed;
        DryRunActionLogReviewed = dryRunActionLogReviewed;
        ManualConfirmation = manualConfirmation ?? string.Empty;
        OperatorConfirmed = operatorConfirmed;
    }

    public RunReadinessEvidence? ReadinessEvidence { get; }

    public bool EvidenceIdsVisible { get; }

    public bool LineCaptureEvidenceReviewed { get; }

    public bool EnvironmentMatrixEvidenceReviewed { get; }

    public bool DryRunActionLogReviewed { get; }

    public string ManualConfirmation { get; }

    public bool OperatorConfirmed { get; }
}

public sealed class RunInputCutoverApprovalService : IRunInputCutoverApprovalService
{
    /// <summary>
    /// Compared ordinally, so different case, extra spaces or trailing whitespace make the
    /// confirmation fail.
    /// </summary>
    public const string ManualConfirmationPhrase = "APPROVE WINUI INPUT CUTOVER";
    private const string EvidenceIdPrefix = "run-input-cutover-approval-";

    public RunInputCutoverApprovalEvidence Evaluate(RunInputCutoverApprovalRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var readiness = request.ReadinessEvidence;
        var readinessEvidenceId = readiness?.EvidenceId ?? string.Empty;
        var lineCaptureGateEvidenceId = readiness?.LineCaptureGateEvidenceId ?? string.Empty;
        var environmentMatrixEvidenceId = readiness?.EnvironmentMatrixEvidenceId ?? string.Empty;
        // Readiness must be ready for pilot review, must still demand disabled real input, and
        // must carry all three IDs. Comparing with == true turns a null readiness into false
        // without a separate check.
        var readinessPassed = readiness?.IsReadyForPilotReview == true
            && readiness.WinUiRealInputMustRemainDisabled
            && HasText(readinessEvidenceId)
            && HasText(lineCaptureGateEvidenceId)
            && HasText(environmentMatrixEvidenceId);
        // Visibility counts only once readiness passes. Since ResolveStopReason checks readiness
        // first, this mainly keeps the recorded flag from reading true when readiness failed.
        var evidenceIdsVisible = request.EvidenceIdsVisible && readinessPassed;
        var manualConfirmationMatches = string.Equals(
            request.ManualConfirmation,
            ManualConfirmationPhrase,
            StringComparison.Ordinal);
        // The first failing check decides the reason, so only one problem is reported even when
        // several flags are false.
        var stopReason = ResolveStopReason(
            readiness,
            readinessPassed,
            evidenceIdsVisible,
            request.LineCaptureEvidenceReviewed,
            request.EnvironmentMatrixEvidenceReviewed,
            request.DryRunActionLogReviewed,
            manualConfirmationMatches,
            request.OperatorConfirmed);
        var canApproveInputCutover = string.IsNullOrWhiteSpace(stopReason);
        // Every reviewer flag and ID goes into the hash, so changing any single input yields a
        // different evidence ID.
        var evidenceId = CreateEvidenceId(
            canApproveInputCutover,
            stopReason,
            readinessEvidenceId,
            lineCaptureGateEvidenceId,
            environmentMatrixEvidenceId,
            readinessPassed,
            evidenceIdsVisible,
            request.LineCaptureEvidenceReviewed,
            request.EnvironmentMatrixEvidenceReviewed,
            request.DryRunActionLogReviewed,
            manualConfirmationMatches,
            request.OperatorConfirmed);
        var message = canApproveInputCutover
            ? "Run input cutover approval evidence is complete. WinUI Start still requires a future explicit real-execution switch."
            : $"Run input cutover approval is blocked: {stopReason}.";

        // The false and true literals fill WinUiStartCommandCanExecute and
        // RequiresFutureRealExecutionSwitch, so approval here never enables Start by itself.
        return new RunInputCutoverApprovalEvidence(
            canApproveInputCutover,
            false,
            true,
            message,
            readinessEvidenceId,
            lineCaptureGateEvidenceId,
            environmentMatrixEvidenceId,
            readinessPassed,
            evidenceIdsVisible,
            request.LineCaptureEvidenceReviewed,
            request.EnvironmentMatrixEvidenceReviewed,
            request.DryRunActionLogReviewed,
            manualConfirmationMatches,
            request.OperatorConfirmed,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Order: missing readiness, failed readiness, hidden IDs, line-capture, environment and
    /// action-log reviews, the phrase, then operator confirmation.
    /// </summary>
    private static string ResolveStopReason(
        RunReadinessEvidence? readiness,
        bool readinessPassed,
        bool evidenceIdsVisible,
        bool lineCaptureEvidenceReviewed,
        bool environmentMatrixEvidenceReviewed,
        bool dryRunActionLogReviewed,
        bool manualConfirmationMatches,
        bool operatorConfirmed)
    {
        if (readiness is null)
        {
            return "run-input-cutover-readiness-missing";
        }

        if (!readinessPassed)
        {
            return "run-input-cutover-readiness-blocked";
        }

        if (!evidenceIdsVisible)
        {
            return "run-input-cutover-evidence-ids-hidden";
        }

        if (!lineCaptureEvidenceReviewed)
        {
            return "run-input-cutover-line-capture-review-missing";
        }

        if (!environmentMatrixEvidenceReviewed)
        {
            return "run-input-cutover-environment-review-missing";
        }

        if (!dryRunActionLogReviewed)
        {
            return "run-input-cutover-action-log-review-missing";
        }

        if (!manualConfirmationMatches)
        {
            return "run-input-cutover-confirmation-mismatch";
        }

        if (!operatorConfirmed)
        {
            return "run-input-cutover-operator-confirmation-missing";
        }

        return string.Empty;
    }

    private static string CreateEvidenceId(
        bool canApproveInputCutover,
        string stopReason,
        string readinessEvidenceId,
        string lineCaptureGateEvidenceId,
        string environmentMatrixEvidenceId,
        bool readinessPassed,
        bool evidenceIdsVisible,
        bool lineCaptureEvidenceReviewed,
        bool environmentMatrixEvidenceReviewed,
        bool dryRunActionLogReviewed,
        bool manualConfirmationMatches,
        bool operatorConfirmed)
    {
        // Fields are joined with a pipe in a fixed order. The outcome is written as approved or
        // blocked and the flags through FormatBool, so the text stays the same whatever the
        // culture.
        var sourceText = string.Join("|", new[]
        {
            canApproveInputCutover ? "approved" : "blocked",
            stopReason ?? string.Empty,
            readinessEvidenceId ?? string.Empty,
            lineCaptureGateEvidenceId ?? string.Empty,
            environmentMatrixEvidenceId ?? string.Empty,
            FormatBool(readinessPassed),
            FormatBool(evidenceIdsVisible),
            FormatBool(lineCaptureEvidenceReviewed),
            FormatBool(environmentMatrixEvidenceReviewed),
            FormatBool(dryRunActionLogReviewed),
            FormatBool(manualConfirmationMatches),
            FormatBool(operatorConfirmed)
        });

        // Hashes the UTF-8 bytes with SHA-256 and keeps the first 8 of its 32 bytes as two-digit
        // lowercase hex. This gives the prefix plus 16 characters; for example, a byte of 10
        // becomes 0a.
        using var sha256 = SHA256.Create();
        var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(sourceText));
        // Capacity is the exact final length: the prefix plus 8 bytes at two hex digits each.
        var builder = new StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);
        for (var i = 0; i < 8; i++)
        {
            builder.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));
        }
        return builder.ToString();
    }

    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Writes fixed lowercase words, unlike bool.ToString, which yields True and False.
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

/*
 * Decides whether a DREdit save cutover can be approved. The request carries production-enablement
 * evidence, three paths and caller flags. The service checks each flag against the data that must
 * back it, then picks the first failing gate in a fixed order as the stop reason. It approves only
 * when no gate fails. It also derives a repeatable evidence id by hashing the decision and every
 * effective input. The returned evidence always reports that the WinUI save command cannot execute
 * and that a future production-write switch is still required.
 */
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

/// <summary>
/// Input to the approval service. Null paths become empty strings, so the text checks and the hash
/// seed never see null. Evaluate treats a null EnablementEvidence as missing enablement.
/// </summary>
public sealed class DREditSaveCutoverApprovalRequest
{
    public DREditSaveCutoverApprovalRequest(
        DREditProductionSaveEnablementEvidence enablementEvidence,
        string? samplePath,
        string? backupPath,
        string? restorePreviewPath,
        bool evidenceIdsVisible,
        bool sampleIsAllowlisted,
        bool operatorConfirmed,
        bool restorePreviewVisible)
    {
        EnablementEvidence = enablementEvidence;
        SamplePath = samplePath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        RestorePreviewPath = restorePreviewPath ?? string.Empty;
        EvidenceIdsVisible = evidenceIdsVisible;
        SampleIsAllowlisted = sampleIsAllowlisted;
        OperatorConfirmed = operatorConfirmed;
        RestorePreviewVisible = restorePreviewVisible;
    }

    public DREditProductionSaveEnablementEvidence? EnablementEvidence { get; }

    public string SamplePath { get; }

    public string BackupPath { get; }

    public string RestorePreviewPath { get; }

    public bool EvidenceIdsVisible { get; }

    public bool SampleIsAllowlisted { get; }

    public bool OperatorConfirmed { get; }

    public bool RestorePreviewVisible { get; }
}

/// <summary>
/// Result of one evaluation. The gate flags here are the effective values after the service's
/// cross-checks, not the caller's raw flags. StopReason is empty only when CanApproveCutover is
/// true.
/// </summary>
public sealed class DREditSaveCutoverApprovalEvidence
{
    public DREditSaveCutoverApprovalEvidence(
        bool canApproveCutover,
        bool winUiSaveCommandCanExecute,
        bool requiresFutureProductionWriteSwitch,
        string message,
        string? productionEnablementEvidenceId,
        string? samplePath,
        string? backupPath,
        string? restorePreviewPath,
        bool productionEnablementPassed,
        bool evidenceIdsVisible,
        bool backupPathVisible,
        bool restorePreviewVisible,
        bool sampleIsAllowlisted,
        bool operatorConfirmed,
        string? evidenceId,
        string? stopReason)
    {
        CanApproveCutover = canApproveCutover;
        WinUiSaveCommandCanExecute = winUiSaveCommandCanExecute;
        RequiresFutureProductionWriteSwitch = requiresFutureProductionWriteSwitch;
        Message = message ?? string.Empty;
        ProductionEnablementEvidenceId = productionEnablementEvidenceId ?? string.Empty;
        SamplePath = samplePath ?? string.Empty;
        BackupPath = backupPath ?? string.Empty;
        RestorePreviewPath = restorePreviewPath ?? string.Empty;
        ProductionEnablementPassed = productionEnablementPassed;
        EvidenceIdsVisible = evidenceIdsVisible;
        BackupPathVisible = backupPathVisible;
        RestorePreviewVisible = restorePreviewVisible;
        SampleIsAllowlisted = sampleIsAllowlisted;
        OperatorConfirmed = operatorConfirmed;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool CanApproveCutover { get; }

    public bool WinUiSaveCommandCanExecute { get; }

    public bool RequiresFutureProductionWriteSwitch { get; }

    public string Message { get; }

    public string ProductionEnablementEvidenceId { get; }

    public string SamplePath { get; }

    public string BackupPath { get; }

    public string RestorePreviewPath { get; }

    public bool ProductionEnablementPassed { get; }

    public bool EvidenceIdsVisible { get; }

    public bool BackupPathVisible { get; }

    public bool RestorePreviewVisible { get; }

    public bool SampleIsAllowlisted { get; }

    public bool OperatorConfirmed { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }
}

public sealed class DREditSaveCutoverApprovalService : IDREditSaveCutoverApprovalService
{
    /// <summary>
    /// Prefix of every generated approval evidence id. The id is this prefix plus 16 lowercase hex
    /// characters.
    /// </summary>
    private const string EvidenceIdPrefix = "dredit-save-cutover-approval-";

    /// <summary>
    /// Computes every effective gate first, then derives the stop reason from them. The approval
    /// decision, evidence id and message all come from that one stop reason.
    /// </summary>
    public DREditSaveCutoverApprovalEvidence Evaluate(DREditSaveCutoverApprovalRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var enablement = request.EnablementEvidence;
        // Enablement passes only when both of its flags are true. A null enablement yields false
        // through the null-conditional comparison.
        var productionEnablementPassed = enablement?.CanEnableProductionSave == true
            && enablement.WinUiSaveCommandMustRemainDisabledUntilCutover;
        // The caller's visibility flag alone is not enough. All six ids on the enablement evidence
        // must also be non-blank.
        var evidenceIdsVisible = request.EvidenceIdsVisible && HasRequiredEvidenceIds(enablement);
        // Backup visibility depends only on the path having text; the request has no separate flag
        // for it.
        var backupPathVisible = HasText(request.BackupPath);
        var restorePreviewVisible = request.RestorePreviewVisible && HasText(request.RestorePreviewPath);
        var sampleIsAllowlisted = request.SampleIsAllowlisted && HasText(request.SamplePath);
        var operatorConfirmed = request.OperatorConfirmed;
        var stopReason = ResolveStopReason(
            enablement,
            productionEnablementPassed,
            evidenceIdsVisible,
            backupPathVisible,
            restorePreviewVisible,
            sampleIsAllowlisted,
            operatorConfirmed);
        // Approval is exactly the absence of a stop reason, so adding a gate only needs a new
        // branch in ResolveStopReason.
        var canApprove = string.IsNullOrWhiteSpace(stopReason);
        var productionEnablementEvidenceId = enablement?.EvidenceId ?? string.Empty;
        var evidenceId = CreateEvidenceId(
            canApprove,
            stopReason,
            productionEnablementEvidenceId,
            request,
            productionEnablementPassed,
            evidenceIdsVisible,
            backupPathVisible,
            restorePreviewVisible,
            sampleIsAllowlisted,
            operatorConfirmed);
        var message = canApprove
            ? "DREdit save cutover approval evidence is complete. WinUI production write still requires a future explicit production-write switch."
            : "DREdit save cutover approval is blocked: " + stopReason + ".";

        // The second and third arguments are fixed at false and true. Even an approved cutover
        // leaves the WinUI save command disabled and still needs the future switch.
        return new DREditSaveCutoverApprovalEvidence(
            canApprove,
            false,
            true,
            message,
            productionEnablementEvidenceId,
            request.SamplePath,
            request.BackupPath,
            request.RestorePreviewPath,
            productionEnablementPassed,
            evidenceIdsVisible,
            backupPathVisible,
            restorePreviewVisible,
            sampleIsAllowlisted,
            operatorConfirmed,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Returns the code of the first failing gate in this order: enablement missing, enablement
    /// blocked, evidence ids hidden, backup path, restore preview, sample allowlist, operator
    /// confirmation. An empty string means all gates passed. For example, with enablement passed
    /// but both the backup path and the operator confirmation missing, the result is the
    /// backup-path code.
    /// </summary>
    private static string ResolveStopReason(
        DREditProductionSaveEnablementEvidence? enablement,
        bool productionEnablementPassed,
        bool evidenceIdsVisible,
        bool backupPathVisible,
        bool restorePreviewVisible,
        bool sampleIsAllowlisted,
        bool operatorConfirmed)
    {
        if (enablement == null)
        {
            return "dredit-save-cutover-production-enablement-missing";
        }

        if (!productionEnablementPassed)
        {
            return "dredit-save-cutover-production-enablement-blocked";
        }

        if (!evidenceIdsVisible)
        {
            return "dredit-save-cutover-evidence-ids-hidden";
        }

        if (!backupPathVisible)
        {
            return "dredit-save-cutover-backup-path-missing";
        }

        if (!restorePreviewVisible)
        {
            return "dredit-save-cutover-restore-preview-missing";
        }

        if (!sampleIsAllowlisted)
        {
            return "dredit-save-cutover-sample-not-allowlisted";
        }

        return operatorConfirmed
            ? string.Empty
            : "dredit-save-cutover-operator-confirmation-missing";
    }

    /// <summary>
    /// All six ids must be present; a whitespace-only id counts as missing.
    /// </summary>
    private static bool HasRequiredEvidenceIds(DREditProductionSaveEnablementEvidence? enablement)
    {
        return enablement != null
            && HasText(enablement.EvidenceId)
            && HasText(enablement.RepresentativeSampleEvidenceId)
            && HasText(enablement.MutationParityEvidenceId)
            && HasText(enablement.ControlledSaveDryRunEvidenceId)
            && HasText(enablement.ControlledSaveWriteEvidenceId)
            && HasText(enablement.RollbackRehearsalEvidenceId);
    }

    /// <summary>
    /// Treats null, empty and whitespace-only strings alike as no text.
    /// </summary>
    private static bool HasText(string? value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// Joins the decision, stop reason, enablement id, three paths and six effective flags with
    /// "|". It hashes that text as UTF-8 with SHA-256. Identical inputs always give the same id,
    /// and a change to any field changes the seed.
    /// </summary>
    private static string CreateEvidenceId(
        bool canApproveCutover,
        string? stopReason,
        string? productionEnablementEvidenceId,
        DREditSaveCutoverApprovalRequest request,
        bool productionEnablementPassed,
        bool evidenceIdsVisible,
        bool backupPathVisible,
        bool restorePreviewVisible,
        bool sampleIsAllowlisted,
        bool operatorConfirmed)
    {
        var seed = string.Join(
            "|",
            canApproveCutover ? "approved" : "blocked",
            stopReason ?? string.Empty,
            productionEnablementEvidenceId ?? string.Empty,
            request.SamplePath,
            request.BackupPath,
            request.RestorePreviewPath,
            FormatBool(productionEnablementPassed),
            FormatBool(evidenceIdsVisible),
            FormatBool(backupPathVisible),
            FormatBool(restorePreviewVisible),
            FormatBool(sampleIsAllowlisted),
            FormatBool(operatorConfirmed));

        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(seed));
        // BitConverter writes the 32 hash bytes as 64 hex digits separated by dashes. Removing the
        // dashes and keeping the first 16 characters leaves the first 8 bytes.
        var suffix = BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        return EvidenceIdPrefix + suffix[..16];
    }

    /// <summary>
    /// Fixed lowercase literals keep the seed independent of bool.ToString, which would give "True"
    /// or "False".
    /// </summary>
    private static string FormatBool(bool value)
    {
        return value ? "true" : "false";
    }
}

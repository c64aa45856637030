/*
 * Decides whether a WinUI 3 migration may go on to a manual cutover approval review. It reads the
 * evidence manifest and the cutover safety review from the request. It finds the rollback-plan and
 * operator sign-off rows in the manifest and runs a fixed series of checks; the first failing
 * check supplies the stop reason. From these results it builds a list of missing rows, a readable
 * checklist and a deterministic hashed evidence ID, and returns them in one review object. The
 * class has no state, so each Evaluate call depends only on its request.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationManualApprovalReviewService : IWinUiMigrationManualApprovalReviewService
{
    /// <summary>
    /// Used both as the start of the hashed evidence ID and, followed by 16 hex characters, to set
    /// the builder's capacity in CreateEvidenceId.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-migration-manual-approval-";
    /// <summary>
    /// Manifest row keys, matched exactly by FindItem and also reported back in the missing-keys
    /// list.
    /// </summary>
    private const string RollbackPlanReviewKey = "rollback-plan-review";
    private const string OperatorSignOffKey = "operator-signoff";

    /// <summary>
    /// Every derived flag is computed once here and passed to each helper, so the stop reason, the
    /// checklist, the missing keys and the evidence ID all describe the same state. A null request
    /// throws; a null manifest or safety review is handled as not ready.
    /// </summary>
    public WinUiMigrationManualApprovalReview Evaluate(WinUiMigrationManualApprovalReviewRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        WinUiMigrationEvidenceManifest? manifest = request.Manifest;
        WinUiMigrationCutoverSafetyReview? safetyReview = request.CutoverSafetyReview;
        // Both lookups return null when the manifest is null, and every helper below treats a null
        // row as unsatisfied.
        WinUiMigrationEvidenceManifestItem? rollbackPlanReview = FindItem(manifest, RollbackPlanReviewKey);
        WinUiMigrationEvidenceManifestItem? operatorSignOff = FindItem(manifest, OperatorSignOffKey);

        // A missing manifest or safety review gives false here, not an exception.
        bool manifestReady = manifest?.CanEnterFieldAcceptance ?? false;
        bool safetyReviewReady = safetyReview?.CanRequestProductionCutoverReview ?? false;
        bool writesDisabled = manifest?.WinUiProductionWritesRemainDisabled ?? false;
        bool realInputDisabled = manifest?.WinUiRealInputRemainsDisabled ?? false;
        bool rollbackPlanReviewed = IsSatisfiedRequired(rollbackPlanReview);
        bool rollbackPathComplete = HasEvidencePath(rollbackPlanReview);
        bool rollbackIdComplete = HasEvidenceId(rollbackPlanReview);
        bool operatorSignOffRecorded = IsSatisfiedRequired(operatorSignOff);
        bool operatorPathComplete = HasEvidencePath(operatorSignOff);
        bool operatorIdComplete = HasEvidenceId(operatorSignOff);
        // The review is ready only when this returns an empty string.
        string stopReason = ResolveStopReason(
            manifest,
            safetyReview,
            request.WinUiProductionCutoverCommandReportedEnabled,
            writesDisabled,
            realInputDisabled,
            rollbackPlanReview,
            rollbackPlanReviewed,
            rollbackPathComplete,
            rollbackIdComplete,
            operatorSignOff,
            operatorSignOffRecorded,
            operatorPathComplete,
            operatorIdComplete);
        // Whitespace counts as empty here, but every reason that ResolveStopReason returns is
        // either empty or a non-blank code.
        bool canRequestManualCutoverApprovalReview = string.IsNullOrWhiteSpace(stopReason);
        IReadOnlyList<string> missingManualApprovalKeys = BuildMissingManualApprovalKeys(
            rollbackPlanReviewed,
            rollbackPathComplete,
            rollbackIdComplete,
            operatorSignOffRecorded,
            operatorPathComplete,
            operatorIdComplete);
        IReadOnlyList<string> checklistLines = BuildChecklistLines(
            canRequestManualCutoverApprovalReview,
            manifestReady,
            safetyReviewReady,
            request.WinUiProductionCutoverCommandReportedEnabled,
            writesDisabled,
            realInputDisabled,
            rollbackPlanReviewed,
            rollbackPathComplete,
            rollbackIdComplete,
            operatorSignOffRecorded,
            operatorPathComplete,
            operatorIdComplete,
            missingManualApprovalKeys,
            manifest?.EvidenceId ?? string.Empty,
            safetyReview?.EvidenceId ?? string.Empty,
            safetyReview?.StopReason ?? string.Empty,
            stopReason);
        // The argument order and values are hashed together, so any change in the approval state,
        // the evidence paths or the upstream IDs gives a different ID. Reordering these arguments
        // changes every ID that is produced.
        string evidenceId = CreateEvidenceId(
            canRequestManualCutoverApprovalReview,
            stopReason,
            manifest?.EvidenceId ?? string.Empty,
            safetyReview?.EvidenceId ?? string.Empty,
            safetyReview?.StopReason ?? string.Empty,
            writesDisabled,
            realInputDisabled,
            request.WinUiProductionCutoverCommandReportedEnabled,
            rollbackPlanReviewed,
            rollbackPlanReview?.EvidencePath ?? string.Empty,
            rollbackPlanReview?.EvidenceId ?? string.Empty,
            operatorSignOffRecorded,
            operatorSignOff?.EvidencePath ?? string.Empty,
            operatorSignOff?.EvidenceId ?? string.Empty);
        // When blocked, the stop reason code is embedded, e.g. "WinUI 3 manual approval review is
        // blocked: winui3-migration-manual-approval-command-enabled.".
        string message = canRequestManualCutoverApprovalReview
            ? "WinUI 3 manual cutover approval review can be requested. Production cutover remains disabled until a separate guarded switch is implemented."
            : "WinUI 3 manual approval review is blocked: " + stopReason + ".";

        // The three cutover-command fields are constants, so the result reports the command as
        // non-executable even when the review is ready.
        return new WinUiMigrationManualApprovalReview(
            canRequestManualCutoverApprovalReview: canRequestManualCutoverApprovalReview,
            manifestReady: manifestReady,
            cutoverSafetyReviewReady: safetyReviewReady,
            rollbackPlanReviewed: rollbackPlanReviewed,
            rollbackPlanEvidencePathComplete: rollbackPathComplete,
            rollbackPlanEvidenceIdComplete: rollbackIdComplete,
            operatorSignOffRecorded: operatorSignOffRecorded,
            operatorSignOffEvidencePathComplete: operatorPathComplete,
            operatorSignOffEvidenceIdComplete: operatorIdComplete,
            winUiProductionWritesRemainDisabled: writesDisabled,
            winUiRealInputRemainsDisabled: realInputDisabled,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            requiresFutureProductionCutoverSwitch: true,
            manifestEvidenceId: manifest?.EvidenceId ?? string.Empty,
            cutoverSafetyEvidenceId: safetyReview?.EvidenceId ?? string.Empty,
            rollbackPlanEvidenceId: rollbackPlanReview?.EvidenceId ?? string.Empty,
            operatorSignOffEvidenceId: operatorSignOff?.EvidenceId ?? string.Empty,
            missingManualApprovalKeys: missingManualApprovalKeys,
            checklistLines: checklistLines,
            message: message,
            evidenceId: evidenceId,
            stopReason: stopReason);
    }

    /// <summary>
    /// Returns the first row whose key matches exactly and is case-sensitive; any later duplicate
    /// rows are ignored.
    /// </summary>
    private static WinUiMigrationEvidenceManifestItem? FindItem(WinUiMigrationEvidenceManifest? manifest, string key)
    {
        return manifest?.Items.FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.Ordinal));
    }

    /// <summary>
    /// The checks run in a fixed priority order: missing manifest, command reported enabled,
    /// writes, real input, rollback row, operator row and then the safety review. Only the first
    /// failure is reported. For example, a row with Satisfied true and an EvidencePath but a blank
    /// EvidenceId returns the "-id-missing" code for that row.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationCutoverSafetyReview? safetyReview,
        bool winUiProductionCutoverCommandReportedEnabled,
        bool writesDisabled,
        bool realInputDisabled,
        WinUiMigrationEvidenceManifestItem? rollbackPlanReview,
        bool rollbackPlanReviewed,
        bool rollbackPathComplete,
        bool rollbackIdComplete,
        WinUiMigrationEvidenceManifestItem? operatorSignOff,
        bool operatorSignOffRecorded,
        bool operatorPathComplete,
        bool operatorIdComplete)
    {
        // This is checked first because writesDisabled and realInputDisabled are also false when
        // the manifest is null, and the more specific cause should be reported.
        if (manifest is null)
        {
            return "winui3-migration-manual-approval-manifest-missing";
        }

        if (winUiProductionCutoverCommandReportedEnabled)
        {
            return "winui3-migration-manual-approval-command-enabled";
        }

        if (!writesDisabled)
        {
            return "winui3-migration-manual-approval-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-migration-manual-approval-real-input-enabled";
        }

        // A row that exists but is not marked Required counts as missing, even if it is Satisfied.
        if (rollbackPlanReview is null || !rollbackPlanReview.Required || !rollbackPlanReviewed)
        {
            return "winui3-migration-manual-approval-rollback-plan-review-missing";
        }

        if (!rollbackPathComplete)
        {
            return "winui3-migration-manual-approval-rollback-plan-review-path-missing";
        }

        if (!rollbackIdComplete)
        {
            return "winui3-migration-manual-approval-rollback-plan-review-id-missing";
        }

        if (operatorSignOff is null || !operatorSignOff.Required || !operatorSignOffRecorded)
        {
            return "winui3-migration-manual-approval-operator-signoff-missing";
        }

        if (!operatorPathComplete)
        {
            return "winui3-migration-manual-approval-operator-signoff-path-missing";
        }

        if (!operatorIdComplete)
        {
            return "winui3-migration-manual-approval-operator-signoff-id-missing";
        }

        // The safety review is checked last, so a manifest problem hides a missing or blocked
        // safety review.
        if (safetyReview is null)
        {
            return "winui3-migration-manual-approval-safety-review-missing";
        }

        // An empty string is the only ready result.
        return safetyReview.CanRequestProductionCutoverReview
            ? string.Empty
            : "winui3-migration-manual-approval-safety-review-blocked";
    }

    /// <summary>
    /// Each row appears at most once, in the order rollback then operator, whatever part of it
    /// failed. If both rows fail, for example, this returns ["rollback-plan-review",
    /// "operator-signoff"].
    /// </summary>
    private static IReadOnlyList<string> BuildMissingManualApprovalKeys(
        bool rollbackPlanReviewed,
        bool rollbackPathComplete,
        bool rollbackIdComplete,
        bool operatorSignOffRecorded,
        bool operatorPathComplete,
        bool operatorIdComplete)
    {
        List<string> missing = [];

        if (!rollbackPlanReviewed || !rollbackPathComplete || !rollbackIdComplete)
        {
            missing.Add(RollbackPlanReviewKey);
        }

        if (!operatorSignOffRecorded || !operatorPathComplete || !operatorIdComplete)
        {
            missing.Add(OperatorSignOffKey);
        }

        return missing;
    }

    /// <summary>
    /// Produces 17 lines in a fixed order for display. Two of the lines are constants that match
    /// the constants set on the result.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        bool canRequestManualCutoverApprovalReview,
        bool manifestReady,
        bool safetyReviewReady,
        bool winUiProductionCutoverCommandReportedEnabled,
        bool writesDisabled,
        bool realInputDisabled,
        bool rollbackPlanReviewed,
        bool rollbackPathComplete,
        bool rollbackIdComplete,
        bool operatorSignOffRecorded,
        bool operatorPathComplete,
        bool operatorIdComplete,
        IReadOnlyList<string> missingManualApprovalKeys,
        string manifestEvidenceId,
        string safetyEvidenceId,
        string safetyStopReason,
        string stopReason)
    {
        // When the review is ready, the stop reason is empty, so the last line reads "Manual
        // approval stop reason: (unknown)".
        return
        [
            "Manual approval review: " + (canRequestManualCutoverApprovalReview ? "Ready" : "Blocked"),
            $"Field acceptance manifest: {FormatBoolean(manifestReady)} ({FormatUnknown(manifestEvidenceId)})",
            $"Cutover safety review: {FormatBoolean(safetyReviewReady)} ({FormatUnknown(safetyEvidenceId)})",
            "Rollback plan reviewed: " + FormatBoolean(rollbackPlanReviewed),
            "Rollback evidence path complete: " + FormatBoolean(rollbackPathComplete),
            "Rollback evidence ID complete: " + FormatBoolean(rollbackIdComplete),
            "Operator sign-off recorded: " + FormatBoolean(operatorSignOffRecorded),
            "Operator sign-off evidence path complete: " + FormatBoolean(operatorPathComplete),
            "Operator sign-off evidence ID complete: " + FormatBoolean(operatorIdComplete),
            "Production writes disabled: " + FormatBoolean(writesDisabled),
            "Real input disabled: " + FormatBoolean(realInputDisabled),
            "Production cutover command reported enabled: " + FormatBoolean(winUiProductionCutoverCommandReportedEnabled),
            "Production cutover command: Disabled",
            "Future production cutover switch required: Yes",
            "Missing manual approval rows: " + FormatKeys(missingManualApprovalKeys),
            "Safety stop reason: " + FormatUnknown(safetyStopReason),
            "Manual approval stop reason: " + FormatUnknown(stopReason)
        ];
    }

    /// <summary>
    /// A row counts only if it is both Required and Satisfied.
    /// </summary>
    private static bool IsSatisfiedRequired(WinUiMigrationEvidenceManifestItem? item)
    {
        return item is not null && item.Required && item.Satisfied;
    }

    /// <summary>
    /// The path and the ID are checked separately from Satisfied, so a satisfied row can still be
    /// reported as incomplete.
    /// </summary>
    private static bool HasEvidencePath(WinUiMigrationEvidenceManifestItem? item)
    {
        return item is not null && !string.IsNullOrWhiteSpace(item.EvidencePath);
    }

    private static bool HasEvidenceId(WinUiMigrationEvidenceManifestItem? item)
    {
        return item is not null && !string.IsNullOrWhiteSpace(item.EvidenceId);
    }

    /// <summary>
    /// Gives a deterministic ID: the same inputs always produce the same ID.
    /// </summary>
    private static string CreateEvidenceId(params object[] values)
    {
        // Booleans become "True" or "False", and values are joined with "|". An empty value and a
        // missing value both give an empty field, so they hash the same.
        string input = string.Join(
            "|",
            values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)));
        using SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
        // Capacity is the prefix plus 16 characters: 8 hash bytes at two hex digits each.
        StringBuilder builder = new(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);

        // Only the first 8 of the 32 SHA-256 bytes are used. Each byte is written as lowercase hex
        // with two digits, so byte 5 gives "05".
        for (int index = 0; index < 8; index++)
        {
            builder.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// An empty list shows as "None"; otherwise the keys are joined with commas, e.g.
    /// "rollback-plan-review, operator-signoff".
    /// </summary>
    private static string FormatKeys(IReadOnlyList<string> values)
    {
        return values.Count == 0
            ? "None"
            : string.Join(", ", values);
    }

    /// <summary>
    /// Blank or whitespace-only IDs and reasons are shown as "(unknown)" instead of an empty field.
    /// </summary>
    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? "(unknown)"
            : value;
    }
}

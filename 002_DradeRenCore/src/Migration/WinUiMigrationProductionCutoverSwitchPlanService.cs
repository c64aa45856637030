/*
 * Decides whether a WinUI 3 production cutover switch design review may be requested. Its inputs
 * are a field-acceptance manifest, a cutover safety review, a manual approval review,
 * candidate-package and rollback details, and an operator confirmation phrase. Evaluate turns
 * these into booleans once and passes the same flags to four helpers: ResolveStopReason for the
 * first blocking reason, BuildMissingSwitchPlanKeys for every incomplete item, BuildChecklistLines
 * for a fixed report and CreateEvidenceId for a hash-based identifier. Readiness means only that
 * the stop reason is empty. The returned plan always reports the cutover command as non-executable
 * and still needing a later guarded implementation.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// Stateless evaluator: every helper is static and Evaluate reads only its request, so one instance
/// can serve any number of calls.
/// </summary>
public sealed class WinUiMigrationProductionCutoverSwitchPlanService : IWinUiMigrationProductionCutoverSwitchPlanService
{
    /// <summary>
    /// Compared with the request's OperatorConfirmation after trimming surrounding whitespace,
    /// using ordinal comparison, so case and inner characters must match exactly; for example "
    /// REVIEW_WINUI3_CUTOVER_SWITCH_DESIGN " is accepted but a lower-case variant is not.
    /// </summary>
    public const string OperatorConfirmationPhrase = "REVIEW_WINUI3_CUTOVER_SWITCH_DESIGN";

    /// <summary>
    /// Leading part of every generated evidence ID; CreateEvidenceId appends 16 lower-case hex
    /// characters to these 29 characters, giving a 45-character ID.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-migration-switch-plan-";

    /// <summary>
    /// Computes each flag once and reuses it in every helper, so the stop reason, missing-key list,
    /// checklist and evidence ID cannot disagree about the same input.
    /// </summary>
    public WinUiMigrationProductionCutoverSwitchPlan Evaluate(WinUiMigrationProductionCutoverSwitchPlanRequest request)
    {
        // A null request throws ArgumentNullException; the three nested reviews may be null
        // instead, and each is then treated as not ready.
        ArgumentNullException.ThrowIfNull(request);

        // A missing manifest or review collapses to false through ?? false, so readiness needs the
        // object to exist and to report true.
        var manifestReady = request.Manifest?.CanEnterFieldAcceptance ?? false;
        var safetyReviewReady = request.CutoverSafetyReview?.CanRequestProductionCutoverReview ?? false;
        var manualApprovalReviewReady = request.ManualApprovalReview?.CanRequestManualCutoverApprovalReview ?? false;
        // Whitespace-only values count as incomplete, the same as null or empty; only completeness
        // is judged here, while the actual path text goes into the evidence hash.
        var candidatePackagePathComplete = !string.IsNullOrWhiteSpace(request.CandidatePackagePath);
        var candidatePackageEvidenceIdComplete = !string.IsNullOrWhiteSpace(request.CandidatePackageEvidenceId);
        var rollbackBaselinePathComplete = !string.IsNullOrWhiteSpace(request.RollbackBaselinePath);
        var rollbackRunbookPathComplete = !string.IsNullOrWhiteSpace(request.RollbackRunbookPath);
        // Without a manifest these safety flags are false, which would read as writes or input
        // being enabled; ResolveStopReason checks for the missing manifest first, so that case
        // reports manifest-missing instead.
        var productionWritesDisabled = request.Manifest?.WinUiProductionWritesRemainDisabled ?? false;
        var realInputDisabled = request.Manifest?.WinUiRealInputRemainsDisabled ?? false;
        var operatorConfirmationAccepted = request.OperatorConfirmation.Trim().Equals(
            OperatorConfirmationPhrase,
            StringComparison.Ordinal);
        // Finds the first failing check in a fixed priority order; an empty string means nothing
        // blocks.
        var stopReason = ResolveStopReason(
            request.Manifest,
            request.CutoverSafetyReview,
            request.ManualApprovalReview,
            manifestReady,
            safetyReviewReady,
            manualApprovalReviewReady,
            request.WinUiProductionCutoverCommandReportedEnabled,
            productionWritesDisabled,
            realInputDisabled,
            candidatePackagePathComplete,
            candidatePackageEvidenceIdComplete,
            rollbackBaselinePathComplete,
            rollbackRunbookPathComplete,
            request.RollbackCommandReviewed,
            operatorConfirmationAccepted);
        // Ready exactly when no stop reason was found; ResolveStopReason returns either a literal
        // code or an empty string.
        var canRequestProductionCutoverSwitchDesignReview = string.IsNullOrWhiteSpace(stopReason);
        // Lists every incomplete item, not just the first. The command-enabled, writes and
        // real-input conditions have no key here, so a plan blocked only by one of those has an
        // empty list but a non-empty stop reason.
        var missingSwitchPlanKeys = BuildMissingSwitchPlanKeys(
            manifestReady,
            safetyReviewReady,
            manualApprovalReviewReady,
            candidatePackagePathComplete,
            candidatePackageEvidenceIdComplete,
            rollbackBaselinePathComplete,
            rollbackRunbookPathComplete,
            request.RollbackCommandReviewed,
            operatorConfirmationAccepted);
        // Passes the nested reviews' own stop reasons through, so the report shows why an upstream
        // review was blocked next to this plan's stop reason.
        var checklistLines = BuildChecklistLines(
            canRequestProductionCutoverSwitchDesignReview,
            manifestReady,
            safetyReviewReady,
            manualApprovalReviewReady,
            candidatePackagePathComplete,
            candidatePackageEvidenceIdComplete,
            rollbackBaselinePathComplete,
            rollbackRunbookPathComplete,
            request.RollbackCommandReviewed,
            operatorConfirmationAccepted,
            productionWritesDisabled,
            realInputDisabled,
            request.WinUiProductionCutoverCommandReportedEnabled,
            request.Manifest?.EvidenceId ?? string.Empty,
            request.CutoverSafetyReview?.EvidenceId ?? string.Empty,
            request.ManualApprovalReview?.EvidenceId ?? string.Empty,
            request.CutoverSafetyReview?.StopReason ?? string.Empty,
            request.ManualApprovalReview?.StopReason ?? string.Empty,
            missingSwitchPlanKeys,
            stopReason);
        // The ID depends on the stop reason, the source evidence IDs, the safety flags, the raw
        // candidate and rollback strings and whether the confirmation matched, but not on the
        // confirmation text itself. Identical inputs give an identical ID, and changing any of
        // them changes it.
        var evidenceId = CreateEvidenceId(
            canRequestProductionCutoverSwitchDesignReview,
            stopReason,
            request.Manifest?.EvidenceId ?? string.Empty,
            request.CutoverSafetyReview?.EvidenceId ?? string.Empty,
            request.ManualApprovalReview?.EvidenceId ?? string.Empty,
            productionWritesDisabled,
            realInputDisabled,
            request.WinUiProductionCutoverCommandReportedEnabled,
            request.CandidatePackagePath,
            request.CandidatePackageEvidenceId,
            request.RollbackBaselinePath,
            request.RollbackRunbookPath,
            request.RollbackCommandReviewed,
            operatorConfirmationAccepted);
        // The stop reason code is embedded verbatim in the blocked message, e.g. "...is blocked:
        // winui3-migration-switch-plan-manifest-missing."
        var message = canRequestProductionCutoverSwitchDesignReview
            ? "WinUI 3 production cutover switch design review can be requested. Production cutover remains disabled until a separate guarded implementation is added."
            : $"WinUI 3 production cutover switch design review is blocked: {stopReason}.";

        // The three command flags are fixed literals: even a fully ready plan reports that the
        // cutover command cannot execute, must stay disabled and needs a later guarded
        // implementation.
        return new WinUiMigrationProductionCutoverSwitchPlan(
            canRequestProductionCutoverSwitchDesignReview,
            manifestReady,
            safetyReviewReady,
            manualApprovalReviewReady,
            candidatePackagePathComplete,
            candidatePackageEvidenceIdComplete,
            rollbackBaselinePathComplete,
            rollbackRunbookPathComplete,
            request.RollbackCommandReviewed,
            operatorConfirmationAccepted,
            productionWritesDisabled,
            realInputDisabled,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            requiresFutureGuardedProductionCutoverImplementation: true,
            request.Manifest?.EvidenceId ?? string.Empty,
            request.CutoverSafetyReview?.EvidenceId ?? string.Empty,
            request.ManualApprovalReview?.EvidenceId ?? string.Empty,
            request.CandidatePackageEvidenceId,
            missingSwitchPlanKeys,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Returns the first failed condition as a code. The checks run in this order: manifest
    /// present, command not reported enabled, production writes disabled, real input disabled,
    /// manifest ready, each review present and then ready, the four candidate and rollback fields,
    /// rollback command review, and finally operator confirmation. Example: if a manifest is
    /// present, the command is reported enabled and the safety review is null, the result is the
    /// command-enabled code because that check comes earlier.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationCutoverSafetyReview? safetyReview,
        WinUiMigrationManualApprovalReview? manualApprovalReview,
        bool manifestReady,
        bool safetyReviewReady,
        bool manualApprovalReviewReady,
        bool winUiProductionCutoverCommandReportedEnabled,
        bool writesDisabled,
        bool realInputDisabled,
        bool candidatePackagePathComplete,
        bool candidatePackageEvidenceIdComplete,
        bool rollbackBaselinePathComplete,
        bool rollbackRunbookPathComplete,
        bool rollbackCommandReviewed,
        bool operatorConfirmationAccepted)
    {
        // Checked before the writes and input flags because those flags read false whenever the
        // manifest is null.
        if (manifest is null)
        {
            return "winui3-migration-switch-plan-manifest-missing";
        }

        // Safety conditions come before any readiness check, so an enabled command, enabled writes
        // or enabled real input is reported even when reviews are also missing.
        if (winUiProductionCutoverCommandReportedEnabled)
        {
            return "winui3-migration-switch-plan-command-enabled";
        }

        if (!writesDisabled)
        {
            return "winui3-migration-switch-plan-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-migration-switch-plan-real-input-enabled";
        }

        if (!manifestReady)
        {
            return "winui3-migration-switch-plan-manifest-blocked";
        }

        // Null and not-ready have separate codes for each review; null is tested first because the
        // ready flag is also false for a null review.
        if (safetyReview is null)
        {
            return "winui3-migration-switch-plan-safety-review-missing";
        }

        if (!safetyReviewReady)
        {
            return "winui3-migration-switch-plan-safety-review-blocked";
        }

        if (manualApprovalReview is null)
        {
            return "winui3-migration-switch-plan-manual-approval-missing";
        }

        if (!manualApprovalReviewReady)
        {
            return "winui3-migration-switch-plan-manual-approval-blocked";
        }

        if (!candidatePackagePathComplete)
        {
            return "winui3-migration-switch-plan-candidate-package-path-missing";
        }

        if (!candidatePackageEvidenceIdComplete)
        {
            return "winui3-migration-switch-plan-candidate-package-evidence-id-missing";
        }

        if (!rollbackBaselinePathComplete)
        {
            return "winui3-migration-switch-plan-rollback-baseline-path-missing";
        }

        if (!rollbackRunbookPathComplete)
        {
            return "winui3-migration-switch-plan-rollback-runbook-path-missing";
        }

        if (!rollbackCommandReviewed)
        {
            return "winui3-migration-switch-plan-rollback-command-review-missing";
        }

        // Reaching here means every earlier check passed; the empty string is the ready signal
        // that Evaluate tests.
        return operatorConfirmationAccepted
            ? string.Empty
            : "winui3-migration-switch-plan-operator-confirmation-missing";
    }

    /// <summary>
    /// Adds one key per false flag, in the same order as the checklist; if every flag is true the
    /// list is empty.
    /// </summary>
    private static IReadOnlyList<string> BuildMissingSwitchPlanKeys(
        bool manifestReady,
        bool safetyReviewReady,
        bool manualApprovalReviewReady,
        bool candidatePackagePathComplete,
        bool candidatePackageEvidenceIdComplete,
        bool rollbackBaselinePathComplete,
        bool rollbackRunbookPathComplete,
        bool rollbackCommandReviewed,
        bool operatorConfirmationAccepted)
    {
        var keys = new List<string>();
        AddMissing(keys, "field-acceptance-manifest", manifestReady);
        AddMissing(keys, "cutover-safety-review", safetyReviewReady);
        AddMissing(keys, "manual-approval-review", manualApprovalReviewReady);
        AddMissing(keys, "candidate-package-path", candidatePackagePathComplete);
        AddMissing(keys, "candidate-package-evidence-id", candidatePackageEvidenceIdComplete);
        AddMissing(keys, "rollback-baseline-path", rollbackBaselinePathComplete);
        AddMissing(keys, "rollback-runbook-path", rollbackRunbookPathComplete);
        AddMissing(keys, "rollback-command-review", rollbackCommandReviewed);
        AddMissing(keys, "operator-confirmation", operatorConfirmationAccepted);
        return keys;
    }

    /// <summary>
    /// Appends the key only when its flag is false; each key is passed exactly once, so the list
    /// holds no duplicates.
    /// </summary>
    private static void AddMissing(List<string> keys, string key, bool complete)
    {
        if (!complete)
        {
            keys.Add(key);
        }
    }

    /// <summary>
    /// Produces 19 lines in a fixed order. The cutover-command and future-implementation lines are
    /// constant text matching the fixed flags in the returned plan, and blank evidence IDs and stop
    /// reasons print as (unknown).
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        bool canRequestProductionCutoverSwitchDesignReview,
        bool manifestReady,
        bool safetyReviewReady,
        bool manualApprovalReviewReady,
        bool candidatePackagePathComplete,
        bool candidatePackageEvidenceIdComplete,
        bool rollbackBaselinePathComplete,
        bool rollbackRunbookPathComplete,
        bool rollbackCommandReviewed,
        bool operatorConfirmationAccepted,
        bool writesDisabled,
        bool realInputDisabled,
        bool winUiProductionCutoverCommandReportedEnabled,
        string manifestEvidenceId,
        string safetyEvidenceId,
        string manualApprovalEvidenceId,
        string safetyStopReason,
        string manualApprovalStopReason,
        IReadOnlyList<string> missingSwitchPlanKeys,
        string stopReason)
    {
        return
        [
            $"Production cutover switch design review: {(canRequestProductionCutoverSwitchDesignReview ? "Ready" : "Blocked")}",
            $"Field acceptance manifest: {FormatBoolean(manifestReady)} ({FormatUnknown(manifestEvidenceId)})",
            $"Cutover safety review: {FormatBoolean(safetyReviewReady)} ({FormatUnknown(safetyEvidenceId)})",
            $"Manual approval review: {FormatBoolean(manualApprovalReviewReady)} ({FormatUnknown(manualApprovalEvidenceId)})",
            $"Candidate package path complete: {FormatBoolean(candidatePackagePathComplete)}",
            $"Candidate package evidence ID complete: {FormatBoolean(candidatePackageEvidenceIdComplete)}",
            $"Rollback baseline path complete: {FormatBoolean(rollbackBaselinePathComplete)}",
            $"Rollback runbook path complete: {FormatBoolean(rollbackRunbookPathComplete)}",
            $"Rollback command reviewed: {FormatBoolean(rollbackCommandReviewed)}",
            $"Operator confirmation accepted: {FormatBoolean(operatorConfirmationAccepted)}",
            $"Production writes disabled: {FormatBoolean(writesDisabled)}",
            $"Real input disabled: {FormatBoolean(realInputDisabled)}",
            $"Production cutover command reported enabled: {FormatBoolean(winUiProductionCutoverCommandReportedEnabled)}",
            "Production cutover command: Disabled",
            "Future guarded production cutover implementation required: Yes",
            $"Missing switch plan items: {FormatKeys(missingSwitchPlanKeys)}",
            $"Safety stop reason: {FormatUnknown(safetyStopReason)}",
            $"Manual approval stop reason: {FormatUnknown(manualApprovalStopReason)}",
            $"Switch plan stop reason: {FormatUnknown(stopReason)}"
        ];
    }

    /// <summary>
    /// Joins the values' invariant-culture strings with '|', hashes the UTF-8 bytes with SHA-256
    /// and keeps the first 8 of the 32 hash bytes as hex. Booleans render as True or False and a
    /// null value becomes an empty segment, so the ID does not vary with the current culture.
    /// </summary>
    private static string CreateEvidenceId(params object[] values)
    {
        var payload = string.Join("|", values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)));
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        // Capacity is sized for the prefix plus the 16 hex characters, so the builder never needs
        // to grow.
        var builder = new StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);
        for (var index = 0; index < 8; index++)
        {
            // "x2" gives exactly two lower-case digits per byte and pads small values; for
            // example, byte 10 becomes 0a and byte 255 becomes ff.
            builder.Append(bytes[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    /// <summary>
    /// An empty key list prints as None rather than as an empty string.
    /// </summary>
    private static string FormatKeys(IReadOnlyList<string> values)
    {
        return values.Count == 0 ? "None" : string.Join(", ", values);
    }

    /// <summary>
    /// Null, empty or whitespace-only text prints as (unknown); for example, the empty evidence ID
    /// substituted for a missing review.
    /// </summary>
    private static string FormatUnknown(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }
}

/*
 * Imports a field evidence collection plan from a directory into the migration evidence manifest.
 * ImportFromPlanDirectory builds a default manifest from the caller's evidence items and stops if
 * either caller safety flag is open. It then loads the plan and stops if the plan's own gates are
 * open. Otherwise it walks each plan row and applies rows whose key is in the manifest and that
 * pass ResolvePlanItemSkipReason, overlaying them on the manifest by key. The merged items go to
 * the evidence import service, and its failed count decides success. Every exit returns a result
 * with counts, a message and a stop reason.
 */
using System.Linq;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlanImportService : IWinUiMigrationFieldEvidenceCollectionPlanImportService
{
    /// <summary>
    /// Stop reason codes placed in results; a successful import reports an empty stop reason
    /// instead.
    /// </summary>
    private const string SafetyGateOpenStopReason = "winui3-field-evidence-plan-import-safety-gate-open";
    private const string NoCompleteItemsStopReason = "winui3-field-evidence-plan-import-no-complete-items";
    private const string LoadableEvidenceFailedStopReason = "winui3-field-evidence-plan-import-loadable-evidence-failed";
    private const string KeyNotInManifestStopReason = "winui3-field-evidence-plan-import-key-not-in-manifest";
    private const string NotRequiredStopReason = "winui3-field-evidence-plan-import-item-not-required";
    private const string IncompleteItemStopReason = "winui3-field-evidence-plan-import-item-incomplete";
    private const string MissingEvidencePathStopReason = "winui3-field-evidence-plan-import-evidence-path-missing";
    private const string MissingEvidenceIdStopReason = "winui3-field-evidence-plan-import-evidence-id-missing";

    private readonly IWinUiMigrationEvidenceManifestService manifestService;
    private readonly IWinUiMigrationEvidenceImportService evidenceImportService;
    private readonly IWinUiMigrationFieldEvidenceCollectionPlanFileService planFileService;

    /// <summary>
    /// Chains to the next constructor with a new default manifest service.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportService()
        : this(new WinUiMigrationEvidenceManifestService())
    {
    }

    /// <summary>
    /// The same manifest service instance is used directly and is also handed to the evidence
    /// import service, so both work against one manifest service.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportService(IWinUiMigrationEvidenceManifestService manifestService)
        : this(
            manifestService,
            new WinUiMigrationEvidenceImportService(manifestService),
            new WinUiMigrationFieldEvidenceCollectionPlanFileService())
    {
    }

    public WinUiMigrationFieldEvidenceCollectionPlanImportService(
        IWinUiMigrationEvidenceManifestService manifestService,
        IWinUiMigrationEvidenceImportService evidenceImportService,
        IWinUiMigrationFieldEvidenceCollectionPlanFileService planFileService)
    {
        this.manifestService = manifestService ?? throw new ArgumentNullException(nameof(manifestService));
        this.evidenceImportService = evidenceImportService ?? throw new ArgumentNullException(nameof(evidenceImportService));
        this.planFileService = planFileService ?? throw new ArgumentNullException(nameof(planFileService));
    }

    /// <summary>
    /// Default arguments keep both safety flags closed; passing false for either makes the call
    /// return a stopped result without reading the plan directory.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportResult ImportFromPlanDirectory(
        IEnumerable<WinUiMigrationEvidenceManifestItem> evidenceItems,
        string planDirectoryPath,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true)
    {
        // The default manifest is built before any check so that even stopped results carry a
        // manifest and its field acceptance flag.
        var defaultManifest = manifestService.CreateDefaultManifest(
            evidenceItems,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled);

        // Caller gates are checked before loading anything, so the stopped result has no plan file
        // result and a plan item count of zero.
        if (!winUiProductionWritesRemainDisabled || !winUiRealInputRemainsDisabled)
        {
            return BuildStoppedResult(
                defaultManifest,
                null,
                0,
                "WinUI 3 field evidence plan import is blocked because safety gates are open.",
                SafetyGateOpenStopReason);
        }

        var planFileResult = planFileService.Load(planDirectoryPath);
        // A failed load passes the file service's own message and stop reason through unchanged,
        // with no per-row results.
        if (!planFileResult.IsSuccess)
        {
            return BuildStoppedResult(
                defaultManifest,
                planFileResult,
                planFileResult.Items.Count,
                planFileResult.Message,
                planFileResult.StopReason);
        }

        // The loaded plan's flags are checked separately from the caller's: any open gate,
        // including an enabled cutover command, stops the import and reports every row as skipped
        // with the safety gate reason.
        if (!planFileResult.ProductionWritesRemainDisabled
            || !planFileResult.RealInputRemainsDisabled
            || planFileResult.ProductionCutoverCommandEnabled)
        {
            return BuildStoppedResult(
                defaultManifest,
                planFileResult,
                planFileResult.Items.Count,
                "WinUI 3 field evidence plan import is blocked because the loaded plan has open safety gates.",
                SafetyGateOpenStopReason,
                planFileResult.Items.Select(item => BuildSkippedItemResult(item, SafetyGateOpenStopReason)).ToArray());
        }

        // ToDictionary throws if the default manifest holds two items with the same key; keys
        // match ordinally, so case differences count as different keys.
        var manifestItemsByKey = defaultManifest.Items.ToDictionary(item => item.Key, StringComparer.Ordinal);
        // Keyed by plan key, so a later applied row with the same key overwrites an earlier one;
        // two applied rows for key "a" give an applied count of 1 but two applied row results.
        var updatedItemsByKey = new Dictionary<string, WinUiMigrationEvidenceManifestItem>(StringComparer.Ordinal);
        var itemResults = new List<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>();

        foreach (var planItem in planFileResult.Items)
        {
            // Unknown keys are skipped first, before any completeness checks, and never reach the
            // manifest.
            if (!manifestItemsByKey.TryGetValue(planItem.Key, out var manifestItem))
            {
                itemResults.Add(BuildSkippedItemResult(planItem, KeyNotInManifestStopReason));
                continue;
            }

            var skipReason = ResolvePlanItemSkipReason(planItem);
            if (!string.IsNullOrWhiteSpace(skipReason))
            {
                itemResults.Add(BuildSkippedItemResult(planItem, skipReason));
                continue;
            }

            // Keeps the manifest's key and required flag and passes true for the third argument.
            // It takes the path and ID from the plan row trimmed, so surrounding whitespace does
            // not reach the manifest.
            updatedItemsByKey[planItem.Key] = new WinUiMigrationEvidenceManifestItem(
                manifestItem.Key,
                manifestItem.Required,
                true,
                planItem.EvidencePath.Trim(),
                planItem.EvidenceId.Trim(),
                ResolveImportedNote(planItem, manifestItem));
            itemResults.Add(BuildAppliedItemResult(planItem));
        }

        var appliedCount = updatedItemsByKey.Count;
        // Skipped count covers every row result not applied, whichever reason it carries.
        var skippedCount = itemResults.Count(item => !item.Applied);
        // With nothing applied, the evidence import service is not called; the result reports
        // failure with the default manifest and its acceptance flag, plus the per-row reasons
        // explaining why each row was skipped.
        if (appliedCount == 0)
        {
            return new WinUiMigrationFieldEvidenceCollectionPlanImportResult(
                false,
                defaultManifest,
                planFileResult,
                null,
                planFileResult.Items.Count,
                0,
                skippedCount,
                0,
                0,
                0,
                defaultManifest.CanEnterFieldAcceptance,
                "WinUI 3 field evidence plan import found no completed rows with both evidence path and evidence ID.",
                NoCompleteItemsStopReason,
                itemResults);
        }

        // Rows keep the default manifest's order; items with no applied plan row pass through
        // unchanged.
        var updatedManifestItems = defaultManifest.Items
            .Select(item => updatedItemsByKey.TryGetValue(item.Key, out var updatedItem) ? updatedItem : item)
            .ToArray();
        // Both gate flags passed here are true, because the earlier check returned otherwise.
        var evidenceImportResult = evidenceImportService.ImportLoadableEvidence(
            updatedManifestItems,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled);
        // Success depends only on the evidence import's failed count. The returned manifest and
        // acceptance flag come from the import result, not from the merged items built above.
        var success = evidenceImportResult.FailedItemCount == 0;
        var stopReason = success
            ? string.Empty
            : LoadableEvidenceFailedStopReason;
        var resultMessage = success
            ? "WinUI 3 field evidence collection plan was imported into the migration manifest."
            : "WinUI 3 field evidence collection plan was imported, but loadable evidence bundles need review.";

        return new WinUiMigrationFieldEvidenceCollectionPlanImportResult(
            success,
            evidenceImportResult.Manifest,
            planFileResult,
            evidenceImportResult,
            planFileResult.Items.Count,
            appliedCount,
            skippedCount,
            evidenceImportResult.AttemptedItemCount,
            evidenceImportResult.ImportedItemCount,
            evidenceImportResult.FailedItemCount,
            evidenceImportResult.Manifest.CanEnterFieldAcceptance,
            resultMessage,
            stopReason,
            itemResults);
    }

    /// <summary>
    /// Builds a failed result for early exits. Applied and evidence counts are zero, there is no
    /// evidence import result, and the skipped count equals the plan item count given. Row results
    /// stay null unless supplied.
    /// </summary>
    private static WinUiMigrationFieldEvidenceCollectionPlanImportResult BuildStoppedResult(
        WinUiMigrationEvidenceManifest manifest,
        WinUiMigrationFieldEvidenceCollectionPlanFileResult? planFileResult,
        int planItemCount,
        string message,
        string stopReason,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>? itemResults = null)
        => new(
            false,
            manifest,
            planFileResult,
            null,
            planItemCount,
            0,
            planItemCount,
            0,
            0,
            0,
            manifest.CanEnterFieldAcceptance,
            message,
            stopReason,
            itemResults);

    /// <summary>
    /// Checks run in a fixed order and the first failing one wins. A row that is both optional and
    /// incomplete reports the not-required reason. An empty return means the row may be applied.
    /// </summary>
    private static string ResolvePlanItemSkipReason(WinUiMigrationFieldEvidenceCollectionPlanItem item)
    {
        if (!item.Required)
        {
            return NotRequiredStopReason;
        }

        if (!item.Completed)
        {
            // The row's own stop reason is preferred; the generic incomplete reason is used only
            // when that is blank.
            return ResolveStopReason(item.StopReason, IncompleteItemStopReason);
        }

        // Both the completeness flag and a non-blank path are needed; a row flagged complete but
        // holding only spaces still fails here.
        if (!item.EvidencePathComplete || string.IsNullOrWhiteSpace(item.EvidencePath))
        {
            return MissingEvidencePathStopReason;
        }

        if (!item.EvidenceIdComplete || string.IsNullOrWhiteSpace(item.EvidenceId))
        {
            return MissingEvidenceIdStopReason;
        }

        return string.Empty;
    }

    /// <summary>
    /// A non-blank plan action, trimmed, becomes the manifest note; a blank action keeps the
    /// manifest's existing note.
    /// </summary>
    private static string ResolveImportedNote(
        WinUiMigrationFieldEvidenceCollectionPlanItem planItem,
        WinUiMigrationEvidenceManifestItem manifestItem)
        => string.IsNullOrWhiteSpace(planItem.Action)
            ? manifestItem.Note
            : planItem.Action.Trim();

    /// <summary>
    /// Echoes the row's untrimmed path and ID, while the manifest receives trimmed copies.
    /// </summary>
    private static WinUiMigrationFieldEvidenceCollectionPlanImportItemResult BuildAppliedItemResult(WinUiMigrationFieldEvidenceCollectionPlanItem item)
        => new(
            item.Key,
            item.Required,
            item.Completed,
            item.EvidencePathComplete,
            item.EvidenceIdComplete,
            true,
            item.EvidencePath,
            item.EvidenceId,
            "Completed field evidence plan row was applied to the migration manifest.",
            string.Empty);

    private static WinUiMigrationFieldEvidenceCollectionPlanImportItemResult BuildSkippedItemResult(
        WinUiMigrationFieldEvidenceCollectionPlanItem item,
        string stopReason)
        => new(
            item.Key,
            item.Required,
            item.Completed,
            item.EvidencePathComplete,
            item.EvidenceIdComplete,
            false,
            item.EvidencePath,
            item.EvidenceId,
            "Field evidence plan row was not applied to the migration manifest.",
            stopReason);

    /// <summary>
    /// Falls back when the preferred reason is null, empty or whitespace.
    /// </summary>
    private static string ResolveStopReason(string? preferredStopReason, string fallbackStopReason)
        => string.IsNullOrWhiteSpace(preferredStopReason) ? fallbackStopReason : preferredStopReason;
}

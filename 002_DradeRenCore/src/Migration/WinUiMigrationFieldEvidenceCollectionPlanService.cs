/*
 * Builds a field evidence collection plan from a migration evidence manifest and a gap report.
 * Evaluate returns a single placeholder row when either input is null. Otherwise it makes one row
 * per required manifest item, enriched by the first gap report entry with the same key, then adds
 * gap entries whose keys were not planned. BuildPlan derives counts, readiness flags, the first
 * stop reason, checklist lines and a summary message from those rows. CreateEvidenceId hashes them
 * into a short ID, so identical inputs always give identical IDs.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlanService : IWinUiMigrationFieldEvidenceCollectionPlanService
{
    /// <summary>
    /// Serves as the ID prefix, as the replacement prefix for gap report stop reasons, and as the
    /// prefix of stop reasons built here.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-field-evidence-plan-";
    private const string EvidenceCategory = "Evidence";
    private const string GapReportCategory = "Gap report";
    private const string ManifestCategory = "Manifest";
    /// <summary>
    /// Safety, Manifest and Gap report rows are left out of the missing path and ID counts by
    /// IsEvidenceItem; only Safety rows feed the blocked safety count.
    /// </summary>
    private const string SafetyCategory = "Safety";

    public WinUiMigrationFieldEvidenceCollectionPlan Evaluate(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationEvidenceGapReport? gapReport)
    {
        var items = new List<WinUiMigrationFieldEvidenceCollectionPlanItem>();

        // A null manifest yields one open row whose stop reason matches the first case of
        // ResolveStopReason, and the gap report is not examined.
        if (manifest is null)
        {
            items.Add(new WinUiMigrationFieldEvidenceCollectionPlanItem(
                "manifest",
                ManifestCategory,
                required: true,
                completed: false,
                evidencePathComplete: true,
                evidenceIdComplete: true,
                string.Empty,
                string.Empty,
                "Create or load the WinUI 3 migration evidence manifest.",
                "winui3-field-evidence-plan-manifest-missing"));
            return BuildPlan(manifest, gapReport, items);
        }

        // Same pattern as the manifest case: one open row, and the summary's stop reason becomes
        // the gap report missing code.
        if (gapReport is null)
        {
            items.Add(new WinUiMigrationFieldEvidenceCollectionPlanItem(
                "gap-report",
                GapReportCategory,
                required: true,
                completed: false,
                evidencePathComplete: true,
                evidenceIdComplete: true,
                string.Empty,
                string.Empty,
                "Evaluate the WinUI 3 migration evidence gap report.",
                "winui3-field-evidence-plan-gap-report-missing"));
            return BuildPlan(manifest, gapReport, items);
        }

        var planned = new HashSet<string>(StringComparer.Ordinal);
        // Grouping before ToDictionary keeps only the first gap entry per key, so repeated keys in
        // the gap report do not throw.
        var gapItemsByKey = gapReport.Items
            .GroupBy(item => item.Key, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

        // Optional manifest items get no row here; they appear only if the gap report lists their
        // key.
        foreach (var manifestItem in manifest.Items.Where(item => item.Required))
        {
            gapItemsByKey.TryGetValue(manifestItem.Key, out var gapItem);
            var hasPath = !string.IsNullOrWhiteSpace(manifestItem.EvidencePath);
            var hasId = !string.IsNullOrWhiteSpace(manifestItem.EvidenceId);
            // Any gap entry for the key keeps the row open, even when the manifest item is
            // satisfied and has both path and ID.
            var completed = manifestItem.Satisfied && hasPath && hasId && gapItem is null;

            // A completed row never has a gap entry, so it always gets the complete action text.
            // An open row with no gap entry for key "theme" gets the stop reason
            // "winui3-field-evidence-plan-theme-incomplete". Blank gap categories fall back to
            // Evidence.
            items.Add(new WinUiMigrationFieldEvidenceCollectionPlanItem(
                manifestItem.Key,
                string.IsNullOrWhiteSpace(gapItem?.Category) ? EvidenceCategory : gapItem.Category,
                required: true,
                completed: completed,
                evidencePathComplete: hasPath,
                evidenceIdComplete: hasId,
                evidencePath: manifestItem.EvidencePath,
                evidenceId: manifestItem.EvidenceId,
                action: gapItem?.Action ?? (completed ? "Evidence is complete for field acceptance." : "Complete the required WinUI 3 migration evidence row."),
                stopReason: completed ? string.Empty : RewriteStopReason(gapItem?.StopReason ?? $"{EvidenceIdPrefix}{manifestItem.Key}-incomplete")));
            // The set only drives the skip below; a required key repeated in the manifest still
            // produces one row per occurrence.
            planned.Add(manifestItem.Key);
        }

        // Leftover gap entries are always open, with empty path and ID. This loop does not add to
        // the planned set, so repeated unplanned keys each become a row.
        foreach (var gapItem in gapReport.Items)
        {
            if (planned.Contains(gapItem.Key))
            {
                continue;
            }

            items.Add(new WinUiMigrationFieldEvidenceCollectionPlanItem(
                gapItem.Key,
                gapItem.Category,
                gapItem.Required,
                completed: false,
                gapItem.EvidencePathComplete,
                gapItem.EvidenceIdComplete,
                string.Empty,
                string.Empty,
                gapItem.Action,
                RewriteStopReason(gapItem.StopReason)));
        }

        return BuildPlan(manifest, gapReport, items);
    }

    private static WinUiMigrationFieldEvidenceCollectionPlan BuildPlan(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationEvidenceGapReport? gapReport,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> items)
    {
        // A null manifest makes both flags false, which alone keeps field evidence collection
        // blocked.
        var productionWritesRemainDisabled = manifest?.WinUiProductionWritesRemainDisabled ?? false;
        var realInputRemainsDisabled = manifest?.WinUiRealInputRemainsDisabled ?? false;
        // The cutover command is never enabled by this service; the flag exists for the checklist,
        // the readiness check and the plan.
        var productionCutoverCommandEnabled = false;

        var openItemCount = items.Count(item => !item.Completed);
        var blockedSafetyItemCount = items.Count(item => !item.Completed
            && string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal));
        var missingEvidencePathCount = items.Count(item => IsEvidenceItem(item) && !item.EvidencePathComplete);
        var missingEvidenceIdCount = items.Count(item => IsEvidenceItem(item) && !item.EvidenceIdComplete);
        var canCollectFieldEvidence = manifest is not null
            && gapReport is not null
            && productionWritesRemainDisabled
            && realInputRemainsDisabled
            && !productionCutoverCommandEnabled;
        // Acceptance also needs the manifest and the gap report to each allow it, plus zero open
        // rows.
        var canEnterFieldAcceptance = canCollectFieldEvidence
            && manifest?.CanEnterFieldAcceptance == true
            && gapReport?.CanEnterFieldAcceptance == true
            && openItemCount == 0;
        var stopReason = ResolveStopReason(
            manifest,
            gapReport,
            items,
            productionWritesRemainDisabled,
            realInputRemainsDisabled);
        var checklist = BuildChecklistLines(
            manifest,
            gapReport,
            items,
            canCollectFieldEvidence,
            canEnterFieldAcceptance,
            openItemCount,
            blockedSafetyItemCount,
            missingEvidencePathCount,
            missingEvidenceIdCount,
            productionWritesRemainDisabled,
            realInputRemainsDisabled,
            productionCutoverCommandEnabled,
            stopReason);

        // For 2 open rows whose first stop reason is X, the message reads "...has 2 open item(s):
        // X.".
        return new WinUiMigrationFieldEvidenceCollectionPlan(
            items,
            checklist,
            canCollectFieldEvidence,
            canEnterFieldAcceptance,
            openItemCount,
            blockedSafetyItemCount,
            missingEvidencePathCount,
            missingEvidenceIdCount,
            productionWritesRemainDisabled,
            realInputRemainsDisabled,
            productionCutoverCommandEnabled,
            canEnterFieldAcceptance
                ? "WinUI 3 field evidence collection plan is complete for field acceptance."
                : $"WinUI 3 field evidence collection plan has {openItemCount.ToString(CultureInfo.InvariantCulture)} open item(s): {stopReason}.",
            CreateEvidenceId(manifest, gapReport, items, canCollectFieldEvidence, canEnterFieldAcceptance, openItemCount, blockedSafetyItemCount, missingEvidencePathCount, missingEvidenceIdCount, stopReason),
            stopReason);
    }

    /// <summary>
    /// Precedence is missing manifest, missing gap report, production writes enabled, real input
    /// enabled, then the first open row's reason. A blank reason on that row yields an empty
    /// result.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationEvidenceGapReport? gapReport,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> items,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled)
    {
        if (manifest is null)
        {
            return "winui3-field-evidence-plan-manifest-missing";
        }

        if (gapReport is null)
        {
            return "winui3-field-evidence-plan-gap-report-missing";
        }

        if (!productionWritesRemainDisabled)
        {
            return "winui3-field-evidence-plan-production-writes-enabled";
        }

        if (!realInputRemainsDisabled)
        {
            return "winui3-field-evidence-plan-real-input-enabled";
        }

        // List order puts required manifest rows before leftover gap rows, so a manifest row's
        // reason is reported first.
        var firstOpenItem = items.FirstOrDefault(item => !item.Completed);
        if (firstOpenItem is not null)
        {
            return firstOpenItem.StopReason;
        }

        return string.Empty;
    }

    /// <summary>
    /// Always returns the same 14 labelled lines in a fixed order, so consumers can rely on
    /// positions.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationEvidenceGapReport? gapReport,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> items,
        bool canCollectFieldEvidence,
        bool canEnterFieldAcceptance,
        int openItemCount,
        int blockedSafetyItemCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount,
        bool productionWritesRemainDisabled,
        bool realInputRemainsDisabled,
        bool productionCutoverCommandEnabled,
        string stopReason)
    {
        // The first open row's action is the next step. The export text is used only when no row
        // is open; an open row with an empty action gives an empty next action.
        var nextAction = items
            .FirstOrDefault(item => !item.Completed)?
            .Action ?? "Export the WinUI 3 field acceptance package.";

        return new[]
        {
            "Field evidence collection: " + (canCollectFieldEvidence ? "Ready" : "Blocked"),
            "Field acceptance: " + (canEnterFieldAcceptance ? "Ready" : "Blocked"),
            "Manifest evidence ID: " + FormatUnknown(manifest?.EvidenceId),
            "Gap report evidence ID: " + FormatUnknown(gapReport?.EvidenceId),
            "Open collection items: " + openItemCount.ToString(CultureInfo.InvariantCulture),
            "Safety items: " + blockedSafetyItemCount.ToString(CultureInfo.InvariantCulture),
            "Missing evidence paths: " + missingEvidencePathCount.ToString(CultureInfo.InvariantCulture),
            "Missing evidence IDs: " + missingEvidenceIdCount.ToString(CultureInfo.InvariantCulture),
            "Production writes disabled: " + FormatBoolean(productionWritesRemainDisabled),
            "Real input disabled: " + FormatBoolean(realInputRemainsDisabled),
            "Production cutover command: " + (productionCutoverCommandEnabled ? "Enabled" : "Disabled"),
            "Next action: " + nextAction,
            "First stop reason: " + FormatUnknown(stopReason),
            "Open collection keys: " + FormatKeys(items.Where(item => !item.Completed).Select(item => item.Key).ToArray())
        };
    }

    /// <summary>
    /// Builds a canonical text of header values and rows sorted ordinally by key, so row order does
    /// not change the ID. Actions and the summary message are not included, so editing them alone
    /// keeps the same ID. Booleans are written as True or False.
    /// </summary>
    private static string CreateEvidenceId(
        WinUiMigrationEvidenceManifest? manifest,
        WinUiMigrationEvidenceGapReport? gapReport,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> items,
        bool canCollectFieldEvidence,
        bool canEnterFieldAcceptance,
        int openItemCount,
        int blockedSafetyItemCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount,
        string stopReason)
    {
        var builder = new StringBuilder();
        builder.Append("manifest=").Append(manifest?.EvidenceId ?? string.Empty).Append('\n');
        builder.Append("gap-report=").Append(gapReport?.EvidenceId ?? string.Empty).Append('\n');
        builder.Append("can-collect=").Append(canCollectFieldEvidence).Append('\n');
        builder.Append("field-acceptance=").Append(canEnterFieldAcceptance).Append('\n');
        builder.Append("open-items=").Append(openItemCount).Append('\n');
        builder.Append("safety-items=").Append(blockedSafetyItemCount).Append('\n');
        builder.Append("missing-paths=").Append(missingEvidencePathCount).Append('\n');
        builder.Append("missing-ids=").Append(missingEvidenceIdCount).Append('\n');
        builder.Append("stop-reason=").Append(stopReason).Append('\n');

        foreach (var item in items.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            builder
                .Append(item.Key).Append('|')
                .Append(item.Category).Append('|')
                .Append(item.Required).Append('|')
                .Append(item.Completed).Append('|')
                .Append(item.EvidencePathComplete).Append('|')
                .Append(item.EvidenceIdComplete).Append('|')
                .Append(item.EvidencePath).Append('|')
                .Append(item.EvidenceId).Append('|')
                .Append(item.StopReason).Append('\n');
        }

        // SHA-256 over the UTF-8 text. Only the first 8 hash bytes are kept as 16 lowercase hex
        // characters after the prefix.
        using var sha = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(builder.ToString());
        var hash = sha.ComputeHash(bytes);
        var hex = new StringBuilder(16);
        for (var i = 0; i < 8; i++)
        {
            hex.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"{EvidenceIdPrefix}{hex}";
    }

    /// <summary>
    /// Counts only required rows outside the Safety, Manifest and Gap report categories; the
    /// comparison is ordinal and case-sensitive.
    /// </summary>
    private static bool IsEvidenceItem(WinUiMigrationFieldEvidenceCollectionPlanItem item)
        => item.Required
            && !string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal)
            && !string.Equals(item.Category, ManifestCategory, StringComparison.Ordinal)
            && !string.Equals(item.Category, GapReportCategory, StringComparison.Ordinal);

    /// <summary>
    /// Maps "winui3-migration-gap-report-theme-missing" to
    /// "winui3-field-evidence-plan-theme-missing". Null or whitespace becomes empty, and text
    /// without the old prefix is returned as is.
    /// </summary>
    private static string RewriteStopReason(string? value)
        => string.IsNullOrWhiteSpace(value) ? string.Empty : value.Replace("winui3-migration-gap-report-", EvidenceIdPrefix, StringComparison.Ordinal);

    private static string FormatBoolean(bool value) => value ? "Yes" : "No";

    /// <summary>
    /// An empty key list prints "None" rather than a blank line.
    /// </summary>
    private static string FormatKeys(IReadOnlyList<string> values)
        => values.Count == 0 ? "None" : string.Join(", ", values);

    /// <summary>
    /// Null, empty or whitespace values print as "(unknown)", for example a missing manifest's
    /// evidence ID.
    /// </summary>
    private static string FormatUnknown(string? value) => string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
}

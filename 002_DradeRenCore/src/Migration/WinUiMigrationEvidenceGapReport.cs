/*
 * Turns a migration evidence manifest, which may be null, into a report of the open gaps that
 * block field acceptance. Evaluate first checks that the manifest exists. It then checks two
 * safety flags and walks a fixed list of ten required evidence entries, matching manifest items by
 * ordinal key and appending one gap item per failing check. BuildReport derives counts, a stop
 * reason, a readiness flag, a hashed evidence ID and checklist lines from that gap list and wraps
 * them in an immutable report. Gap order matters, because safety gaps are appended first and the
 * first gap's stop reason becomes the report's stop reason.
 */
namespace DradeRen.Core.Migration;

/// <summary>
/// Immutable evaluation result in which null lists become empty and null strings become empty, so
/// readers need no null checks. The counts are taken as given rather than recomputed from Items, so
/// they match Items only when BuildReport creates the report.
/// </summary>
public sealed class WinUiMigrationEvidenceGapReport
{
    public WinUiMigrationEvidenceGapReport(
        IReadOnlyList<WinUiMigrationEvidenceGapReportItem> items,
        bool canEnterFieldAcceptance,
        int openGapCount,
        int requiredEvidenceGapCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount,
        int safetyGapCount,
        IReadOnlyList<string> checklistLines,
        string message,
        string evidenceId,
        string stopReason)
    {
        Items = items ?? [];
        CanEnterFieldAcceptance = canEnterFieldAcceptance;
        OpenGapCount = openGapCount;
        RequiredEvidenceGapCount = requiredEvidenceGapCount;
        MissingEvidencePathCount = missingEvidencePathCount;
        MissingEvidenceIdCount = missingEvidenceIdCount;
        SafetyGapCount = safetyGapCount;
        ChecklistLines = checklistLines ?? [];
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    /// <summary>
    /// Gaps in the order Evaluate found them: manifest or safety gaps first, then evidence gaps in
    /// RequiredEvidence order.
    /// </summary>
    public IReadOnlyList<WinUiMigrationEvidenceGapReportItem> Items { get; }

    /// <summary>
    /// True only when there are no gaps and the manifest's own flag also allows field acceptance.
    /// </summary>
    public bool CanEnterFieldAcceptance { get; }

    public int OpenGapCount { get; }

    /// <summary>
    /// Counts only evidence gaps, leaving out the Safety and Manifest categories.
    /// </summary>
    public int RequiredEvidenceGapCount { get; }

    /// <summary>
    /// Counts evidence gaps whose EvidencePathComplete is false; safety and manifest gaps never
    /// count here.
    /// </summary>
    public int MissingEvidencePathCount { get; }

    public int MissingEvidenceIdCount { get; }

    public int SafetyGapCount { get; }

    /// <summary>
    /// Twelve human-readable lines in a fixed order, built by BuildChecklistLines.
    /// </summary>
    public IReadOnlyList<string> ChecklistLines { get; }

    public string Message { get; }

    /// <summary>
    /// The prefix plus 16 hex characters taken from a SHA-256 fingerprint of the report contents.
    /// </summary>
    public string EvidenceId { get; }

    /// <summary>
    /// The first gap's stop reason, else the manifest's, else empty when the report is ready.
    /// </summary>
    public string StopReason { get; }
}

/// <summary>
/// One open gap. As created by the service, Required is always true, and Satisfied records whether
/// the manifest item was marked satisfied.
/// </summary>
public sealed class WinUiMigrationEvidenceGapReportItem
{
    public WinUiMigrationEvidenceGapReportItem(
        string key,
        string category,
        bool required,
        bool satisfied,
        bool evidencePathComplete,
        bool evidenceIdComplete,
        string action,
        string stopReason)
    {
        Key = key ?? string.Empty;
        Category = category ?? string.Empty;
        Required = required;
        Satisfied = satisfied;
        EvidencePathComplete = evidencePathComplete;
        EvidenceIdComplete = evidenceIdComplete;
        Action = action ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public string Key { get; }

    public string Category { get; }

    public bool Required { get; }

    public bool Satisfied { get; }

    /// <summary>
    /// Set to true for manifest and safety gaps, which carry no evidence; BuildReport also leaves
    /// those categories out of the missing counts.
    /// </summary>
    public bool EvidencePathComplete { get; }

    public bool EvidenceIdComplete { get; }

    public string Action { get; }

    public string StopReason { get; }
}

public sealed class WinUiMigrationEvidenceGapReportService : IWinUiMigrationEvidenceGapReportService
{
    /// <summary>
    /// Shared by the per-gap stop reasons and by the report-level evidence ID.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-migration-gap-report-";
    /// <summary>
    /// Counts and category checks compare against this value ordinally, so the casing must match
    /// exactly.
    /// </summary>
    private const string SafetyCategory = "Safety";

    /// <summary>
    /// A null manifest produces exactly one Manifest gap and returns at once, so the report is
    /// blocked with one open gap and all other counts zero.
    /// </summary>
    public WinUiMigrationEvidenceGapReport Evaluate(WinUiMigrationEvidenceManifest? manifest)
    {
        var gaps = new List<WinUiMigrationEvidenceGapReportItem>();
        if (manifest == null)
        {
            gaps.Add(new WinUiMigrationEvidenceGapReportItem(
                "manifest",
                "Manifest",
                true,
                false,
                true,
                true,
                "Create or load the WinUI 3 migration evidence manifest.",
                "winui3-migration-gap-report-manifest-missing"));
            return BuildReport(null, gaps);
        }

        // Safety checks run before the evidence loop so that their stop reasons take priority in
        // ResolveStopReason.
        if (!manifest.WinUiProductionWritesRemainDisabled)
        {
            gaps.Add(new WinUiMigrationEvidenceGapReportItem(
                "production-writes-disabled",
                SafetyCategory,
                true,
                false,
                true,
                true,
                "Keep WinUI production writes disabled before field acceptance.",
                "winui3-migration-gap-report-production-writes-enabled"));
        }

        if (!manifest.WinUiRealInputRemainsDisabled)
        {
            gaps.Add(new WinUiMigrationEvidenceGapReportItem(
                "real-input-disabled",
                SafetyCategory,
                true,
                false,
                true,
                true,
                "Keep WinUI real input disabled before field acceptance.",
                "winui3-migration-gap-report-real-input-enabled"));
        }

        // Each definition yields at most one gap. FirstOrDefault means that when the manifest
        // holds duplicate keys, only the first one is judged.
        foreach (var definition in RequiredEvidence)
        {
            var item = manifest.Items.FirstOrDefault(candidate =>
                string.Equals(candidate.Key, definition.Key, StringComparison.Ordinal));
            // An item that is present but not marked Required is treated as absent, and its path
            // and ID are reported incomplete whatever they contain.
            if (item == null || !item.Required)
            {
                gaps.Add(CreateEvidenceGap(definition, false, false, false, "missing"));
                continue;
            }

            var hasEvidencePath = !string.IsNullOrWhiteSpace(item.EvidencePath);
            var hasEvidenceId = !string.IsNullOrWhiteSpace(item.EvidenceId);
            // An unsatisfied item gets the suffix "missing", but its path and ID flags reflect
            // what the item actually holds.
            if (!item.Satisfied)
            {
                gaps.Add(CreateEvidenceGap(definition, false, hasEvidencePath, hasEvidenceId, "missing"));
                continue;
            }

            // A satisfied item still needs a non-blank path and ID. If both are blank, the suffix
            // is "path-missing", because the path check decides. A path of "x" with an ID of " "
            // gives "id-missing".
            if (!hasEvidencePath || !hasEvidenceId)
            {
                gaps.Add(CreateEvidenceGap(
                    definition,
                    true,
                    hasEvidencePath,
                    hasEvidenceId,
                    hasEvidencePath ? "id-missing" : "path-missing"));
            }
        }

        return BuildReport(manifest, gaps);
    }

    /// <summary>
    /// Builds the stop reason as prefix, key, dash and suffix; for example, operator-signoff with
    /// "missing" gives winui3-migration-gap-report-operator-signoff-missing.
    /// </summary>
    private static WinUiMigrationEvidenceGapReportItem CreateEvidenceGap(
        GapDefinition definition,
        bool satisfied,
        bool evidencePathComplete,
        bool evidenceIdComplete,
        string suffix)
    {
        return new WinUiMigrationEvidenceGapReportItem(
            definition.Key,
            definition.Category,
            true,
            satisfied,
            evidencePathComplete,
            evidenceIdComplete,
            definition.Action,
            EvidenceIdPrefix + definition.Key + "-" + suffix);
    }

    private static WinUiMigrationEvidenceGapReport BuildReport(
        WinUiMigrationEvidenceManifest? manifest,
        IReadOnlyList<WinUiMigrationEvidenceGapReportItem> gaps)
    {
        // The Manifest gap counts toward the open-gap total but toward none of these four counts.
        var safetyGapCount = gaps.Count(item => string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal));
        var requiredEvidenceGapCount = gaps.Count(item =>
            !string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal) &&
            !string.Equals(item.Category, "Manifest", StringComparison.Ordinal));
        var missingEvidencePathCount = gaps.Count(item =>
            !string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal) &&
            !string.Equals(item.Category, "Manifest", StringComparison.Ordinal) &&
            !item.EvidencePathComplete);
        var missingEvidenceIdCount = gaps.Count(item =>
            !string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal) &&
            !string.Equals(item.Category, "Manifest", StringComparison.Ordinal) &&
            !item.EvidenceIdComplete);
        var stopReason = ResolveStopReason(manifest, gaps);
        // Both conditions must hold. A manifest with every item complete but its own flag false
        // still blocks, and ResolveStopReason's second branch supplies the reason.
        var canEnterFieldAcceptance = gaps.Count == 0 && manifest?.CanEnterFieldAcceptance == true;
        var evidenceId = CreateEvidenceId(
            manifest,
            gaps,
            canEnterFieldAcceptance,
            stopReason,
            safetyGapCount,
            requiredEvidenceGapCount,
            missingEvidencePathCount,
            missingEvidenceIdCount);
        var checklistLines = BuildChecklistLines(
            manifest,
            canEnterFieldAcceptance,
            gaps,
            safetyGapCount,
            requiredEvidenceGapCount,
            missingEvidencePathCount,
            missingEvidenceIdCount,
            stopReason);
        // The count is formatted with the invariant culture so the message text does not vary by
        // locale.
        var message = canEnterFieldAcceptance
            ? "WinUI 3 migration evidence gap report is clear."
            : $"WinUI 3 migration evidence gap report has {gaps.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)} open gap(s): {stopReason}.";

        return new WinUiMigrationEvidenceGapReport(
            gaps,
            canEnterFieldAcceptance,
            gaps.Count,
            requiredEvidenceGapCount,
            missingEvidencePathCount,
            missingEvidenceIdCount,
            safetyGapCount,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Priority order: first gap, then the manifest's own stop reason or a fixed blocked code, then
    /// empty only when ready.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationEvidenceManifest? manifest,
        IReadOnlyList<WinUiMigrationEvidenceGapReportItem> gaps)
    {
        if (gaps.Count > 0)
        {
            return gaps[0].StopReason;
        }

        if (manifest?.CanEnterFieldAcceptance != true)
        {
            // A null manifest never reaches this point from BuildReport, because it always carries
            // the manifest gap and returns from the first branch.
            return string.IsNullOrWhiteSpace(manifest?.StopReason)
                ? "winui3-migration-gap-report-manifest-blocked"
                : manifest.StopReason;
        }

        return string.Empty;
    }

    private static IReadOnlyList<string> BuildChecklistLines(
        WinUiMigrationEvidenceManifest? manifest,
        bool canEnterFieldAcceptance,
        IReadOnlyList<WinUiMigrationEvidenceGapReportItem> gaps,
        int safetyGapCount,
        int requiredEvidenceGapCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount,
        string stopReason)
    {
        // The cutover line is always "Disabled". "First gap" shows "(unknown)" when the stop
        // reason is empty, which happens only when ready. Keys are listed in gap order, or "None"
        // when there are none.
        return
        [
            "Evidence gap report: " + (canEnterFieldAcceptance ? "Ready" : "Blocked"),
            $"Field acceptance manifest: {FormatBoolean(manifest?.CanEnterFieldAcceptance ?? false)} ({FormatUnknown(manifest?.EvidenceId)})",
            $"Open gaps: {gaps.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"Safety gaps: {safetyGapCount.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"Required evidence gaps: {requiredEvidenceGapCount.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"Missing evidence paths: {missingEvidencePathCount.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"Missing evidence IDs: {missingEvidenceIdCount.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            $"Production writes disabled: {FormatBoolean(manifest?.WinUiProductionWritesRemainDisabled ?? false)}",
            $"Real input disabled: {FormatBoolean(manifest?.WinUiRealInputRemainsDisabled ?? false)}",
            "Production cutover command: Disabled",
            "First gap: " + FormatUnknown(stopReason),
            "Open gap keys: " + FormatKeys(gaps.Select(item => item.Key).ToArray())
        ];
    }

    /// <summary>
    /// Fingerprints a canonical text of the report, so the same manifest ID, counts, stop reason
    /// and gaps always give the same ID. Action text and the message are not part of it.
    /// </summary>
    private static string CreateEvidenceId(
        WinUiMigrationEvidenceManifest? manifest,
        IReadOnlyList<WinUiMigrationEvidenceGapReportItem> gaps,
        bool canEnterFieldAcceptance,
        string stopReason,
        int safetyGapCount,
        int requiredEvidenceGapCount,
        int missingEvidencePathCount,
        int missingEvidenceIdCount)
    {
        var builder = new System.Text.StringBuilder();
        // Each field is written on its own named line so that adjacent values cannot run together
        // and collide.
        builder.Append("manifest=").Append(manifest?.EvidenceId ?? string.Empty).Append('\n');
        builder.Append("field-acceptance=").Append(canEnterFieldAcceptance).Append('\n');
        builder.Append("stop-reason=").Append(stopReason).Append('\n');
        builder.Append("safety-gaps=").Append(safetyGapCount).Append('\n');
        builder.Append("required-evidence-gaps=").Append(requiredEvidenceGapCount).Append('\n');
        builder.Append("missing-paths=").Append(missingEvidencePathCount).Append('\n');
        builder.Append("missing-ids=").Append(missingEvidenceIdCount).Append('\n');

        // Gaps are sorted ordinally by key, so the ID does not depend on the order in which they
        // were appended. Booleans are written as True or False.
        foreach (var gap in gaps.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            builder
                .Append(gap.Key)
                .Append('|')
                .Append(gap.Category)
                .Append('|')
                .Append(gap.Required)
                .Append('|')
                .Append(gap.Satisfied)
                .Append('|')
                .Append(gap.EvidencePathComplete)
                .Append('|')
                .Append(gap.EvidenceIdComplete)
                .Append('|')
                .Append(gap.StopReason)
                .Append('\n');
        }

        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var hash = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(builder.ToString()));
        var hex = new System.Text.StringBuilder(16);
        // Keeps only the first 8 of the 32 hash bytes, giving 16 lowercase hex characters.
        for (var index = 0; index < 8; index++)
        {
            hex.Append(hash[index].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
        }

        return EvidenceIdPrefix + hex;
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    private static string FormatKeys(IReadOnlyList<string> values)
    {
        return values.Count == 0 ? "None" : string.Join(", ", values);
    }

    private static string FormatUnknown(string? value)
    {
        // Null, empty and whitespace-only values all display as "(unknown)".
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value!;
    }

    /// <summary>
    /// A static description of one required evidence entry, copied into a gap item when that
    /// evidence is missing.
    /// </summary>
    private sealed class GapDefinition
    {
        public GapDefinition(string key, string category, string action)
        {
            Key = key;
            Category = category;
            Action = action;
        }

        public string Key { get; }

        public string Category { get; }

        public string Action { get; }
    }

    /// <summary>
    /// Ten entries, checked in this order, which decides the first evidence gap when there is no
    /// safety gap. "Operator machine" and "Manual approval" both count as required evidence gaps,
    /// since they are neither Safety nor Manifest.
    /// </summary>
    private static readonly GapDefinition[] RequiredEvidence =
    [
        new(
            "environment-smoke-matrix",
            "Operator machine",
            "Attach the real operator-machine environment smoke matrix evidence bundle."),
        new(
            "line-capture-evidence-bundle",
            "Operator machine",
            "Attach the real WinForms LINE capture evidence bundle."),
        new(
            "run-pilot-readiness-bundle",
            "Operator machine",
            "Attach the WinUI Run pilot readiness evidence bundle."),
        new(
            "run-pilot-comparison-bundle",
            "Operator machine",
            "Attach the WinForms and WinUI Run pilot comparison evidence bundle."),
        new(
            "run-production-cutover-readiness-bundle",
            "Operator machine",
            "Attach the production cutover readiness evidence bundle."),
        new(
            "dredit-save-cutover-approval",
            "Manual approval",
            "Attach DREdit production-save cutover approval evidence."),
        new(
            "robot-settings-save-cutover-approval",
            "Manual approval",
            "Attach Robot Settings production-save cutover approval evidence."),
        new(
            "screen-settings-readiness",
            "Operator machine",
            "Attach Screen Settings readiness evidence."),
        new(
            "rollback-plan-review",
            "Manual approval",
            "Attach the reviewed WinForms rollback plan."),
        new(
            "operator-signoff",
            "Manual approval",
            "Attach operator sign-off for the WinUI 3 field acceptance run.")
    ];
}

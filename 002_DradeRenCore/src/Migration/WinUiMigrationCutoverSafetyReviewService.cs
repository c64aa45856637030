/*
 * Judges a single evidence manifest against the rules for requesting a production cutover review.
 * Evaluate narrows the manifest to its required items and derives three independent lists of their
 * keys: unsatisfied, lacking an evidence path, and lacking an evidence ID. It combines these with
 * the manifest's own flags and the caller's command report. ResolveStopReason returns the first
 * failing rule, and an empty reason opens the review. The same values feed the checklist lines and
 * a SHA-256-based evidence ID. The result always marks the command as not executable and a future
 * switch as required.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationCutoverSafetyReviewService
    : IWinUiMigrationCutoverSafetyReviewService
{
    /// <summary>
    /// CreateEvidenceId appends 16 hex digits to this 32-character prefix, giving 48-character IDs.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-migration-cutover-safety-";

    public WinUiMigrationCutoverSafetyReview Evaluate(
        WinUiMigrationCutoverSafetyReviewRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var manifest = request.Manifest;
        // Only required items are inspected, so optional items never affect any list, count or the
        // ID. A null manifest gives an empty array, which makes every derived list empty and both
        // completeness flags false.
        IReadOnlyList<WinUiMigrationEvidenceManifestItem> requiredItems = manifest?.Items
            .Where(item => item.Required)
            .ToArray() ?? Array.Empty<WinUiMigrationEvidenceManifestItem>();

        // The three lists are built independently, so one item can appear in several. For example,
        // a required, unsatisfied item with a blank path and a blank ID appears in all three.
        IReadOnlyList<string> missingEvidenceKeys = requiredItems
            .Where(item => !item.Satisfied)
            .Select(item => item.Key)
            .ToArray();

        IReadOnlyList<string> missingEvidencePathKeys = requiredItems
            .Where(item => string.IsNullOrWhiteSpace(item.EvidencePath))
            .Select(item => item.Key)
            .ToArray();

        IReadOnlyList<string> missingEvidenceIdKeys = requiredItems
            .Where(item => string.IsNullOrWhiteSpace(item.EvidenceId))
            .Select(item => item.Key)
            .ToArray();

        var manifestReady = manifest?.CanEnterFieldAcceptance == true;

        // Requires at least one required item, so an empty required set counts as incomplete
        // rather than vacuously complete.
        var evidencePathsComplete =
            requiredItems.Count > 0 &&
            missingEvidencePathKeys.Count == 0;

        var evidenceIdsComplete =
            requiredItems.Count > 0 &&
            missingEvidenceIdKeys.Count == 0;

        // Defaults to false when the manifest is null, so a missing manifest counts as not
        // disabled. ResolveStopReason reports the missing manifest first anyway.
        var winUiProductionWritesRemainDisabled =
            manifest?.WinUiProductionWritesRemainDisabled ?? false;

        var winUiRealInputRemainsDisabled =
            manifest?.WinUiRealInputRemainsDisabled ?? false;

        // This count is the numerator of the "Required evidence" checklist line. For example, 3
        // required items with one unsatisfied give "2/3 satisfied".
        var satisfiedRequiredEvidenceCount = requiredItems.Count(item => item.Satisfied);

        var stopReason = ResolveStopReason(
            manifest,
            request.WinUiProductionCutoverCommandReportedEnabled,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            requiredItems.Count,
            manifestReady,
            missingEvidenceKeys,
            evidencePathsComplete,
            evidenceIdsComplete);

        // The review opens only on an empty stop reason.
        var canRequestProductionCutoverReview = string.IsNullOrWhiteSpace(stopReason);

        var checklistLines = BuildChecklistLines(
            canRequestProductionCutoverReview,
            manifest,
            request.WinUiProductionCutoverCommandReportedEnabled,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            requiredItems.Count,
            satisfiedRequiredEvidenceCount,
            evidencePathsComplete,
            evidenceIdsComplete,
            missingEvidenceKeys,
            missingEvidencePathKeys,
            missingEvidenceIdKeys,
            stopReason);

        // The last argument encodes each required item as key, satisfied flag, path and ID joined
        // by ":", with items joined by "|". Editing any required item's path or ID therefore
        // changes the evidence ID.
        var evidenceId = CreateEvidenceId(
            canRequestProductionCutoverReview,
            stopReason,
            manifest?.EvidenceId ?? string.Empty,
            manifest?.StopReason ?? string.Empty,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            request.WinUiProductionCutoverCommandReportedEnabled,
            requiredItems.Count,
            satisfiedRequiredEvidenceCount,
            evidencePathsComplete,
            evidenceIdsComplete,
            string.Join(",", missingEvidenceKeys),
            string.Join(",", missingEvidencePathKeys),
            string.Join(",", missingEvidenceIdKeys),
            string.Join(
                "|",
                requiredItems.Select(
                    item => string.Join(
                        ":",
                        item.Key,
                        Convert.ToString(item.Satisfied, CultureInfo.InvariantCulture),
                        item.EvidencePath,
                        item.EvidenceId))));

        var message = canRequestProductionCutoverReview
            ? "WinUI 3 production cutover review can be requested. Production cutover remains disabled until a separate guarded switch is implemented."
            : "WinUI 3 cutover safety review is blocked: " + stopReason + ".";

        // The three command-related flags are constants here, so even a ready review reports the
        // command as not executable and a future switch as required.
        return new WinUiMigrationCutoverSafetyReview(
            canRequestProductionCutoverReview,
            manifestReady,
            evidencePathsComplete,
            evidenceIdsComplete,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            requiresFutureProductionCutoverSwitch: true,
            requiredItems.Count,
            satisfiedRequiredEvidenceCount,
            manifest?.EvidenceId ?? string.Empty,
            manifest?.StopReason ?? string.Empty,
            missingEvidenceKeys,
            missingEvidencePathKeys,
            missingEvidenceIdKeys,
            checklistLines,
            message,
            evidenceId,
            stopReason);
    }

    /// <summary>
    /// Checks run in a fixed priority: missing manifest, command reported enabled, writes or real
    /// input not disabled, no required items, manifest not ready, unsatisfied required items,
    /// missing paths, missing IDs. An empty required set and unsatisfied required items return the
    /// same reason string. For example, a ready manifest with three required items, one of them
    /// unsatisfied, returns the required-evidence-missing reason before paths or IDs are examined.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationEvidenceManifest manifest,
        bool winUiProductionCutoverCommandReportedEnabled,
        bool writesDisabled,
        bool realInputDisabled,
        int requiredEvidenceCount,
        bool manifestReady,
        IReadOnlyList<string> missingEvidenceKeys,
        bool evidencePathsComplete,
        bool evidenceIdsComplete)
    {
        if (manifest == null)
        {
            return "winui3-migration-cutover-safety-manifest-missing";
        }

        if (winUiProductionCutoverCommandReportedEnabled)
        {
            return "winui3-migration-cutover-safety-command-enabled";
        }

        if (!writesDisabled)
        {
            return "winui3-migration-cutover-safety-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-migration-cutover-safety-real-input-enabled";
        }

        // Checked before manifestReady, so an empty required set is reported even when the
        // manifest itself claims readiness.
        if (requiredEvidenceCount == 0)
        {
            return "winui3-migration-cutover-safety-required-evidence-missing";
        }

        if (!manifestReady)
        {
            return "winui3-migration-cutover-safety-manifest-blocked";
        }

        if (missingEvidenceKeys.Count > 0)
        {
            return "winui3-migration-cutover-safety-required-evidence-missing";
        }

        // Reached only when every required item is satisfied, so path and ID gaps are reported
        // only after satisfaction is complete.
        if (!evidencePathsComplete)
        {
            return "winui3-migration-cutover-safety-evidence-path-missing";
        }

        return evidenceIdsComplete
            ? string.Empty
            : "winui3-migration-cutover-safety-evidence-id-missing";
    }

    /// <summary>
    /// Returns 16 lines in a fixed order. The command, future-switch and WinForms rollback lines
    /// are constant text. The manifest line shows the manifest's readiness plus its evidence ID, or
    /// "(unknown)" when the manifest is null.
    /// </summary>
    private static IReadOnlyList<string> BuildChecklistLines(
        bool canRequestProductionCutoverReview,
        WinUiMigrationEvidenceManifest manifest,
        bool winUiProductionCutoverCommandReportedEnabled,
        bool writesDisabled,
        bool realInputDisabled,
        int requiredEvidenceCount,
        int satisfiedRequiredEvidenceCount,
        bool evidencePathsComplete,
        bool evidenceIdsComplete,
        IReadOnlyList<string> missingEvidenceKeys,
        IReadOnlyList<string> missingEvidencePathKeys,
        IReadOnlyList<string> missingEvidenceIdKeys,
        string stopReason)
    {
        return new[]
        {
            "Cutover safety review: " + (canRequestProductionCutoverReview ? "Ready" : "Blocked"),
            $"Field acceptance manifest: {FormatBoolean(manifest?.CanEnterFieldAcceptance ?? false)} ({FormatUnknown(manifest?.EvidenceId)})",
            $"Required evidence: {satisfiedRequiredEvidenceCount.ToString(CultureInfo.InvariantCulture)}/{requiredEvidenceCount.ToString(CultureInfo.InvariantCulture)} satisfied",
            "Evidence paths complete: " + FormatBoolean(evidencePathsComplete),
            "Evidence IDs complete: " + FormatBoolean(evidenceIdsComplete),
            "Production writes disabled: " + FormatBoolean(writesDisabled),
            "Real input disabled: " + FormatBoolean(realInputDisabled),
            "Production cutover command reported enabled: " +
                FormatBoolean(winUiProductionCutoverCommandReportedEnabled),
            "Production cutover command: Disabled",
            "Future production cutover switch required: Yes",
            "WinForms rollback baseline: Required",
            "Missing evidence rows: " + FormatKeys(missingEvidenceKeys),
            "Missing evidence paths: " + FormatKeys(missingEvidencePathKeys),
            "Missing evidence IDs: " + FormatKeys(missingEvidenceIdKeys),
            "Manifest stop reason: " + FormatUnknown(manifest?.StopReason),
            "Safety stop reason: " + FormatUnknown(stopReason)
        };
    }

    /// <summary>
    /// Formats each value with the invariant culture and joins them with "|". It hashes the UTF-8
    /// bytes with SHA-256 and appends the first 8 bytes, as 16 lowercase hex digits, to the prefix.
    /// </summary>
    private static string CreateEvidenceId(params object[] values)
    {
        var payload = string.Join(
            "|",
            values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)));

        using var sha256 = SHA256.Create();
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(payload));
        var builder = new StringBuilder(EvidenceIdPrefix, EvidenceIdPrefix.Length + 16);

        for (var i = 0; i < 8; i++)
        {
            builder.Append(hashBytes[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static string FormatBoolean(bool value)
    {
        return value ? "Yes" : "No";
    }

    private static string FormatKeys(IReadOnlyList<string> values)
    {
        return values.Count == 0
            ? "None"
            : string.Join(", ", values);
    }

    /// <summary>
    /// Unlike the master gate's formatter, null or blank values show "(unknown)". This covers a
    /// null manifest's evidence ID and stop reason as well as an empty safety stop reason.
    /// </summary>
    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? "(unknown)"
            : value;
    }
}

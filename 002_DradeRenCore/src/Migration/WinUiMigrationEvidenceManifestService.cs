/*
 * Builds, evaluates, writes and reads back a checklist of WinUI 3 migration evidence items that
 * decides whether field acceptance may start. CreateDefaultManifest merges caller items over a
 * fixed set of ten required default items. Evaluate normalizes the items, picks the first stop
 * reason and derives a short SHA-256-based EvidenceId from the two safety flags, the outcome and
 * the key-sorted items. Save writes two UTF-8 files into one directory: a key=value summary and a
 * tab-separated item table. Load reads both files, checks headers, rows and required keys, then
 * re-runs Evaluate on the loaded items and accepts the pair only if the stored EvidenceId,
 * acceptance flag and stop reason match the recomputed ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// Persists operator-provided WinUI 3 migration evidence references.
/// </summary>
public sealed class WinUiMigrationEvidenceManifestService : IWinUiMigrationEvidenceManifestService
{
    /// <summary>
    /// Appended first under the chosen root, so evidence always lands in a DradeRen subfolder.
    /// </summary>
    private const string DefaultAppFolderName = "DradeRen";
    private const string DefaultEvidenceFolderName = "WinUiMigrationEvidenceManifest";
    /// <summary>
    /// Save and Load combine both file names with the same directory, so a manifest is always a
    /// pair of files side by side.
    /// </summary>
    private const string SummaryFileName = "winui3_migration_evidence_summary.txt";
    private const string ManifestFileName = "winui3_migration_evidence_manifest.tsv";
    /// <summary>
    /// Version marker that ReadSummary requires, by exact ordinal match, as the first line of the
    /// summary file.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_MIGRATION_EVIDENCE_SUMMARY_V1";
    /// <summary>
    /// Version marker that ReadManifest requires, by exact ordinal match, as the first line of the
    /// item table.
    /// </summary>
    private const string ManifestHeader = "#AGT_WINUI3_MIGRATION_EVIDENCE_MANIFEST_V1";
    /// <summary>
    /// Second line of the item table; ReadManifest compares it verbatim and reads columns by these
    /// positions, 0 through 5.
    /// </summary>
    private const string ManifestColumnHeader = "Key\tRequired\tSatisfied\tEvidencePath\tEvidenceId\tNote";

    /// <summary>
    /// The ten items every manifest must contain, all required, unsatisfied and with empty path and
    /// ID. Their keys are already trimmed lowercase, so NormalizeKey leaves them unchanged. Their
    /// order sets the order of stop-reason checks and the leading order of items in
    /// CreateDefaultManifest.
    /// </summary>
    private static readonly WinUiMigrationEvidenceManifestItem[] DefaultItems =
    {
        CreateDefaultItem("environment-smoke-matrix", "Attach the real operator-machine environment smoke matrix evidence bundle."),
        CreateDefaultItem("line-capture-evidence-bundle", "Attach the real WinForms LINE capture evidence bundle."),
        CreateDefaultItem("run-pilot-readiness-bundle", "Attach the WinUI Run pilot readiness evidence bundle."),
        CreateDefaultItem("run-pilot-comparison-bundle", "Attach the WinForms and WinUI Run pilot comparison evidence bundle."),
        CreateDefaultItem("run-production-cutover-readiness-bundle", "Attach the production cutover readiness evidence bundle."),
        CreateDefaultItem("dredit-save-cutover-approval", "Attach DREdit production-save cutover approval evidence."),
        CreateDefaultItem("robot-settings-save-cutover-approval", "Attach Robot Settings production-save cutover approval evidence."),
        CreateDefaultItem("screen-settings-readiness", "Attach Screen Settings readiness evidence."),
        CreateDefaultItem("rollback-plan-review", "Attach the reviewed WinForms rollback plan."),
        CreateDefaultItem("operator-signoff", "Attach operator sign-off for the WinUI 3 field acceptance run.")
    };

    /// <summary>
    /// These match the seven key=value lines that BuildSummaryLines writes. Load indexes the parsed
    /// values with these keys directly, relying on ReadSummary having rejected any summary that
    /// lacks one.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    {
        "EvidenceId",
        "CanEnterFieldAcceptance",
        "WinUiProductionWritesRemainDisabled",
        "WinUiRealInputRemainsDisabled",
        "Message",
        "StopReason",
        "ItemCount"
    };

    /// <summary>
    /// Fallback order is the trimmed base directory, then LocalApplicationData, then the temp path.
    /// The DradeRen and evidence folder names are always appended to whichever one is used.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string baseDirectory = null)
    {
        var root = string.Empty;
        if (!string.IsNullOrWhiteSpace(baseDirectory))
        {
            // Example: "  D:\work  " becomes "D:\work", giving
            // "D:\work\DradeRen\WinUiMigrationEvidenceManifest".
            root = baseDirectory.Trim();
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            // GetFolderPath returns an empty string when the folder does not exist, which is what
            // lets the temp path fallback below take over.
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            root = Path.GetTempPath();
        }

        return Path.Combine(root, DefaultAppFolderName, DefaultEvidenceFolderName);
    }

    public WinUiMigrationEvidenceManifest CreateDefaultManifest(
        IEnumerable<WinUiMigrationEvidenceManifestItem> evidenceItems = null,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true)
    {
        // Maps each normalized key to a caller item. A later item with the same normalized key
        // replaces an earlier one, and items whose key normalizes to empty are dropped.
        var normalizedProvidedItems = new Dictionary<string, WinUiMigrationEvidenceManifestItem>(StringComparer.Ordinal);
        if (evidenceItems is not null)
        {
            foreach (var item in evidenceItems)
            {
                var key = NormalizeKey(item.Key);
                if (!string.IsNullOrEmpty(key))
                {
                    normalizedProvidedItems[key] = item;
                }
            }
        }

        var items = new List<WinUiMigrationEvidenceManifestItem>();
        foreach (var defaultItem in DefaultItems)
        {
            // Example: a provided item keyed " Operator-Signoff " normalizes to "operator-signoff"
            // and replaces that default in its fixed position.
            if (normalizedProvidedItems.TryGetValue(defaultItem.Key, out var providedItem))
            {
                // A matched default stays required whatever the caller set. Satisfied, path and ID
                // come from the caller, and a blank caller note falls back to the default note.
                items.Add(new WinUiMigrationEvidenceManifestItem(
                    defaultItem.Key,
                    required: true,
                    providedItem.Satisfied,
                    providedItem.EvidencePath,
                    providedItem.EvidenceId,
                    string.IsNullOrWhiteSpace(providedItem.Note) ? defaultItem.Note : providedItem.Note));
                // Removing matched keys leaves only non-default keys for the extras loop below, so
                // no default is added twice.
                normalizedProvidedItems.Remove(defaultItem.Key);
            }
            else
            {
                items.Add(defaultItem);
            }
        }

        // Extra items are appended after all defaults and keep their own Required flag.
        foreach (var extraItem in normalizedProvidedItems.Values)
        {
            var key = NormalizeKey(extraItem.Key);
            if (!string.IsNullOrEmpty(key))
            {
                items.Add(new WinUiMigrationEvidenceManifestItem(
                    key,
                    extraItem.Required,
                    extraItem.Satisfied,
                    extraItem.EvidencePath,
                    extraItem.EvidenceId,
                    extraItem.Note));
            }
        }

        // Evaluate normalizes again; because keys here are already unique and normalized, that
        // pass changes nothing but the Required flag of defaults, which is already true.
        return Evaluate(items, winUiProductionWritesRemainDisabled, winUiRealInputRemainsDisabled);
    }

    public WinUiMigrationEvidenceManifest Evaluate(
        IEnumerable<WinUiMigrationEvidenceManifestItem> evidenceItems,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true)
    {
        // Unlike CreateDefaultManifest, duplicates here keep the first occurrence, and blank keys
        // are skipped.
        var items = NormalizeItems(evidenceItems);
        var stopReason = GetStopReason(items, winUiProductionWritesRemainDisabled, winUiRealInputRemainsDisabled);
        // An empty stop reason is the only way to pass; every blocking condition yields a
        // non-empty reason.
        var canEnterFieldAcceptance = string.IsNullOrEmpty(stopReason);
        // Example: a missing sign-off gives "WinUI 3 field acceptance is blocked:
        // winui3-migration-operator-signoff-missing."
        var message = canEnterFieldAcceptance
            ? "WinUI 3 field acceptance evidence manifest is complete."
            : $"WinUI 3 field acceptance is blocked: {stopReason}.";
        // The ID covers the flags, the outcome, the stop reason and every item field, but not the
        // message text.
        var evidenceId = BuildEvidenceId(
            items,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            canEnterFieldAcceptance,
            stopReason);

        return new WinUiMigrationEvidenceManifest(
            items,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            canEnterFieldAcceptance,
            evidenceId,
            message,
            stopReason);
    }

    public WinUiMigrationEvidenceManifestResult Save(
        WinUiMigrationEvidenceManifest manifest,
        string directoryPath,
        bool overwrite = true)
    {
        // With no manifest there is no ID to report, so the failure carries neither.
        if (manifest is null)
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 migration evidence manifest is required.",
                "winui3-migration-evidence-manifest-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 migration evidence manifest directory is required.",
                "winui3-migration-evidence-directory-missing",
                manifest,
                manifest.EvidenceId);
        }

        try
        {
            // GetFullPath can throw ArgumentException or NotSupportedException on a bad path; the
            // catch below turns those into a failure result.
            var fullDirectoryPath = Path.GetFullPath(directoryPath.Trim());
            // Checked before CreateDirectory, which does nothing for an existing directory, so the
            // result can tell whether this call created it.
            var createdDirectory = !Directory.Exists(fullDirectoryPath);
            Directory.CreateDirectory(fullDirectoryPath);
            var summaryPath = Path.Combine(fullDirectoryPath, SummaryFileName);
            var manifestPath = Path.Combine(fullDirectoryPath, ManifestFileName);
            // With overwrite off, either file existing blocks writing both. The result still
            // reports whether the directory was just created and the byte size of the files
            // already there.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(manifestPath)))
            {
                return new WinUiMigrationEvidenceManifestResult(
                    isSuccess: false,
                    createdDirectory,
                    fullDirectoryPath,
                    summaryPath,
                    manifestPath,
                    GetTotalBytes(summaryPath, manifestPath),
                    manifest,
                    manifest.EvidenceId,
                    "WinUI 3 migration evidence manifest files already exist.",
                    "winui3-migration-evidence-file-exists");
            }

            // The manifest's stored EvidenceId and flags are written as given, without re-running
            // Evaluate. Load later recomputes them from the item rows and compares.
            File.WriteAllLines(summaryPath, BuildSummaryLines(manifest), Encoding.UTF8);
            File.WriteAllLines(manifestPath, BuildManifestLines(manifest), Encoding.UTF8);

            return new WinUiMigrationEvidenceManifestResult(
                isSuccess: true,
                createdDirectory,
                fullDirectoryPath,
                summaryPath,
                manifestPath,
                GetTotalBytes(summaryPath, manifestPath),
                manifest,
                manifest.EvidenceId,
                $"WinUI 3 migration evidence manifest saved to {fullDirectoryPath}.",
                string.Empty);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Exception types other than the four filtered ones propagate to the caller. The paths
            // reported here are built from the untrimmed input rather than a resolved full path.
            return Failure(
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ManifestFileName),
                $"WinUI 3 migration evidence manifest could not be saved: {ex.Message}",
                "winui3-migration-evidence-save-failed",
                manifest,
                manifest.EvidenceId);
        }
    }

    public WinUiMigrationEvidenceManifestResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 migration evidence manifest directory is required.",
                "winui3-migration-evidence-directory-missing");
        }

        // Declared outside the try so the catch can report the resolved directory. It stays empty
        // if GetFullPath itself threw.
        var fullDirectoryPath = string.Empty;

        try
        {
                fullDirectoryPath = Path.GetFullPath(directoryPath.Trim());
                var summaryPath = Path.Combine(fullDirectoryPath, SummaryFileName);
                var manifestPath = Path.Combine(fullDirectoryPath, ManifestFileName);

                // Checks run in order: directory, then summary file, then manifest file. Only the
                // first missing one is reported.
                if (!Directory.Exists(fullDirectoryPath))
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence manifest directory was not found.",
                        "winui3-migration-evidence-directory-not-found");
                }

                if (!File.Exists(summaryPath))
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence summary file was not found.",
                        "winui3-migration-evidence-summary-file-missing");
                }

                if (!File.Exists(manifestPath))
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence manifest file was not found.",
                        "winui3-migration-evidence-manifest-file-missing");
                }

                // The summary is parsed before the item table, so a summary fault is reported even
                // when both files are bad.
                var summaryResult = ReadSummary(summaryPath);
                if (!summaryResult.IsSuccess)
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        summaryResult.Message,
                        summaryResult.StopReason);
                }

                var manifestResult = ReadManifest(manifestPath);
                if (!manifestResult.IsSuccess)
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        manifestResult.Message,
                        manifestResult.StopReason);
                }

                // The indexer lookups inside these helpers cannot miss, because ReadSummary
                // already required every one of these keys. bool.TryParse accepts "True" or
                // "False" in any letter case.
                if (!TryGetBoolean(summaryResult.Values, "WinUiProductionWritesRemainDisabled", out var writesDisabled)
                    || !TryGetBoolean(summaryResult.Values, "WinUiRealInputRemainsDisabled", out var realInputDisabled)
                    || !TryGetBoolean(summaryResult.Values, "CanEnterFieldAcceptance", out var fieldAcceptance)
                    || !TryGetInt32(summaryResult.Values, "ItemCount", out var itemCount))
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence summary has invalid values.",
                        "winui3-migration-evidence-summary-invalid");
                }

                // Example: a summary saying ItemCount=11 beside a table with ten rows fails here,
                // before any evaluation.
                if (itemCount != manifestResult.Items.Count)
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence summary item count does not match the manifest file.",
                        "winui3-migration-evidence-item-count-mismatch");
                }

                // Re-evaluating the loaded rows with the loaded flags rebuilds the manifest from
                // scratch. The stored Message line is never compared, and this recomputed object,
                // not the parsed summary, is what the result returns.
                var expected = Evaluate(manifestResult.Items, writesDisabled, realInputDisabled);

                // Editing any item row, or a flag line, changes the recomputed ID, so such edits
                // surface here as an ID mismatch.
                if (!string.Equals(summaryResult.Values["EvidenceId"], expected.EvidenceId, StringComparison.Ordinal))
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence ID does not match the manifest state.",
                        "winui3-migration-evidence-id-mismatch",
                        expected,
                        expected.EvidenceId);
                }

                // This catches hand edits to the CanEnterFieldAcceptance or StopReason lines that
                // leave the stored EvidenceId intact, since those lines do not feed the stored ID.
                if (fieldAcceptance != expected.CanEnterFieldAcceptance
                    || !string.Equals(summaryResult.Values["StopReason"], expected.StopReason, StringComparison.Ordinal))
                {
                    return Failure(
                        fullDirectoryPath,
                        summaryPath,
                        manifestPath,
                        "WinUI 3 migration evidence summary does not match the manifest state.",
                        "winui3-migration-evidence-state-mismatch",
                        expected,
                        expected.EvidenceId);
                }

                // Loading never creates a directory, so createdDirectory is fixed to false.
                return new WinUiMigrationEvidenceManifestResult(
                    isSuccess: true,
                    createdDirectory: false,
                    fullDirectoryPath,
                    summaryPath,
                    manifestPath,
                    GetTotalBytes(summaryPath, manifestPath),
                    expected,
                    expected.EvidenceId,
                    $"WinUI 3 migration evidence manifest loaded from {fullDirectoryPath}.",
                    string.Empty);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return Failure(
                fullDirectoryPath,
                Path.Combine(fullDirectoryPath, SummaryFileName),
                Path.Combine(fullDirectoryPath, ManifestFileName),
                $"WinUI 3 migration evidence manifest could not be loaded: {ex.Message}",
                "winui3-migration-evidence-load-failed");
        }
    }

    /// <summary>
    /// The header comes first, then one key=value line per RequiredSummaryKeys entry. ReadSummary
    /// relies only on the header being first, not on the order of the other lines.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(WinUiMigrationEvidenceManifest manifest) =>
        new[]
        {
            SummaryHeader,
            $"EvidenceId={FormatValue(manifest.EvidenceId)}",
            $"CanEnterFieldAcceptance={FormatValue(manifest.CanEnterFieldAcceptance)}",
            $"WinUiProductionWritesRemainDisabled={FormatValue(manifest.WinUiProductionWritesRemainDisabled)}",
            $"WinUiRealInputRemainsDisabled={FormatValue(manifest.WinUiRealInputRemainsDisabled)}",
            $"Message={FormatValue(manifest.Message)}",
            $"StopReason={FormatValue(manifest.StopReason)}",
            $"ItemCount={FormatValue(manifest.Items.Count)}"
        };

    /// <summary>
    /// Two header lines, then one six-column row per item in list order. FormatValue strips tabs
    /// and line breaks so each row splits back into exactly six columns.
    /// </summary>
    private static IReadOnlyList<string> BuildManifestLines(WinUiMigrationEvidenceManifest manifest)
    {
        var lines = new List<string> { ManifestHeader, ManifestColumnHeader };
        foreach (var item in manifest.Items)
        {
            lines.Add(string.Join(
                "\t",
                FormatValue(item.Key),
                FormatValue(item.Required),
                FormatValue(item.Satisfied),
                FormatValue(item.EvidencePath),
                FormatValue(item.EvidenceId),
                FormatValue(item.Note)));
        }

        return lines;
    }

    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        // Reading with the same encoding used by Save keeps the header comparison exact.
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // An empty file fails here as an invalid header.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failed(
                "WinUI 3 migration evidence summary header is invalid.",
                "winui3-migration-evidence-summary-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            // Splitting on the first '=' lets values contain '='. Blank lines, lines without '='
            // and lines starting with '=' (separator 0) are all rejected as malformed.
            var separator = line.IndexOf('=');
            if (separator <= 0)
            {
                return SummaryReadResult.Failed(
                    $"WinUI 3 migration evidence summary line {index + 1} is malformed.",
                    "winui3-migration-evidence-summary-malformed-line");
            }

            // Example: "StopReason=winui3-migration-operator-signoff-missing" stores key
            // "StopReason". A repeated key keeps its last value, and unknown keys are kept but
            // ignored.
            values[line[..separator]] = line[(separator + 1)..];
        }

        foreach (var requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return SummaryReadResult.Failed(
                    $"WinUI 3 migration evidence summary is missing {requiredKey}.",
                    "winui3-migration-evidence-summary-invalid");
            }
        }

        return SummaryReadResult.Success(values);
    }

    private static ManifestReadResult ReadManifest(string manifestPath)
    {
        var lines = File.ReadAllLines(manifestPath, Encoding.UTF8);
        // Both header lines are required. A file with only the headers passes this check but then
        // fails the default-item check below.
        if (lines.Length < 2
            || !string.Equals(lines[0], ManifestHeader, StringComparison.Ordinal)
            || !string.Equals(lines[1], ManifestColumnHeader, StringComparison.Ordinal))
        {
            return ManifestReadResult.Failed(
                "WinUI 3 migration evidence manifest header is invalid.",
                "winui3-migration-evidence-manifest-invalid");
        }

        var items = new List<WinUiMigrationEvidenceManifestItem>();
        var seenKeys = new HashSet<string>(StringComparer.Ordinal);
        for (var index = 2; index < lines.Length; index++)
        {
            // Split keeps empty fields, so a row with an empty path or ID still yields six
            // columns.
            var columns = lines[index].Split('\t');
            if (columns.Length != 6)
            {
                return ManifestReadResult.Failed(
                    $"WinUI 3 migration evidence manifest line {index + 1} is malformed.",
                    "winui3-migration-evidence-manifest-malformed-line");
            }

            // Keys are normalized before the duplicate check, so "Rollback-Plan-Review" and
            // "rollback-plan-review" count as the same key.
            var key = NormalizeKey(columns[0]);
            if (string.IsNullOrWhiteSpace(key))
            {
                return ManifestReadResult.Failed(
                    $"WinUI 3 migration evidence manifest line {index + 1} has an empty key.",
                    "winui3-migration-evidence-manifest-empty-key");
            }

            if (!seenKeys.Add(key))
            {
                return ManifestReadResult.Failed(
                    $"WinUI 3 migration evidence manifest has a duplicate key: {key}.",
                    "winui3-migration-evidence-manifest-duplicate-key");
            }

            // The Required flag is taken as written; Evaluate later forces it to true for default
            // keys.
            if (!bool.TryParse(columns[1], out var required) || !bool.TryParse(columns[2], out var satisfied))
            {
                return ManifestReadResult.Failed(
                    $"WinUI 3 migration evidence manifest line {index + 1} has invalid boolean values.",
                    "winui3-migration-evidence-manifest-malformed-line");
            }

            items.Add(new WinUiMigrationEvidenceManifestItem(
                key,
                required,
                satisfied,
                columns[3],
                columns[4],
                columns[5]));
        }

        // Every one of the ten default keys must appear as a row; extra rows are allowed.
        foreach (var defaultItem in DefaultItems)
        {
            if (!seenKeys.Contains(defaultItem.Key))
            {
                return ManifestReadResult.Failed(
                    $"WinUI 3 migration evidence manifest is missing {defaultItem.Key}.",
                    "winui3-migration-evidence-required-item-missing");
            }
        }

        return ManifestReadResult.Success(items);
    }

    /// <summary>
    /// Produces the item list that Evaluate uses for the stop reason, the ID and the returned
    /// manifest.
    /// </summary>
    private static IReadOnlyList<WinUiMigrationEvidenceManifestItem> NormalizeItems(
        IEnumerable<WinUiMigrationEvidenceManifestItem> evidenceItems)
    {
        var normalized = new List<WinUiMigrationEvidenceManifestItem>();
        var seenKeys = new HashSet<string>(StringComparer.Ordinal);
        if (evidenceItems is not null)
        {
            foreach (var item in evidenceItems)
            {
                var key = NormalizeKey(item.Key);
                // The first item for a normalized key wins; later duplicates and blank keys are
                // skipped silently.
                if (string.IsNullOrWhiteSpace(key) || !seenKeys.Add(key))
                {
                    continue;
                }

                normalized.Add(new WinUiMigrationEvidenceManifestItem(
                    key,
                    item.Required || IsDefaultItemKey(key),
                    item.Satisfied,
                    item.EvidencePath,
                    item.EvidenceId,
                    item.Note));
            }
        }

        return normalized;
    }

    /// <summary>
    /// Priority order: production writes enabled, then real input enabled, then each default item
    /// in DefaultItems order, then any other required unsatisfied item in list order. Example:
    /// writes enabled and sign-off missing gives "winui3-migration-production-writes-enabled".
    /// </summary>
    private static string GetStopReason(
        IReadOnlyList<WinUiMigrationEvidenceManifestItem> items,
        bool winUiProductionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled)
    {
        if (!winUiProductionWritesRemainDisabled)
        {
            return "winui3-migration-production-writes-enabled";
        }

        if (!winUiRealInputRemainsDisabled)
        {
            return "winui3-migration-real-input-enabled";
        }

        foreach (var defaultItem in DefaultItems)
        {
            // Exact ordinal lookup works because Evaluate normalized every key before this runs.
            var item = items.FirstOrDefault(candidate =>
                string.Equals(candidate.Key, defaultItem.Key, StringComparison.Ordinal));
            // The Required test cannot trip after NormalizeItems, but it still blocks a default
            // item that is absent or unsatisfied.
            if (item is null || !item.Required || !item.Satisfied)
            {
                return $"winui3-migration-{defaultItem.Key}-missing";
            }
        }

        // Default items already passed above, so only extra required items can stop the run here.
        foreach (var item in items)
        {
            if (item.Required && !item.Satisfied)
            {
                return $"winui3-migration-{item.Key}-missing";
            }
        }

        return string.Empty;
    }

    private static string BuildEvidenceId(
        IReadOnlyList<WinUiMigrationEvidenceManifestItem> items,
        bool winUiProductionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool canEnterFieldAcceptance,
        string stopReason)
    {
        // StringBuilder.Append(bool) writes "True" or "False", so the hashed text is fixed for
        // given inputs.
        var builder = new StringBuilder();
        builder.Append("writes-disabled=").Append(winUiProductionWritesRemainDisabled).Append('\n');
        builder.Append("real-input-disabled=").Append(winUiRealInputRemainsDisabled).Append('\n');
        builder.Append("field-acceptance=").Append(canEnterFieldAcceptance).Append('\n');
        builder.Append("stop-reason=").Append(stopReason).Append('\n');
        // Sorting by key with ordinal order makes the ID independent of row order, so reordering
        // table rows keeps the same ID.
        foreach (var item in items.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            // Text fields go through FormatValue, so the hash uses the sanitized form that Save
            // writes and Load reads back.
            builder
                .Append(item.Key).Append('|')
                .Append(item.Required).Append('|')
                .Append(item.Satisfied).Append('|')
                .Append(FormatValue(item.EvidencePath)).Append('|')
                .Append(FormatValue(item.EvidenceId)).Append('|')
                .Append(FormatValue(item.Note)).Append('\n');
        }

        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
        // Only the first 8 of the 32 hash bytes are used, giving 16 lowercase hex characters.
        var hex = new StringBuilder(16);
        for (var index = 0; index < 8; index++)
        {
            hex.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        // The prefix is constant, so IDs differ only in their 16-character hex tail.
        return $"winui3-migration-evidence-manifest-{hex}";
    }

    /// <summary>
    /// The indexer throws if the key is absent, so callers must ensure the key exists, as
    /// ReadSummary does.
    /// </summary>
    private static bool TryGetBoolean(IReadOnlyDictionary<string, string> values, string key, out bool value) =>
        bool.TryParse(values[key], out value);

    /// <summary>
    /// NumberStyles.None accepts digits only: "10" parses, while "-1", " 10" and "+10" fail.
    /// </summary>
    private static bool TryGetInt32(IReadOnlyDictionary<string, string> values, string key, out int value) =>
        int.TryParse(values[key], NumberStyles.None, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Produces "True" or "False", which bool.TryParse reads back on load.
    /// </summary>
    private static string FormatValue(bool value) => value.ToString(CultureInfo.InvariantCulture);

    private static string FormatValue(int value) => value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Sanitizing on write means a value containing a newline or tab reads back with spaces
    /// instead. BuildEvidenceId hashes the sanitized text, so the EvidenceId recomputed on load
    /// still matches.
    /// </summary>
    private static string FormatValue(string value) => SanitizeValue(value ?? string.Empty);

    private static string SanitizeValue(string value)
    {
        return value
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Replace("\t", " ", StringComparison.Ordinal);
    }

    /// <summary>
    /// Null becomes empty. Example: " Rollback-Plan-Review " becomes "rollback-plan-review".
    /// </summary>
    private static string NormalizeKey(string key) => (key ?? string.Empty).Trim().ToLowerInvariant();

    /// <summary>
    /// Linear search over the ten defaults using exact ordinal comparison on an already normalized
    /// key.
    /// </summary>
    private static bool IsDefaultItemKey(string key) =>
        DefaultItems.Any(item => string.Equals(item.Key, key, StringComparison.Ordinal));

    /// <summary>
    /// Missing files add nothing, so the total is 0 when neither file exists.
    /// </summary>
    private static long GetTotalBytes(params string[] paths)
    {
        long total = 0;
        foreach (var path in paths)
        {
            if (File.Exists(path))
            {
                total += new FileInfo(path).Length;
            }
        }

        return total;
    }

    /// <summary>
    /// Every default starts required and unsatisfied, with empty path and ID, so a fresh manifest
    /// is blocked until evidence is supplied.
    /// </summary>
    private static WinUiMigrationEvidenceManifestItem CreateDefaultItem(string key, string note) =>
        new(key, required: true, satisfied: false, string.Empty, string.Empty, note);

    /// <summary>
    /// Failures always report createdDirectory as false. The manifest and ID default to none and
    /// empty, and the byte total still counts whichever of the two files exist.
    /// </summary>
    private static WinUiMigrationEvidenceManifestResult Failure(
        string directoryPath,
        string summaryPath,
        string manifestPath,
        string message,
        string stopReason,
        WinUiMigrationEvidenceManifest manifest = null,
        string evidenceId = "") =>
        new(
            isSuccess: false,
            createdDirectory: false,
            directoryPath,
            summaryPath,
            manifestPath,
            GetTotalBytes(summaryPath, manifestPath),
            manifest,
            evidenceId,
            message,
            stopReason);

    /// <summary>
    /// Carries either the parsed summary values or a failure message and stop reason that Load
    /// passes through unchanged.
    /// </summary>
    private sealed class SummaryReadResult
    {
        private SummaryReadResult(
            bool isSuccess,
            IReadOnlyDictionary<string, string> values,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Values = values;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyDictionary<string, string> Values { get; }

        public string Message { get; }

        public string StopReason { get; }

        public static SummaryReadResult Success(IReadOnlyDictionary<string, string> values) =>
            new(isSuccess: true, values, string.Empty, string.Empty);

        /// <summary>
        /// A failure carries an empty dictionary rather than null, so Values can always be read.
        /// </summary>
        public static SummaryReadResult Failed(string message, string stopReason) =>
            new(false, new Dictionary<string, string>(StringComparer.Ordinal), message, stopReason);
    }

    /// <summary>
    /// Carries either the parsed item rows or a failure message and stop reason that Load passes
    /// through unchanged.
    /// </summary>
    private sealed class ManifestReadResult
    {
        private ManifestReadResult(
            bool isSuccess,
            IReadOnlyList<WinUiMigrationEvidenceManifestItem> items,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Items = items;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyList<WinUiMigrationEvidenceManifestItem> Items { get; }

        public string Message { get; }

        public string StopReason { get; }

        public static ManifestReadResult Success(IReadOnlyList<WinUiMigrationEvidenceManifestItem> items) =>
            new(isSuccess: true, items, string.Empty, string.Empty);

        /// <summary>
        /// A failure carries an empty array rather than null, so Items.Count is always readable.
        /// </summary>
        public static ManifestReadResult Failed(string message, string stopReason) =>
            new(false, Array.Empty<WinUiMigrationEvidenceManifestItem>(), message, stopReason);
    }
}

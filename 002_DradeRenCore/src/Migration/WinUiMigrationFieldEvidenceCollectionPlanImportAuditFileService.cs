/*
 * Writes a summary and a review file that audit a field evidence plan import, and later reads them
 * back and checks that they agree. Save flattens an import result into a key=value summary and a
 * tab-separated review with one row per item. It stamps the summary with an evidence ID hashed
 * from the counts, the identifiers and the item rows. Load checks headers, row shape, required
 * keys, count arithmetic and success rules, then recomputes that hash from the loaded text. Every
 * failure, including caught exceptions, comes back as a result object with a message and a stop
 * reason rather than as a thrown exception.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// Saves and reloads WinUI 3 field evidence plan import audit files without modifying the imported files.
/// </summary>
public sealed class WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService : IWinUiMigrationFieldEvidenceCollectionPlanImportAuditFileService
{
    /// <summary>
    /// Plan import audit summary file name.
    /// </summary>
    public const string SummaryFileName = "winui3_field_evidence_collection_plan_import_summary.txt";

    /// <summary>
    /// Plan import audit review file name.
    /// </summary>
    public const string ReviewFileName = "winui3_field_evidence_collection_plan_import_review.tsv";

    /// <summary>
    /// Each file's first line must equal its header exactly, by ordinal comparison, or Load rejects
    /// it before reading any data.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_FIELD_EVIDENCE_COLLECTION_PLAN_IMPORT_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_WINUI3_FIELD_EVIDENCE_COLLECTION_PLAN_IMPORT_REVIEW_V1";
    /// <summary>
    /// The review file's second line must equal this text exactly. Its ten names match the field
    /// order written by BuildReviewLines and the indexes read by ReadReview, so all three must
    /// change together.
    /// </summary>
    private const string ReviewColumns = "Key\tRequired\tCompleted\tEvidencePathComplete\tEvidenceIdComplete\tApplied\tEvidencePath\tEvidenceId\tMessage\tStopReason";
    /// <summary>
    /// Every valid evidence ID is this prefix followed by 16 lowercase hex characters.
    /// TryBuildResult rejects a loaded ID that lacks the prefix before it does any other check.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-field-evidence-plan-import-audit-";
    /// <summary>
    /// ReadSummary fails when any of these keys is absent, and it accepts and ignores extra keys.
    /// TryBuildResult indexes the dictionary by these names without further checks, so a key read
    /// there must also be listed here.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "ImportSucceeded",
        "CanEnterFieldAcceptance",
        "PlanItemCount",
        "AppliedItemCount",
        "SkippedPlanItemCount",
        "LoadableAttemptedItemCount",
        "LoadableImportedItemCount",
        "LoadableFailedItemCount",
        "PlanEvidenceId",
        "ManifestEvidenceId",
        "Message",
        "StopReason"
    ];

    /// <summary>
    /// Returns the current user default directory for WinUI 3 field evidence collection plan import audit files.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        // A null, empty or whitespace-only override falls back to the current user's local
        // application data folder.
        var baseDirectory = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        // With an override such as "data", the result is "data" joined with "DradeRen" and then
        // "WinUiMigrationFieldEvidenceCollectionPlanImport", using the platform's path separator.
        return Path.Combine(baseDirectory, "DradeRen", "WinUiMigrationFieldEvidenceCollectionPlanImport");
    }

    /// <summary>
    /// Saves plan import audit files, optionally overwriting existing files.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult Save(
        WinUiMigrationFieldEvidenceCollectionPlanImportResult importResult,
        string directoryPath,
        bool overwrite = false)
    {
        // Argument checks return failures with empty paths and touch the file system not at all.
        if (importResult is null)
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 field evidence plan import result is required.",
                "winui3-field-evidence-plan-import-audit-result-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 field evidence plan import audit directory is required.",
                "winui3-field-evidence-plan-import-audit-directory-missing");
        }

        try
        {
            // This is recorded before CreateDirectory so that createdDirectory reports true only
            // when this call made the folder.
            var directoryExistedBefore = Directory.Exists(directoryPath);
            // CreateDirectory does nothing for an existing folder. It runs before the
            // existing-file check, so the folder stays in place even when the save is then
            // refused.
            Directory.CreateDirectory(directoryPath);
            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);
            // Either file already present blocks the save unless overwrite is set, so a save
            // without overwrite never replaces one file of an existing pair.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence plan import audit files already exist.",
                    "winui3-field-evidence-plan-import-audit-file-exists");
            }

            // The ID is computed once, and the same value is written into the summary and returned
            // to the caller.
            var evidenceId = BuildEvidenceId(importResult);
            // The summary is written before the review. If the review write throws, the new
            // summary stays on disk and the catch below reports a save failure.
            File.WriteAllLines(summaryPath, BuildSummaryLines(importResult, evidenceId), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(importResult.ItemResults), Encoding.UTF8);

            // The returned byte count is read back from the files on disk after both writes. It is
            // not counted from the lines that were written.
            return new WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult(
                isSuccess: true,
                createdDirectory: !directoryExistedBefore,
                directoryPath: directoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: GetTotalBytes(summaryPath, reviewPath),
                importSucceeded: importResult.IsSuccess,
                canEnterFieldAcceptance: importResult.CanEnterFieldAcceptance,
                planItemCount: importResult.PlanItemCount,
                appliedItemCount: importResult.AppliedItemCount,
                skippedPlanItemCount: importResult.SkippedPlanItemCount,
                loadableAttemptedItemCount: importResult.LoadableAttemptedItemCount,
                loadableImportedItemCount: importResult.LoadableImportedItemCount,
                loadableFailedItemCount: importResult.LoadableFailedItemCount,
                planEvidenceId: importResult.PlanFileResult?.EvidenceId ?? string.Empty,
                manifestEvidenceId: importResult.Manifest.EvidenceId,
                evidenceId: evidenceId,
                message: "WinUI 3 field evidence plan import audit files were saved.",
                stopReason: importResult.StopReason,
                itemResults: importResult.ItemResults);
        }
        catch (Exception exception)
        {
            // The catch covers I/O errors and anything thrown while the lines are built. The
            // result still reports the target paths with all counts at zero.
            return Failure(
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ReviewFileName),
                $"WinUI 3 field evidence plan import audit files could not be saved: {exception.Message}",
                "winui3-field-evidence-plan-import-audit-save-failed");
        }
    }

    /// <summary>
    /// Loads saved plan import audit files and validates summary/review consistency.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult Load(string directoryPath)
    {
        // Load checks in this order: directory argument, directory existence, summary file, review
        // file, summary parse, review parse, then cross-checks. The first problem found decides
        // the stop reason.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 field evidence plan import audit directory is required.",
                "winui3-field-evidence-plan-import-audit-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence plan import audit directory was not found.",
                    "winui3-field-evidence-plan-import-audit-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence plan import audit summary file was not found.",
                    "winui3-field-evidence-plan-import-audit-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence plan import audit review file was not found.",
                    "winui3-field-evidence-plan-import-audit-review-file-missing");
            }

            // The summary is parsed first, so a bad summary is reported even when the review is
            // also bad.
            var summaryRead = ReadSummary(summaryPath);
            if (!summaryRead.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, summaryRead.Message, summaryRead.StopReason);
            }

            var reviewRead = ReadReview(reviewPath);
            if (!reviewRead.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, reviewRead.Message, reviewRead.StopReason);
            }

            // The null test guards the out value, so a true return with no result is still treated
            // as a failure.
            if (!TryBuildResult(directoryPath, summaryPath, reviewPath, summaryRead.Values, reviewRead.Items, out var result, out var message, out var stopReason)
                || result is null)
            {
                return Failure(directoryPath, summaryPath, reviewPath, message, stopReason);
            }

            return result;
        }
        catch (Exception exception)
        {
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                $"WinUI 3 field evidence plan import audit files could not be loaded: {exception.Message}",
                "winui3-field-evidence-plan-import-audit-load-failed");
        }
    }

    /// <summary>
    /// This is a lazy iterator, so File.WriteAllLines pulls each line as it writes. Text values go
    /// through EscapeField so that a value cannot add lines to the file. Counts use the invariant
    /// culture so that TryReadInt32 can parse them back.
    /// </summary>
    private static IEnumerable<string> BuildSummaryLines(
        WinUiMigrationFieldEvidenceCollectionPlanImportResult importResult,
        string evidenceId)
    {
        yield return SummaryHeader;
        yield return $"EvidenceId={EscapeField(evidenceId)}";
        yield return $"ImportSucceeded={FormatBoolean(importResult.IsSuccess)}";
        yield return $"CanEnterFieldAcceptance={FormatBoolean(importResult.CanEnterFieldAcceptance)}";
        yield return $"PlanItemCount={importResult.PlanItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"AppliedItemCount={importResult.AppliedItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"SkippedPlanItemCount={importResult.SkippedPlanItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"LoadableAttemptedItemCount={importResult.LoadableAttemptedItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"LoadableImportedItemCount={importResult.LoadableImportedItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"LoadableFailedItemCount={importResult.LoadableFailedItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"PlanEvidenceId={EscapeField(importResult.PlanFileResult?.EvidenceId ?? string.Empty)}";
        yield return $"ManifestEvidenceId={EscapeField(importResult.Manifest.EvidenceId)}";
        yield return $"Message={EscapeField(importResult.Message)}";
        yield return $"StopReason={EscapeField(importResult.StopReason)}";
    }

    /// <summary>
    /// A null item collection yields only the header and column lines, which Load reads as zero
    /// rows.
    /// </summary>
    private static IEnumerable<string> BuildReviewLines(
        IEnumerable<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> items)
    {
        yield return ReviewHeader;
        yield return ReviewColumns;
        foreach (var item in items ?? [])
        {
            // Each row has exactly ten tab-separated fields. EscapeField removes tabs from text
            // fields so that a value cannot shift the columns.
            yield return string.Join(
                '\t',
                EscapeField(item.Key),
                FormatBoolean(item.Required),
                FormatBoolean(item.Completed),
                FormatBoolean(item.EvidencePathComplete),
                FormatBoolean(item.EvidenceIdComplete),
                FormatBoolean(item.Applied),
                EscapeField(item.EvidencePath),
                EscapeField(item.EvidenceId),
                EscapeField(item.Message),
                EscapeField(item.StopReason));
        }
    }

    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        // Lines are split with any line ending, so a file edited to use different line endings
        // still reads the same way.
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // An empty file or a wrong first line fails before any keys are parsed.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                "WinUI 3 field evidence plan import audit summary header is invalid.",
                "winui3-field-evidence-plan-import-audit-summary-header-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];
            // Blank or whitespace-only lines are skipped wherever they appear after the header.
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The line is split at the first '=', so a value may itself contain '='. An index of
            // zero (empty key) or -1 (no '=') marks the line as malformed.
            var separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 field evidence plan import audit summary is malformed.",
                    "winui3-field-evidence-plan-import-audit-summary-malformed");
            }

            // The key and the value are kept as they appear, without trimming, so "EvidenceId =x"
            // gives a key that never matches a required name.
            var key = line[..separatorIndex];
            var value = line[(separatorIndex + 1)..];
            // A repeated key fails with the same stop reason as a malformed line, though the
            // message differs.
            if (values.ContainsKey(key))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 field evidence plan import audit summary has duplicate keys.",
                    "winui3-field-evidence-plan-import-audit-summary-malformed");
            }

            values.Add(key, value);
        }

        // Presence is the only thing checked here. Whether the values parse is decided later in
        // TryBuildResult.
        foreach (var key in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(key))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 field evidence plan import audit summary is missing required keys.",
                    "winui3-field-evidence-plan-import-audit-summary-required-key-missing");
            }
        }

        return new SummaryReadResult(true, values, string.Empty, string.Empty);
    }

    private static ReviewReadResult ReadReview(string reviewPath)
    {
        // The review is checked in order: header on the first line, column names on the second
        // line, data rows from the third line on.
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                [],
                "WinUI 3 field evidence plan import audit review header is invalid.",
                "winui3-field-evidence-plan-import-audit-review-header-invalid");
        }

        // A file holding only the header line fails here with the columns stop reason.
        if (lines.Length < 2 || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                [],
                "WinUI 3 field evidence plan import audit review columns are invalid.",
                "winui3-field-evidence-plan-import-audit-review-columns-invalid");
        }

        var items = new List<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult>();
        var keys = new HashSet<string>(StringComparer.Ordinal);
        for (var index = 2; index < lines.Length; index++)
        {
            var line = lines[index];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // String.Split keeps empty fields, so an empty evidence path or message still counts
            // toward the ten columns.
            var values = line.Split('\t');
            // A row needs exactly ten fields, a non-blank key, and text that bool.TryParse accepts
            // in all five flag columns. The last four text columns may hold anything.
            if (values.Length != 10
                || string.IsNullOrWhiteSpace(values[0])
                || !TryReadBoolean(values[1], out var required)
                || !TryReadBoolean(values[2], out var completed)
                || !TryReadBoolean(values[3], out var evidencePathComplete)
                || !TryReadBoolean(values[4], out var evidenceIdComplete)
                || !TryReadBoolean(values[5], out var applied))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 field evidence plan import audit review row is malformed.",
                    "winui3-field-evidence-plan-import-audit-review-row-malformed");
            }

            // HashSet.Add returns false for a key already seen, compared by ordinal, so "A" and
            // "a" count as different keys.
            if (!keys.Add(values[0]))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 field evidence plan import audit review row keys must be unique.",
                    "winui3-field-evidence-plan-import-audit-review-row-duplicate");
            }

            // Rows are rebuilt in file order. BuildEvidenceId later sorts them by key, so the
            // order of rows does not change the hash.
            items.Add(new WinUiMigrationFieldEvidenceCollectionPlanImportItemResult(
                key: values[0],
                required: required,
                completed: completed,
                evidencePathComplete: evidencePathComplete,
                evidenceIdComplete: evidenceIdComplete,
                applied: applied,
                evidencePath: values[6],
                evidenceId: values[7],
                message: values[8],
                stopReason: values[9]));
        }

        return new ReviewReadResult(true, items, string.Empty, string.Empty);
    }

    private static bool TryBuildResult(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        IReadOnlyDictionary<string, string> values,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> items,
        out WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult? result,
        out string message,
        out string stopReason)
    {
        result = null;
        message = string.Empty;
        stopReason = string.Empty;

        // Indexing is safe here because ReadSummary returns success only when every required key
        // is present.
        var evidenceId = values["EvidenceId"];
        if (!evidenceId.StartsWith(EvidenceIdPrefix, StringComparison.Ordinal))
        {
            message = "WinUI 3 field evidence plan import audit evidence ID is invalid.";
            stopReason = "winui3-field-evidence-plan-import-audit-evidence-id-invalid";
            return false;
        }

        // All booleans and counts must parse. TryReadInt32 also rejects negative numbers, so a
        // count of -1 fails here and not in the consistency checks.
        if (!TryReadBoolean(values["ImportSucceeded"], out var importSucceeded)
            || !TryReadBoolean(values["CanEnterFieldAcceptance"], out var canEnterFieldAcceptance)
            || !TryReadInt32(values["PlanItemCount"], out var planItemCount)
            || !TryReadInt32(values["AppliedItemCount"], out var appliedItemCount)
            || !TryReadInt32(values["SkippedPlanItemCount"], out var skippedPlanItemCount)
            || !TryReadInt32(values["LoadableAttemptedItemCount"], out var loadableAttemptedItemCount)
            || !TryReadInt32(values["LoadableImportedItemCount"], out var loadableImportedItemCount)
            || !TryReadInt32(values["LoadableFailedItemCount"], out var loadableFailedItemCount))
        {
            message = "WinUI 3 field evidence plan import audit summary values are invalid.";
            stopReason = "winui3-field-evidence-plan-import-audit-summary-invalid";
            return false;
        }

        // Each row is either applied or skipped, so appliedRows plus skippedRows always equals
        // items.Count.
        var appliedRows = items.Count(item => item.Applied);
        var skippedRows = items.Count(item => !item.Applied);
        var readStopReason = values["StopReason"];
        // A claimed success needs at least one applied item, no failed loadable items and a blank
        // stop reason. For example, ImportSucceeded=True with AppliedItemCount=0 is rejected.
        var invalidSuccessClaim = importSucceeded
            && (!(appliedItemCount != 0 && loadableFailedItemCount == 0)
                || !string.IsNullOrWhiteSpace(readStopReason));

        // The summary counts must agree with the rows. For example, 3 rows with 2 applied need
        // PlanItemCount=3, AppliedItemCount=2 and SkippedPlanItemCount=1. Imported and failed
        // counts may not exceed attempted counts, and field acceptance requires a successful
        // import.
        if (planItemCount != items.Count
            || appliedItemCount != appliedRows
            || skippedPlanItemCount != skippedRows
            || appliedItemCount + skippedPlanItemCount != planItemCount
            || loadableImportedItemCount > loadableAttemptedItemCount
            || loadableFailedItemCount > loadableAttemptedItemCount
            || (canEnterFieldAcceptance && !importSucceeded)
            || invalidSuccessClaim)
        {
            message = "WinUI 3 field evidence plan import audit summary does not match review rows.";
            stopReason = "winui3-field-evidence-plan-import-audit-state-mismatch";
            return false;
        }

        // The ID is recomputed from the parsed values and the rows, so an edit to any hashed value
        // after saving changes the expected ID.
        var expectedEvidenceId = BuildEvidenceId(
            importSucceeded,
            canEnterFieldAcceptance,
            planItemCount,
            appliedItemCount,
            skippedPlanItemCount,
            loadableAttemptedItemCount,
            loadableImportedItemCount,
            loadableFailedItemCount,
            values["PlanEvidenceId"],
            values["ManifestEvidenceId"],
            readStopReason,
            items);

        // Required, Completed, evidence paths, row messages and the summary Message do not feed
        // the hash. Edits to those alone pass this comparison.
        if (!string.Equals(evidenceId, expectedEvidenceId, StringComparison.Ordinal))
        {
            message = "WinUI 3 field evidence plan import audit evidence ID does not match loaded rows.";
            stopReason = "winui3-field-evidence-plan-import-audit-evidence-id-mismatch";
            return false;
        }

        // createdDirectory is always false on load. The message is a fixed load text; the saved
        // Message value is required to be present but is not carried into the result.
        result = new WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult(
            isSuccess: true,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: GetTotalBytes(summaryPath, reviewPath),
            importSucceeded: importSucceeded,
            canEnterFieldAcceptance: canEnterFieldAcceptance,
            planItemCount: planItemCount,
            appliedItemCount: appliedItemCount,
            skippedPlanItemCount: skippedPlanItemCount,
            loadableAttemptedItemCount: loadableAttemptedItemCount,
            loadableImportedItemCount: loadableImportedItemCount,
            loadableFailedItemCount: loadableFailedItemCount,
            planEvidenceId: values["PlanEvidenceId"],
            manifestEvidenceId: values["ManifestEvidenceId"],
            evidenceId: evidenceId,
            message: "WinUI 3 field evidence plan import audit files were loaded.",
            stopReason: readStopReason,
            itemResults: items);
        return true;
    }

    /// <summary>
    /// This overload feeds the same fields, in the same order, as the loaded-values overload, so a
    /// save and a later load hash the same kinds of data.
    /// </summary>
    private static string BuildEvidenceId(WinUiMigrationFieldEvidenceCollectionPlanImportResult importResult)
    {
        return BuildEvidenceId(
            importResult.IsSuccess,
            importResult.CanEnterFieldAcceptance,
            importResult.PlanItemCount,
            importResult.AppliedItemCount,
            importResult.SkippedPlanItemCount,
            importResult.LoadableAttemptedItemCount,
            importResult.LoadableImportedItemCount,
            importResult.LoadableFailedItemCount,
            importResult.PlanFileResult?.EvidenceId ?? string.Empty,
            importResult.Manifest.EvidenceId,
            importResult.StopReason,
            importResult.ItemResults);
    }

    /// <summary>
    /// The overload builds one canonical string: eight state values, the plan and manifest IDs and
    /// the stop reason, joined by '|', followed by one "|key:applied:evidenceId:stopReason" part
    /// per item.
    /// </summary>
    private static string BuildEvidenceId(
        bool importSucceeded,
        bool canEnterFieldAcceptance,
        int planItemCount,
        int appliedItemCount,
        int skippedPlanItemCount,
        int loadableAttemptedItemCount,
        int loadableImportedItemCount,
        int loadableFailedItemCount,
        string planEvidenceId,
        string manifestEvidenceId,
        string stopReason,
        IEnumerable<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> items)
    {
        var builder = new StringBuilder();
        // StringBuilder.Append(bool) writes "True" or "False", which is the same text on save and
        // on load.
        builder.Append(importSucceeded);
        builder.Append('|');
        builder.Append(canEnterFieldAcceptance);
        builder.Append('|');
        builder.Append(planItemCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('|');
        builder.Append(appliedItemCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('|');
        builder.Append(skippedPlanItemCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('|');
        builder.Append(loadableAttemptedItemCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('|');
        builder.Append(loadableImportedItemCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('|');
        builder.Append(loadableFailedItemCount.ToString(CultureInfo.InvariantCulture));
        builder.Append('|');
        builder.Append(planEvidenceId ?? string.Empty);
        builder.Append('|');
        builder.Append(manifestEvidenceId ?? string.Empty);
        builder.Append('|');
        builder.Append(stopReason ?? string.Empty);

        // Items are sorted by key with ordinal comparison. Rows with keys "b" then "a" give the
        // same text as rows with keys "a" then "b".
        foreach (var item in (items ?? [])
                     .OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            builder.Append('|');
            builder.Append(item.Key);
            builder.Append(':');
            builder.Append(item.Applied);
            builder.Append(':');
            builder.Append(item.EvidenceId);
            builder.Append(':');
            builder.Append(item.StopReason);
        }

        // SHA-256 runs over the UTF-8 bytes of the canonical string.
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
        var shortHash = new StringBuilder(16);
        // Only the first 8 of the 32 hash bytes are used, each written as two lowercase hex
        // digits, which gives a 16-character suffix.
        for (var index = 0; index < 8; index++)
        {
            shortHash.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return $"{EvidenceIdPrefix}{shortHash}";
    }

    private static bool TryReadBoolean(string value, out bool result)
    {
        // bool.TryParse ignores case and surrounding whitespace, so "true" and " False " both
        // parse.
        return bool.TryParse(value, out result);
    }

    private static bool TryReadInt32(string value, out int result)
    {
        // NumberStyles.Integer allows surrounding whitespace and a leading sign. The added check
        // then rejects any negative value, so "-5" fails.
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)
            && result >= 0;
    }

    private static string FormatBoolean(bool value)
    {
        // Writes "True" or "False", which TryReadBoolean parses back.
        return value ? bool.TrueString : bool.FalseString;
    }

    private static string EscapeField(string value)
    {
        // A null value becomes empty. Carriage returns, line feeds and tabs become spaces, and the
        // result is trimmed, so "a\tb\n" becomes "a b".
        return (value ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Trim();
    }

    private static long GetTotalBytes(params string[] paths)
    {
        // Paths whose files do not exist count as zero, so a result never fails only because one
        // file is missing.
        return paths.Where(File.Exists).Select(path => new FileInfo(path).Length).Sum();
    }

    private static WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        // Every failure carries zeroed counts, empty identifiers, null item results and
        // createdDirectory false, even after Save has created the directory.
        return new WinUiMigrationFieldEvidenceCollectionPlanImportAuditFileResult(
            isSuccess: false,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: 0L,
            importSucceeded: false,
            canEnterFieldAcceptance: false,
            planItemCount: 0,
            appliedItemCount: 0,
            skippedPlanItemCount: 0,
            loadableAttemptedItemCount: 0,
            loadableImportedItemCount: 0,
            loadableFailedItemCount: 0,
            planEvidenceId: string.Empty,
            manifestEvidenceId: string.Empty,
            evidenceId: string.Empty,
            message: message,
            stopReason: stopReason,
            itemResults: null);
    }

    /// <summary>
    /// Holds ReadSummary's outcome. On failure, Values may hold the keys read before the error, but
    /// Load ignores them.
    /// </summary>
    private sealed class SummaryReadResult
    {
        public SummaryReadResult(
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
    }

    /// <summary>
    /// Holds ReadReview's outcome. On failure, Items may hold the rows read before the bad row, but
    /// Load ignores them.
    /// </summary>
    private sealed class ReviewReadResult
    {
        public ReviewReadResult(
            bool isSuccess,
            IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> items,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Items = items;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanImportItemResult> Items { get; }

        public string Message { get; }

        public string StopReason { get; }
    }
}

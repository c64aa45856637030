/*
 * Saves a field evidence collection plan as two UTF-8 text files in one directory and loads it
 * back: a key=value summary and a tab-separated review table with one row per item. Save validates
 * its inputs, creates the directory, refuses to replace existing files unless overwrite is set,
 * then writes the summary before the review. Load checks in a fixed order: the directory, both
 * files, the summary header and keys, the review header, columns and rows. It then recomputes the
 * counts from the rows and rejects the pair if they disagree with the summary or if a gate flag
 * breaks its rule. Every problem, including a thrown exception, comes back as a failed result
 * carrying a stop reason rather than as an exception.
 */
using System.Globalization;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationFieldEvidenceCollectionPlanFileService : IWinUiMigrationFieldEvidenceCollectionPlanFileService
{
    /// <summary>
    /// Save and Load both join these fixed names to the caller's directory, so each directory holds
    /// at most one plan.
    /// </summary>
    public const string SummaryFileName = "winui3_field_evidence_collection_plan_summary.txt";
    public const string ReviewFileName = "winui3_field_evidence_collection_plan_review.tsv";

    /// <summary>
    /// Each header must match the first line of its file exactly, with ordinal comparison, or Load
    /// fails before reading any values.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_FIELD_EVIDENCE_COLLECTION_PLAN_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_WINUI3_FIELD_EVIDENCE_COLLECTION_PLAN_REVIEW_V1";
    /// <summary>
    /// This must match the second review line exactly, and its ten columns match the ten-field
    /// check in ReadReview and the order in BuildReviewLines; all three change together.
    /// </summary>
    private const string ReviewColumns = "Key\tCategory\tRequired\tCompleted\tEvidencePathComplete\tEvidenceIdComplete\tEvidencePath\tEvidenceId\tAction\tStopReason";
    /// <summary>
    /// Load rejects a summary whose EvidenceId does not start with this prefix, but Save writes the
    /// plan's ID without checking it.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-field-evidence-plan-";
    /// <summary>
    /// Items in these three categories are left out of the missing path and ID counts by
    /// IsEvidenceItem, and Safety items also feed the blocked count.
    /// </summary>
    private const string GapReportCategory = "Gap report";
    private const string ManifestCategory = "Manifest";
    private const string SafetyCategory = "Safety";

    /// <summary>
    /// ReadSummary requires all twelve keys, in any order; extra keys are kept but ignored, and the
    /// Message value is read but not used by TryBuildResult.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    {
        "EvidenceId",
        "CanCollectFieldEvidence",
        "CanEnterFieldAcceptance",
        "OpenItemCount",
        "BlockedSafetyItemCount",
        "MissingEvidencePathCount",
        "MissingEvidenceIdCount",
        "ProductionWritesRemainDisabled",
        "RealInputRemainsDisabled",
        "ProductionCutoverCommandEnabled",
        "Message",
        "StopReason"
    };

    /// <summary>
    /// A null or blank argument falls back to the user's local application data folder, so a given
    /// root yields root\DradeRen\WinUiMigrationFieldEvidenceCollectionPlan; the directory is not
    /// created here.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var root = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(root, "DradeRen", "WinUiMigrationFieldEvidenceCollectionPlan");
    }

    public WinUiMigrationFieldEvidenceCollectionPlanFileResult Save(
        WinUiMigrationFieldEvidenceCollectionPlan plan,
        string directoryPath,
        bool overwrite = false)
    {
        if (plan is null)
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 field evidence collection plan is required.",
                "winui3-field-evidence-plan-file-plan-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 field evidence collection plan directory is required.",
                "winui3-field-evidence-plan-file-directory-missing");
        }

        try
        {
            // This is read before CreateDirectory, which does nothing for an existing directory,
            // so the result can report whether this call made it.
            var createdDirectory = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            // Without overwrite, either file already existing is enough to stop, so an older
            // summary is never paired with a new review.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence collection plan files already exist.",
                    "winui3-field-evidence-plan-file-exists");
            }

            // The summary is written first; if writing the review then throws, the new summary
            // stays on disk and a later Save without overwrite fails as file-exists.
            File.WriteAllLines(summaryPath, BuildSummaryLines(plan), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(plan), Encoding.UTF8);

            // The returned fields echo the plan object rather than re-reading the files, so
            // escaping done while writing is not reflected in Items.
            return new WinUiMigrationFieldEvidenceCollectionPlanFileResult(
                true,
                createdDirectory,
                directoryPath,
                summaryPath,
                reviewPath,
                GetTotalBytes(summaryPath, reviewPath),
                plan.Items,
                plan.CanCollectFieldEvidence,
                plan.CanEnterFieldAcceptance,
                plan.OpenItemCount,
                plan.BlockedSafetyItemCount,
                plan.MissingEvidencePathCount,
                plan.MissingEvidenceIdCount,
                plan.ProductionWritesRemainDisabled,
                plan.RealInputRemainsDisabled,
                plan.ProductionCutoverCommandEnabled,
                plan.EvidenceId,
                "WinUI 3 field evidence collection plan files were saved.",
                plan.StopReason);
        }
        catch (Exception ex)
        {
            return Failure(
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ReviewFileName),
                $"WinUI 3 field evidence collection plan files could not be saved: {ex.Message}",
                "winui3-field-evidence-plan-file-save-failed");
        }
    }

    /// <summary>
    /// The checks run in this order and the first failure's message and stop reason are returned,
    /// so a missing summary is reported even when the review is also missing.
    /// </summary>
    public WinUiMigrationFieldEvidenceCollectionPlanFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 field evidence collection plan directory is required.",
                "winui3-field-evidence-plan-file-directory-missing");
        }

        // The paths are built before the try block so that the catch can still report them.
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
                    "WinUI 3 field evidence collection plan directory was not found.",
                    "winui3-field-evidence-plan-file-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence collection plan summary file was not found.",
                    "winui3-field-evidence-plan-file-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 field evidence collection plan review file was not found.",
                    "winui3-field-evidence-plan-file-review-file-missing");
            }

            var summary = ReadSummary(summaryPath);
            if (!summary.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, summary.Message, summary.StopReason);
            }

            var review = ReadReview(reviewPath);
            if (!review.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, review.Message, review.StopReason);
            }

            // The null test keeps the compiler's nullable flow analysis satisfied; TryBuildResult
            // always sets result when it returns true.
            if (!TryBuildResult(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    summary.Values,
                    review.Items,
                    out var result,
                    out var message,
                    out var stopReason) ||
                result is null)
            {
                return Failure(directoryPath, summaryPath, reviewPath, message, stopReason);
            }

            return result;
        }
        catch (Exception ex)
        {
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                $"WinUI 3 field evidence collection plan files could not be loaded: {ex.Message}",
                "winui3-field-evidence-plan-file-load-failed");
        }
    }

    /// <summary>
    /// Lines are written in the same order as RequiredSummaryKeys: strings go through EscapeField,
    /// integers use invariant culture, and booleans use FormatBoolean, for example OpenItemCount=3
    /// or CanEnterFieldAcceptance=False.
    /// </summary>
    private static IEnumerable<string> BuildSummaryLines(WinUiMigrationFieldEvidenceCollectionPlan plan)
    {
        yield return SummaryHeader;
        yield return $"EvidenceId={EscapeField(plan.EvidenceId)}";
        yield return $"CanCollectFieldEvidence={FormatBoolean(plan.CanCollectFieldEvidence)}";
        yield return $"CanEnterFieldAcceptance={FormatBoolean(plan.CanEnterFieldAcceptance)}";
        yield return $"OpenItemCount={plan.OpenItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"BlockedSafetyItemCount={plan.BlockedSafetyItemCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"MissingEvidencePathCount={plan.MissingEvidencePathCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"MissingEvidenceIdCount={plan.MissingEvidenceIdCount.ToString(CultureInfo.InvariantCulture)}";
        yield return $"ProductionWritesRemainDisabled={FormatBoolean(plan.ProductionWritesRemainDisabled)}";
        yield return $"RealInputRemainsDisabled={FormatBoolean(plan.RealInputRemainsDisabled)}";
        yield return $"ProductionCutoverCommandEnabled={FormatBoolean(plan.ProductionCutoverCommandEnabled)}";
        // A message that contains '=' still round-trips, because ReadSummary splits only at the
        // first '='.
        yield return $"Message={EscapeField(plan.Message)}";
        yield return $"StopReason={EscapeField(plan.StopReason)}";
    }

    /// <summary>
    /// Escaping removes tabs, so each row still splits into exactly ten fields. A plan with no
    /// items writes only the header and column lines, and Load then rejects it as review-empty.
    /// </summary>
    private static IEnumerable<string> BuildReviewLines(WinUiMigrationFieldEvidenceCollectionPlan plan)
    {
        yield return ReviewHeader;
        yield return ReviewColumns;
        foreach (var item in plan.Items)
        {
            yield return string.Join("\t", new[]
            {
                EscapeField(item.Key),
                EscapeField(item.Category),
                FormatBoolean(item.Required),
                FormatBoolean(item.Completed),
                FormatBoolean(item.EvidencePathComplete),
                FormatBoolean(item.EvidenceIdComplete),
                EscapeField(item.EvidencePath),
                EscapeField(item.EvidenceId),
                EscapeField(item.Action),
                EscapeField(item.StopReason)
            });
        }
    }

    /// <summary>
    /// Encoding.UTF8 writes a byte order mark and ReadAllLines strips it, so the header compares
    /// equal. Blank lines are skipped, and every other line must hold a key before its first '='.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                "WinUI 3 field evidence collection plan summary header is invalid.",
                "winui3-field-evidence-plan-file-summary-header-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var i = 1; i < lines.Length; i++)
        {
            var line = lines[i];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var separator = line.IndexOf('=');
            // A value of -1 means no '=' and 0 means an empty key; both make the summary
            // malformed.
            if (separator <= 0)
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 field evidence collection plan summary is malformed.",
                    "winui3-field-evidence-plan-file-summary-malformed");
            }

            // For the line a=b=c, the key is a and the value is b=c; values are not trimmed or
            // unescaped.
            var key = line[..separator];
            var value = line[(separator + 1)..];
            if (values.ContainsKey(key))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 field evidence collection plan summary has duplicate keys.",
                    "winui3-field-evidence-plan-file-summary-malformed");
            }

            values.Add(key, value);
        }

        // Required keys are checked only after every line has been read, so their order in the
        // file does not matter.
        foreach (var key in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(key))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 field evidence collection plan summary is missing required keys.",
                    "winui3-field-evidence-plan-file-summary-required-key-missing");
            }
        }

        return new SummaryReadResult(true, values, string.Empty, string.Empty);
    }

    /// <summary>
    /// A row is accepted only with exactly ten fields, a non-blank key and valid booleans in
    /// columns 2 to 5. The text columns are kept as stored, and keys must be unique under ordinal,
    /// case-sensitive comparison.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanItem>(),
                "WinUI 3 field evidence collection plan review header is invalid.",
                "winui3-field-evidence-plan-file-review-header-invalid");
        }

        if (lines.Length < 2 || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanItem>(),
                "WinUI 3 field evidence collection plan review columns are invalid.",
                "winui3-field-evidence-plan-file-review-columns-invalid");
        }

        var items = new List<WinUiMigrationFieldEvidenceCollectionPlanItem>();
        var keys = new HashSet<string>(StringComparer.Ordinal);
        for (var i = 2; i < lines.Length; i++)
        {
            var line = lines[i];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            var fields = line.Split('\t');
            // bool.TryParse ignores case and surrounding whitespace, so a hand-edited "true" loads
            // even though the writer emits "True".
            if (fields.Length != 10 ||
                string.IsNullOrWhiteSpace(fields[0]) ||
                !TryReadBoolean(fields[2], out var required) ||
                !TryReadBoolean(fields[3], out var completed) ||
                !TryReadBoolean(fields[4], out var evidencePathComplete) ||
                !TryReadBoolean(fields[5], out var evidenceIdComplete))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 field evidence collection plan review row is malformed.",
                    "winui3-field-evidence-plan-file-review-row-malformed");
            }

            if (!keys.Add(fields[0]))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 field evidence collection plan review row keys must be unique.",
                    "winui3-field-evidence-plan-file-review-row-duplicate");
            }

            items.Add(new WinUiMigrationFieldEvidenceCollectionPlanItem(
                fields[0],
                fields[1],
                required,
                completed,
                evidencePathComplete,
                evidenceIdComplete,
                fields[6],
                fields[7],
                fields[8],
                fields[9]));
        }

        // A review with no rows fails even when every summary count is zero, so an empty plan
        // cannot be loaded.
        if (items.Count == 0)
        {
            return new ReviewReadResult(
                false,
                items,
                "WinUI 3 field evidence collection plan review has no rows.",
                "winui3-field-evidence-plan-file-review-empty");
        }

        return new ReviewReadResult(true, items, string.Empty, string.Empty);
    }

    /// <summary>
    /// Indexing values directly is possible because ReadSummary has already confirmed every
    /// required key. The method checks the evidence ID prefix, parses the typed values, and
    /// recomputes the counts from the review rows. It then compares them with the summary and
    /// enforces the gate rules before it builds a result.
    /// </summary>
    private static bool TryBuildResult(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        IReadOnlyDictionary<string, string> values,
        IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> items,
        out WinUiMigrationFieldEvidenceCollectionPlanFileResult? result,
        out string message,
        out string stopReason)
    {
        result = null;
        message = string.Empty;
        stopReason = string.Empty;

        var evidenceId = values["EvidenceId"];
        if (!evidenceId.StartsWith(EvidenceIdPrefix, StringComparison.Ordinal))
        {
            message = "WinUI 3 field evidence collection plan evidence ID is invalid.";
            stopReason = "winui3-field-evidence-plan-file-evidence-id-invalid";
            return false;
        }

        if (!TryReadBoolean(values["CanCollectFieldEvidence"], out var canCollectFieldEvidence) ||
            !TryReadBoolean(values["CanEnterFieldAcceptance"], out var canEnterFieldAcceptance) ||
            !TryReadInt32(values["OpenItemCount"], out var openItemCount) ||
            !TryReadInt32(values["BlockedSafetyItemCount"], out var blockedSafetyItemCount) ||
            !TryReadInt32(values["MissingEvidencePathCount"], out var missingEvidencePathCount) ||
            !TryReadInt32(values["MissingEvidenceIdCount"], out var missingEvidenceIdCount) ||
            !TryReadBoolean(values["ProductionWritesRemainDisabled"], out var productionWritesRemainDisabled) ||
            !TryReadBoolean(values["RealInputRemainsDisabled"], out var realInputRemainsDisabled) ||
            !TryReadBoolean(values["ProductionCutoverCommandEnabled"], out var productionCutoverCommandEnabled))
        {
            message = "WinUI 3 field evidence collection plan summary values are invalid.";
            stopReason = "winui3-field-evidence-plan-file-summary-invalid";
            return false;
        }

        // Example: a Safety row that is not completed, a required Manifest row that is not
        // completed and has no path, and a required row in another category that is completed,
        // with its path complete but its ID not. That gives open 2, blocked 1, missing path 0 and
        // missing ID 1.
        var reviewOpenItemCount = items.Count(item => !item.Completed);
        var reviewSafetyBlockedCount = items.Count(item => !item.Completed && string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal));
        var reviewMissingPathCount = items.Count(item => IsEvidenceItem(item) && !item.EvidencePathComplete);
        var reviewMissingIdCount = items.Count(item => IsEvidenceItem(item) && !item.EvidenceIdComplete);

        // Collection needs writes disabled, real input disabled and cutover off. Acceptance needs
        // collection plus zero open, missing path and missing ID counts; zero open also forces
        // zero blocked, because blocked rows are a subset of open rows.
        if (openItemCount != reviewOpenItemCount ||
            blockedSafetyItemCount != reviewSafetyBlockedCount ||
            missingEvidencePathCount != reviewMissingPathCount ||
            missingEvidenceIdCount != reviewMissingIdCount ||
            (canCollectFieldEvidence && (!productionWritesRemainDisabled || !realInputRemainsDisabled || productionCutoverCommandEnabled)) ||
            (canEnterFieldAcceptance && (!canCollectFieldEvidence || openItemCount != 0 || missingEvidencePathCount != 0 || missingEvidenceIdCount != 0)))
        {
            message = "WinUI 3 field evidence collection plan summary does not match review rows.";
            stopReason = "winui3-field-evidence-plan-file-state-mismatch";
            return false;
        }

        // A loaded result never reports a created directory. Its stop reason comes from the
        // summary file, while its message is replaced.
        result = new WinUiMigrationFieldEvidenceCollectionPlanFileResult(
            true,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            GetTotalBytes(summaryPath, reviewPath),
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
            evidenceId,
            "WinUI 3 field evidence collection plan files were loaded.",
            values["StopReason"]);
        return true;
    }

    /// <summary>
    /// Category comparison is ordinal and case-sensitive, so a row with the category "safety"
    /// counts as an evidence item.
    /// </summary>
    private static bool IsEvidenceItem(WinUiMigrationFieldEvidenceCollectionPlanItem item)
    {
        return item.Required &&
               !string.Equals(item.Category, SafetyCategory, StringComparison.Ordinal) &&
               !string.Equals(item.Category, ManifestCategory, StringComparison.Ordinal) &&
               !string.Equals(item.Category, GapReportCategory, StringComparison.Ordinal);
    }

    private static bool TryReadBoolean(string value, out bool result)
    {
        return bool.TryParse(value, out result);
    }

    /// <summary>
    /// NumberStyles.Integer accepts a sign and surrounding whitespace, so a negative count parses
    /// but then fails the comparison with the recomputed counts, which are never negative.
    /// </summary>
    private static bool TryReadInt32(string value, out int result)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// The text does not depend on culture, and TryReadBoolean reads both forms back.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? "True" : "False";
    }

    /// <summary>
    /// Escaping loses information: " a\tb\n" is stored as "a b", so a value holding CR, LF, tab or
    /// edge spaces does not round-trip exactly.
    /// </summary>
    private static string EscapeField(string? value)
    {
        return (value ?? string.Empty)
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Replace('\t', ' ')
            .Trim();
    }

    /// <summary>
    /// A file that does not exist adds zero. The total includes each file's byte order mark and
    /// line endings.
    /// </summary>
    private static long GetTotalBytes(params string[] paths)
    {
        return paths.Where(File.Exists).Sum(path => new FileInfo(path).Length);
    }

    /// <summary>
    /// Every failure has false flags, zero counts, no items and an empty evidence ID; only the
    /// paths, message and stop reason differ between failures.
    /// </summary>
    private static WinUiMigrationFieldEvidenceCollectionPlanFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        return new WinUiMigrationFieldEvidenceCollectionPlanFileResult(
            false,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            0,
            Array.Empty<WinUiMigrationFieldEvidenceCollectionPlanItem>(),
            false,
            false,
            0,
            0,
            0,
            0,
            false,
            false,
            false,
            string.Empty,
            message,
            stopReason);
    }

    /// <summary>
    /// On failure, Values may hold the entries read before the problem, but Load uses only Message
    /// and StopReason in that case.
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
    /// On failure, Items may hold the rows accepted before the bad row; Load discards them and
    /// keeps only the message and stop reason.
    /// </summary>
    private sealed class ReviewReadResult
    {
        public ReviewReadResult(
            bool isSuccess,
            IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> items,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Items = items;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyList<WinUiMigrationFieldEvidenceCollectionPlanItem> Items { get; }

        public string Message { get; }

        public string StopReason { get; }
    }
}

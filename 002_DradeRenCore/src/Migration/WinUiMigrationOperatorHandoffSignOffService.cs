/*
 * Turns an operator handoff sign-off request into a result, and stores or reloads that result as
 * two UTF-8 text files: a key=value summary and a tab-separated review table. Evaluate and Save
 * both go through FromRequest. FromRequest picks the first failing gate as the stop reason,
 * derives readiness from it and hashes the gate flags and cleaned text into an evidence ID. Load
 * reads the summary first and then the review, checks their headers and required keys, recomputes
 * the evidence ID and checks that the review rows agree with the summary. Problems come back as
 * results with IsSuccess false and a stop reason; the only exception thrown is for a null request.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationOperatorHandoffSignOffService : IWinUiMigrationOperatorHandoffSignOffService
{
    /// <summary>
    /// Save and Load both join these names with the directory, so renaming either one stops Load
    /// from finding evidence written under the old name.
    /// </summary>
    public const string SummaryFileName = "winui3_operator_handoff_signoff_summary.txt";
    public const string ReviewFileName = "winui3_operator_handoff_signoff_review.tsv";

    /// <summary>
    /// ReadSummary compares the first line with this value ordinally, so a change in case or
    /// spacing makes existing summaries fail with summary-header-invalid.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_OPERATOR_HANDOFF_SIGNOFF_SUMMARY_V1";
    /// <summary>
    /// ReadReview requires this as the first line and ReviewColumns as the second, both matched
    /// exactly.
    /// </summary>
    private const string ReviewHeader = "#AGT_WINUI3_OPERATOR_HANDOFF_SIGNOFF_REVIEW_V1";
    /// <summary>
    /// The column order matches ReviewRow.ToLine and the indexes ReadReview reads: parts[0] is Key
    /// through parts[4] is Note. Rows that do not split into exactly five fields are rejected.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";
    /// <summary>
    /// CreateEvidenceId puts this before the hex digest, and TryBuildResult rejects any stored ID
    /// without it before recomputing the hash.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-operator-handoff-signoff-";

    /// <summary>
    /// ReadSummary only checks that these keys are present. TryBuildResult then indexes the
    /// dictionary by name. A key dropped from this list but still indexed there would throw
    /// KeyNotFoundException, which Load's catch reports as load-failed.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "SignOffReady",
        "HandoffPackageReady",
        "HandoffPackageArchived",
        "CutoverMasterGateReviewed",
        "ManualReviewerSignOffRecorded",
        "ProductionWritesDisabled",
        "RealInputDisabled",
        "ProductionCutoverCommandDisabled",
        "WinUiProductionCutoverCommandCanExecute",
        "WinUiProductionCutoverCommandMustRemainDisabled",
        "FutureGuardedProductionCutoverImplementationRequired",
        "HandoffPackageEvidenceId",
        "ReviewerName",
        "ReviewNote",
        "Message",
        "StopReason"
    ];

    /// <summary>
    /// Each key must appear in at least one review row. Rows with other keys are accepted and kept.
    /// When a key appears more than once, HasExpectedRow only looks at the first row with that key.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    [
        "operator-handoff-signoff",
        "operator-handoff-package-ready",
        "handoff-package-archived",
        "cutover-master-gate-reviewed",
        "manual-reviewer-signoff",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "future-guarded-implementation-required"
    ];

    /// <summary>
    /// A null or whitespace argument falls back to the user's local application data folder. The
    /// path is only built, not created. For example, a base of "D:\Data" becomes
    /// D:\Data\DradeRen\WinUiMigrationOperatorHandoffSignOff after Path.Combine.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var basePath = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;
        return Path.Combine(basePath, "DradeRen", "WinUiMigrationOperatorHandoffSignOff");
    }

    /// <summary>
    /// Nothing is read or written here, so the paths are empty and the byte count is zero.
    /// IsSuccess is true even when the sign-off is blocked; in that case SignOffReady is false and
    /// StopReason names the first failing gate.
    /// </summary>
    public WinUiMigrationOperatorHandoffSignOffResult Evaluate(WinUiMigrationOperatorHandoffSignOffRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return FromRequest(request, isSuccess: true, createdDirectory: false, string.Empty, string.Empty, string.Empty, bytesWritten: 0);
    }

    /// <summary>
    /// A null request throws before the try block. Every other problem, including I/O exceptions,
    /// comes back as a failure result with a stop reason.
    /// </summary>
    public WinUiMigrationOperatorHandoffSignOffResult Save(
        WinUiMigrationOperatorHandoffSignOffRequest request,
        string directoryPath,
        bool overwrite = false)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 operator handoff sign-off directory is required.", "winui3-operator-handoff-signoff-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // Existence is captured before CreateDirectory, because afterwards the check would
            // always be true. CreateDirectory does nothing when the directory already exists.
            var createdDirectory = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            // Without overwrite, either file on its own is enough to refuse the save. By this
            // point the directory may already have been created, but Failure still reports
            // createdDirectory as false.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff sign-off files already exist.", "winui3-operator-handoff-signoff-file-exists");
            }

            // This first evaluation only feeds the line builders. The evidence ID does not depend
            // on paths or byte counts, so the second FromRequest call below yields the same ID.
            var evaluated = FromRequest(request, isSuccess: true, createdDirectory, directoryPath, summaryPath, reviewPath, bytesWritten: 0);
            // The summary is written before the review. If the review write throws, the new
            // summary stays on disk and the catch returns save-failed.
            File.WriteAllLines(summaryPath, BuildSummaryLines(evaluated), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(evaluated), Encoding.UTF8);

            // The request is evaluated again so the returned result carries the byte count,
            // measured from the files just written. Encoding.UTF8 writes a byte order mark, and
            // those bytes are included in the count.
            return FromRequest(request, isSuccess: true, createdDirectory, directoryPath, summaryPath, reviewPath, GetTotalBytes(summaryPath, reviewPath));
        }
        catch (Exception exception)
        {
            // The exception text is appended to a fixed prefix, and the stop reason stays
            // save-failed whatever the cause.
            return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff sign-off could not be saved: " + exception.Message, "winui3-operator-handoff-signoff-save-failed");
        }
    }

    /// <summary>
    /// The checks run in a fixed order: directory, summary file, review file, summary content,
    /// review content, then the cross-checks in TryBuildResult. The first failure is returned, so
    /// only one problem is reported per call.
    /// </summary>
    public WinUiMigrationOperatorHandoffSignOffResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 operator handoff sign-off directory is required.", "winui3-operator-handoff-signoff-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff sign-off directory was not found.", "winui3-operator-handoff-signoff-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff sign-off summary file was not found.", "winui3-operator-handoff-signoff-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff sign-off review file was not found.", "winui3-operator-handoff-signoff-review-file-missing");
            }

            // The summary is parsed before the review is opened, so a broken summary is reported
            // even when the review is also invalid.
            var summaryResult = ReadSummary(summaryPath);
            if (!summaryResult.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, summaryResult.Message, summaryResult.StopReason);
            }

            var reviewResult = ReadReview(reviewPath);
            if (!reviewResult.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, reviewResult.Message, reviewResult.StopReason);
            }

            // For a load, bytesWritten is simply the current size of the two files on disk.
            if (!TryBuildResult(summaryResult.Values, directoryPath, summaryPath, reviewPath, GetTotalBytes(summaryPath, reviewPath), reviewResult.Rows, out var result, out var message, out var stopReason))
            {
                return Failure(directoryPath, summaryPath, reviewPath, message, stopReason);
            }

            return result;
        }
        catch (Exception exception)
        {
            return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 operator handoff sign-off could not be loaded: " + exception.Message, "winui3-operator-handoff-signoff-load-failed");
        }
    }

    /// <summary>
    /// The returned result is fully populated, including its review rows. isSuccess and the path
    /// and byte arguments are passed straight through and take no part in the stop reason or the
    /// evidence ID.
    /// </summary>
    private static WinUiMigrationOperatorHandoffSignOffResult FromRequest(
        WinUiMigrationOperatorHandoffSignOffRequest request,
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten)
    {
        var handoff = request.HandoffPackageResult;
        // All three conditions are needed: a null package, a failed package load or a blocked
        // package each leave this false.
        var handoffReady = handoff is not null && handoff.IsSuccess && handoff.HandoffReady;
        var productionWritesDisabled = request.ProductionWritesRemainDisabled;
        var realInputDisabled = request.RealInputRemainsDisabled;
        var productionCutoverCommandDisabled = request.ProductionCutoverCommandRemainsDisabled;
        // With no handoff package the ID is empty, and the row for the package carries an empty
        // evidence field.
        var handoffPackageEvidenceId = handoff?.EvidenceId ?? string.Empty;
        // The argument order here sets which gate is reported when several fail; ResolveStopReason
        // returns the first one.
        var stopReason = ResolveStopReason(
            handoff,
            request.HandoffPackageArchived,
            request.CutoverMasterGateReviewed,
            request.ManualReviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            request.FutureGuardedProductionCutoverImplementationRequired);
        // Readiness means exactly that no gate failed, which ResolveStopReason signals with an
        // empty string.
        var signOffReady = string.IsNullOrWhiteSpace(stopReason);
        var message = signOffReady
            ? "WinUI 3 operator handoff sign-off evidence is ready for guarded production cutover implementation review. Production cutover command remains disabled."
            : "WinUI 3 operator handoff sign-off is blocked: " + stopReason + ".";
        // The arguments are hashed in this order. TryBuildResult passes the same values in the
        // same order, so the two calls must stay in step. Text is cleaned here because the summary
        // stores cleaned text, and Load hashes what it reads back. For example, a ReviewNote of
        // "ok\n" is hashed as "ok" both times. isSuccess, paths, bytes and Message are not hashed.
        var evidenceId = CreateEvidenceId(
            signOffReady,
            handoffReady,
            request.HandoffPackageArchived,
            request.CutoverMasterGateReviewed,
            request.ManualReviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            request.FutureGuardedProductionCutoverImplementationRequired,
            Sanitize(handoffPackageEvidenceId),
            Sanitize(request.ReviewerName),
            Sanitize(request.ReviewNote),
            Sanitize(stopReason));

        // The result stores ReviewerName and ReviewNote as given, but the summary file holds their
        // cleaned forms, so a loaded result can differ in whitespace. The two command flags are
        // fixed at false and true.
        var result = new WinUiMigrationOperatorHandoffSignOffResult(
            isSuccess,
            createdDirectory,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            signOffReady,
            handoffReady,
            request.HandoffPackageArchived,
            request.CutoverMasterGateReviewed,
            request.ManualReviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            request.FutureGuardedProductionCutoverImplementationRequired,
            handoffPackageEvidenceId,
            evidenceId,
            request.ReviewerName,
            request.ReviewNote,
            message,
            stopReason,
            reviewRows: null);

        // BuildReviewRows reads EvidenceId and the flags from a finished result, so the rows are
        // attached by building a second copy.
        return WithReviewRows(result);
    }

    /// <summary>
    /// The gates are checked in a fixed priority order and only the first failure is returned. For
    /// example, a ready package that is not archived and has production writes enabled reports
    /// archive-missing, not production-writes-enabled.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationOperatorHandoffPackageResult? handoff,
        bool handoffPackageArchived,
        bool cutoverMasterGateReviewed,
        bool manualReviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool futureGuardedProductionCutoverImplementationRequired)
    {
        if (handoff is null)
        {
            return "winui3-operator-handoff-signoff-handoff-package-missing";
        }

        if (!handoff.IsSuccess)
        {
            return "winui3-operator-handoff-signoff-handoff-package-load-failed";
        }

        if (!handoff.HandoffReady)
        {
            return "winui3-operator-handoff-signoff-handoff-package-blocked";
        }

        if (!handoffPackageArchived)
        {
            return "winui3-operator-handoff-signoff-handoff-package-archive-missing";
        }

        if (!cutoverMasterGateReviewed)
        {
            return "winui3-operator-handoff-signoff-master-gate-review-missing";
        }

        if (!manualReviewerSignOffRecorded)
        {
            return "winui3-operator-handoff-signoff-manual-reviewer-signoff-missing";
        }

        if (!productionWritesDisabled)
        {
            return "winui3-operator-handoff-signoff-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-operator-handoff-signoff-real-input-enabled";
        }

        if (!productionCutoverCommandDisabled)
        {
            return "winui3-operator-handoff-signoff-production-cutover-command-enabled";
        }

        if (!futureGuardedProductionCutoverImplementationRequired)
        {
            return "winui3-operator-handoff-signoff-future-implementation-not-required";
        }

        // An empty string is the only "all gates pass" signal that FromRequest tests for.
        return string.Empty;
    }

    /// <summary>
    /// Every field is copied by position into the constructor, so a new field on the result type
    /// must be added here as well, or it is lost.
    /// </summary>
    private static WinUiMigrationOperatorHandoffSignOffResult WithReviewRows(WinUiMigrationOperatorHandoffSignOffResult result)
    {
        return new WinUiMigrationOperatorHandoffSignOffResult(
            result.IsSuccess,
            result.CreatedDirectory,
            result.DirectoryPath,
            result.SummaryPath,
            result.ReviewPath,
            result.BytesWritten,
            result.SignOffReady,
            result.HandoffPackageReady,
            result.HandoffPackageArchived,
            result.CutoverMasterGateReviewed,
            result.ManualReviewerSignOffRecorded,
            result.ProductionWritesDisabled,
            result.RealInputDisabled,
            result.ProductionCutoverCommandDisabled,
            result.WinUiProductionCutoverCommandCanExecute,
            result.WinUiProductionCutoverCommandMustRemainDisabled,
            result.FutureGuardedProductionCutoverImplementationRequired,
            result.HandoffPackageEvidenceId,
            result.EvidenceId,
            result.ReviewerName,
            result.ReviewNote,
            result.Message,
            result.StopReason,
            BuildReviewRows(result).Select(row => row.ToLine()).ToArray());
    }

    /// <summary>
    /// There is one key=value line per entry in RequiredSummaryKeys, in the same order. Text is
    /// cleaned so that no value can add line breaks. A Message containing '=' still reads back
    /// whole, because ReadSummary splits on the first '='.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(WinUiMigrationOperatorHandoffSignOffResult result)
    {
        return
        [
            SummaryHeader,
            "EvidenceId=" + Sanitize(result.EvidenceId),
            "SignOffReady=" + FormatBoolean(result.SignOffReady),
            "HandoffPackageReady=" + FormatBoolean(result.HandoffPackageReady),
            "HandoffPackageArchived=" + FormatBoolean(result.HandoffPackageArchived),
            "CutoverMasterGateReviewed=" + FormatBoolean(result.CutoverMasterGateReviewed),
            "ManualReviewerSignOffRecorded=" + FormatBoolean(result.ManualReviewerSignOffRecorded),
            "ProductionWritesDisabled=" + FormatBoolean(result.ProductionWritesDisabled),
            "RealInputDisabled=" + FormatBoolean(result.RealInputDisabled),
            "ProductionCutoverCommandDisabled=" + FormatBoolean(result.ProductionCutoverCommandDisabled),
            "WinUiProductionCutoverCommandCanExecute=" + FormatBoolean(result.WinUiProductionCutoverCommandCanExecute),
            "WinUiProductionCutoverCommandMustRemainDisabled=" + FormatBoolean(result.WinUiProductionCutoverCommandMustRemainDisabled),
            "FutureGuardedProductionCutoverImplementationRequired=" + FormatBoolean(result.FutureGuardedProductionCutoverImplementationRequired),
            "HandoffPackageEvidenceId=" + Sanitize(result.HandoffPackageEvidenceId),
            "ReviewerName=" + Sanitize(result.ReviewerName),
            "ReviewNote=" + Sanitize(result.ReviewNote),
            "Message=" + Sanitize(result.Message),
            "StopReason=" + Sanitize(result.StopReason)
        ];
    }

    /// <summary>
    /// The output is the header, then the column line, then the nine rows. ReadReview expects
    /// exactly this layout in its first two lines.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(WinUiMigrationOperatorHandoffSignOffResult result)
    {
        return
        [
            ReviewHeader,
            ReviewColumns,
            .. BuildReviewRows(result).Select(row => row.ToLine())
        ];
    }

    /// <summary>
    /// Every row is marked required. The package row carries the handoff package's evidence ID; the
    /// others carry the sign-off ID. The keys must match RequiredReviewKeys and the names in
    /// ReviewRowsMatchSummary.
    /// </summary>
    private static IReadOnlyList<ReviewRow> BuildReviewRows(WinUiMigrationOperatorHandoffSignOffResult result)
    {
        return
        [
            new ReviewRow("operator-handoff-signoff", result.SignOffReady, true, result.EvidenceId, "Review-only sign-off record; no production cutover command is enabled."),
            new ReviewRow("operator-handoff-package-ready", result.HandoffPackageReady, true, result.HandoffPackageEvidenceId, "Loaded operator handoff package must be ready."),
            new ReviewRow("handoff-package-archived", result.HandoffPackageArchived, true, result.EvidenceId, "Operator archived the handoff package outside the beta working folder."),
            new ReviewRow("cutover-master-gate-reviewed", result.CutoverMasterGateReviewed, true, result.EvidenceId, "Manual reviewer confirmed the cutover master gate evidence."),
            new ReviewRow("manual-reviewer-signoff", result.ManualReviewerSignOffRecorded, true, result.EvidenceId, "Manual sign-off is recorded for the handoff package."),
            new ReviewRow("production-writes-disabled", result.ProductionWritesDisabled, true, result.EvidenceId, "WinUI 3 beta production writes remain disabled."),
            new ReviewRow("real-input-disabled", result.RealInputDisabled, true, result.EvidenceId, "WinUI 3 beta real input remains disabled."),
            new ReviewRow("production-cutover-command-disabled", result.ProductionCutoverCommandDisabled, true, result.EvidenceId, "No WinUI 3 production cutover command can execute from this evidence."),
            new ReviewRow("future-guarded-implementation-required", result.FutureGuardedProductionCutoverImplementationRequired, true, result.EvidenceId, "A separate guarded implementation is still required before production cutover.")
        ];
    }

    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        // Reading with a detected byte order mark consumes the mark Save wrote, so lines[0] can
        // compare equal to the header.
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // An empty file and a wrong first line give the same failure.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failure("WinUI 3 operator handoff sign-off summary header is invalid.", "winui3-operator-handoff-signoff-summary-header-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var line in lines.Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The first '=' splits key from value. A result of -1 (no '=') or 0 (an empty key, as
            // in "=x") is rejected, while "Message=a=b" gives the key Message and the value "a=b".
            var separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                return SummaryReadResult.Failure("WinUI 3 operator handoff sign-off summary contains an invalid line.", "winui3-operator-handoff-signoff-summary-line-invalid");
            }

            // When a key repeats, the later line's value overwrites the earlier one.
            values[line[..separatorIndex]] = line[(separatorIndex + 1)..];
        }

        // Only presence is checked here; parsing values and checking the evidence ID happen in
        // TryBuildResult.
        foreach (var key in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(key))
            {
                return SummaryReadResult.Failure("WinUI 3 operator handoff sign-off summary is missing " + key + ".", "winui3-operator-handoff-signoff-summary-key-missing");
            }
        }

        return SummaryReadResult.Success(values);
    }

    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        // Fewer than two lines, or either header line differing ordinally, fails before any rows
        // are read.
        if (lines.Length < 2 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal) || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failure("WinUI 3 operator handoff sign-off review header is invalid.", "winui3-operator-handoff-signoff-review-header-invalid");
        }

        var rows = new List<ReviewRow>();
        foreach (var line in lines.Skip(2))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Empty fields still count, so "k\tTrue\tTrue\t\t" splits into five parts and is
            // accepted. A tab inside a note would add a field, which is why ToLine replaces tabs.
            var parts = line.Split('\t');
            if (parts.Length != 5)
            {
                return ReviewReadResult.Failure("WinUI 3 operator handoff sign-off review contains an invalid row.", "winui3-operator-handoff-signoff-review-row-invalid");
            }

            // Accepts "true"/"false" in any case plus "1"/"0", as TryParseBoolean does; the
            // EvidenceId and Note fields are kept as plain text.
            if (!TryParseBoolean(parts[1], out var passed) || !TryParseBoolean(parts[2], out var required))
            {
                return ReviewReadResult.Failure("WinUI 3 operator handoff sign-off review contains an invalid boolean value.", "winui3-operator-handoff-signoff-review-boolean-invalid");
            }

            rows.Add(new ReviewRow(parts[0], passed, required, parts[3], parts[4]));
        }

        // This is a presence check only. Whether each row's values agree with the summary is
        // decided later, in ReviewRowsMatchSummary.
        foreach (var requiredKey in RequiredReviewKeys)
        {
            if (!rows.Any(row => string.Equals(row.Key, requiredKey, StringComparison.Ordinal)))
            {
                return ReviewReadResult.Failure("WinUI 3 operator handoff sign-off review is missing " + requiredKey + ".", "winui3-operator-handoff-signoff-review-key-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    private static bool TryBuildResult(
        IReadOnlyDictionary<string, string> values,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        IReadOnlyList<ReviewRow> reviewRows,
        out WinUiMigrationOperatorHandoffSignOffResult? result,
        out string message,
        out string stopReason)
    {
        result = null;
        message = string.Empty;
        stopReason = string.Empty;

        // The flags are parsed in order, and the first unparsable one stops with a single generic
        // error. Each key is known to exist because ReadSummary already checked
        // RequiredSummaryKeys.
        if (!TryParseBoolean(values["SignOffReady"], out var signOffReady) ||
            !TryParseBoolean(values["HandoffPackageReady"], out var handoffReady) ||
            !TryParseBoolean(values["HandoffPackageArchived"], out var handoffArchived) ||
            !TryParseBoolean(values["CutoverMasterGateReviewed"], out var masterGateReviewed) ||
            !TryParseBoolean(values["ManualReviewerSignOffRecorded"], out var manualSignOff) ||
            !TryParseBoolean(values["ProductionWritesDisabled"], out var productionWritesDisabled) ||
            !TryParseBoolean(values["RealInputDisabled"], out var realInputDisabled) ||
            !TryParseBoolean(values["ProductionCutoverCommandDisabled"], out var productionCutoverCommandDisabled) ||
            !TryParseBoolean(values["WinUiProductionCutoverCommandCanExecute"], out var winUiProductionCutoverCommandCanExecute) ||
            !TryParseBoolean(values["WinUiProductionCutoverCommandMustRemainDisabled"], out var winUiProductionCutoverCommandMustRemainDisabled) ||
            !TryParseBoolean(values["FutureGuardedProductionCutoverImplementationRequired"], out var futureGuardedImplementationRequired))
        {
            message = "WinUI 3 operator handoff sign-off summary contains an invalid boolean value.";
            stopReason = "winui3-operator-handoff-signoff-summary-boolean-invalid";
            return false;
        }

        var evidenceId = values["EvidenceId"];
        // This cheap prefix test runs before the hash is recomputed.
        if (!evidenceId.StartsWith(EvidenceIdPrefix, StringComparison.Ordinal))
        {
            message = "WinUI 3 operator handoff sign-off evidence ID is invalid.";
            stopReason = "winui3-operator-handoff-signoff-evidence-id-invalid";
            return false;
        }

        var handoffPackageEvidenceId = values["HandoffPackageEvidenceId"];
        var reviewerName = values["ReviewerName"];
        var reviewNote = values["ReviewNote"];
        var resultMessage = values["Message"];
        var resultStopReason = values["StopReason"];
        // The hash is recomputed from parsed booleans, which Convert.ToString renders as
        // "True"/"False". A summary that says "1" where Save wrote "True" therefore still matches.
        // Changing any hashed flag or text value changes the hash. Message and the two command
        // flags are not hashed; the command flags are checked separately below.
        var expectedEvidenceId = CreateEvidenceId(
            signOffReady,
            handoffReady,
            handoffArchived,
            masterGateReviewed,
            manualSignOff,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            futureGuardedImplementationRequired,
            handoffPackageEvidenceId,
            reviewerName,
            reviewNote,
            resultStopReason);
        if (!string.Equals(evidenceId, expectedEvidenceId, StringComparison.Ordinal))
        {
            message = "WinUI 3 operator handoff sign-off evidence ID does not match the summary.";
            stopReason = "winui3-operator-handoff-signoff-evidence-id-mismatch";
            return false;
        }

        // Even with a matching hash, a summary that lets the production cutover command run is
        // refused.
        if (winUiProductionCutoverCommandCanExecute)
        {
            message = "WinUI 3 operator handoff sign-off cannot enable the production cutover command.";
            stopReason = "winui3-operator-handoff-signoff-production-cutover-command-enabled";
            return false;
        }

        if (!winUiProductionCutoverCommandMustRemainDisabled)
        {
            message = "WinUI 3 operator handoff sign-off must keep the production cutover command disabled.";
            stopReason = "winui3-operator-handoff-signoff-production-cutover-command-not-guarded";
            return false;
        }

        // The review must agree row by row with the summary flags, so editing a Passed value in
        // the TSV alone is detected here.
        if (!ReviewRowsMatchSummary(
            reviewRows,
            signOffReady,
            handoffReady,
            handoffArchived,
            masterGateReviewed,
            manualSignOff,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            futureGuardedImplementationRequired))
        {
            message = "WinUI 3 operator handoff sign-off review rows do not match the summary.";
            stopReason = "winui3-operator-handoff-signoff-review-summary-mismatch";
            return false;
        }

        // The review rows are written back to lines from the parsed rows, so any extra rows in the
        // file appear in the result too. createdDirectory is false because loading never creates
        // anything.
        result = new WinUiMigrationOperatorHandoffSignOffResult(
            isSuccess: true,
            createdDirectory: false,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            signOffReady,
            handoffReady,
            handoffArchived,
            masterGateReviewed,
            manualSignOff,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            winUiProductionCutoverCommandCanExecute,
            winUiProductionCutoverCommandMustRemainDisabled,
            futureGuardedImplementationRequired,
            handoffPackageEvidenceId,
            evidenceId,
            reviewerName,
            reviewNote,
            resultMessage,
            resultStopReason,
            reviewRows.Select(row => row.ToLine()).ToArray());
        return true;
    }

    /// <summary>
    /// All nine keys must match; the &amp;&amp; chain stops at the first mismatch.
    /// </summary>
    private static bool ReviewRowsMatchSummary(
        IReadOnlyList<ReviewRow> rows,
        bool signOffReady,
        bool handoffReady,
        bool handoffArchived,
        bool masterGateReviewed,
        bool manualSignOff,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool futureGuardedImplementationRequired)
    {
        return HasExpectedRow(rows, "operator-handoff-signoff", signOffReady) &&
               HasExpectedRow(rows, "operator-handoff-package-ready", handoffReady) &&
               HasExpectedRow(rows, "handoff-package-archived", handoffArchived) &&
               HasExpectedRow(rows, "cutover-master-gate-reviewed", masterGateReviewed) &&
               HasExpectedRow(rows, "manual-reviewer-signoff", manualSignOff) &&
               HasExpectedRow(rows, "production-writes-disabled", productionWritesDisabled) &&
               HasExpectedRow(rows, "real-input-disabled", realInputDisabled) &&
               HasExpectedRow(rows, "production-cutover-command-disabled", productionCutoverCommandDisabled) &&
               HasExpectedRow(rows, "future-guarded-implementation-required", futureGuardedImplementationRequired);
    }

    /// <summary>
    /// Only the first row with the key counts, and it must be marked Required and have Passed equal
    /// to the summary flag. For example, a first row of "real-input-disabled False True" against a
    /// summary value of True fails.
    /// </summary>
    private static bool HasExpectedRow(IReadOnlyList<ReviewRow> rows, string key, bool expectedPassed)
    {
        var row = rows.FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.Ordinal));
        return row is not null && row.Required && row.Passed == expectedPassed;
    }

    /// <summary>
    /// Failures report every gate as unmet while leaving the disabled and must-remain-disabled
    /// flags set, and the IDs and text fields are empty. reviewRows is passed as null.
    /// </summary>
    private static WinUiMigrationOperatorHandoffSignOffResult Failure(string directoryPath, string summaryPath, string reviewPath, string message, string stopReason)
    {
        return new WinUiMigrationOperatorHandoffSignOffResult(
            isSuccess: false,
            createdDirectory: false,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten: 0,
            signOffReady: false,
            handoffPackageReady: false,
            handoffPackageArchived: false,
            cutoverMasterGateReviewed: false,
            manualReviewerSignOffRecorded: false,
            productionWritesDisabled: true,
            realInputDisabled: true,
            productionCutoverCommandDisabled: true,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            futureGuardedProductionCutoverImplementationRequired: true,
            handoffPackageEvidenceId: string.Empty,
            evidenceId: string.Empty,
            reviewerName: string.Empty,
            reviewNote: string.Empty,
            message,
            stopReason,
            reviewRows: null);
    }

    /// <summary>
    /// The values are joined with "\n". Null becomes empty, and bools render as "True"/"False"
    /// under the invariant culture. The UTF-8 bytes are hashed with SHA-256 and the first 8 bytes
    /// become 16 lowercase hex digits after the prefix. Since cleaned fields cannot contain "\n",
    /// the join cannot be shifted by a field's content.
    /// </summary>
    private static string CreateEvidenceId(params object?[] values)
    {
        var input = string.Join("\n", values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty));
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
        return EvidenceIdPrefix + ToHex(hash, 8);
    }

    /// <summary>
    /// At most count bytes are used, each as two lowercase hex digits. A count larger than the
    /// array just uses the whole array.
    /// </summary>
    private static string ToHex(byte[] bytes, int count)
    {
        var builder = new StringBuilder(count * 2);
        for (var i = 0; i < Math.Min(count, bytes.Length); i++)
        {
            builder.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Missing paths add zero, so the total is never negative and does not throw for absent files.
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
    /// bool.TryParse accepts "true"/"false" in any case and ignores surrounding whitespace. The "1"
    /// and "0" checks are exact, so " 1" is rejected.
    /// </summary>
    private static bool TryParseBoolean(string value, out bool result)
    {
        if (bool.TryParse(value, out result))
        {
            return true;
        }

        if (string.Equals(value, "1", StringComparison.Ordinal))
        {
            result = true;
            return true;
        }

        if (string.Equals(value, "0", StringComparison.Ordinal))
        {
            result = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The spelling is fixed and independent of culture. It is the same text Convert.ToString gives
    /// for a bool, which keeps written values and hash input alike.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? "True" : "False";
    }

    /// <summary>
    /// For example, "a\tb\n" becomes "a b". Null becomes empty, and the result never contains a CR,
    /// LF or tab, which the line and tab formats rely on.
    /// </summary>
    private static string Sanitize(string? value)
    {
        return (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ").Trim();
    }

    /// <summary>
    /// An immutable row of the review table. Parsed rows hold raw field text, and ToLine cleans the
    /// text fields again when writing.
    /// </summary>
    private sealed class ReviewRow(string key, bool passed, bool required, string evidenceId, string note)
    {
        public string Key { get; } = key;

        public bool Passed { get; } = passed;

        public bool Required { get; } = required;

        public string EvidenceId { get; } = evidenceId;

        public string Note { get; } = note;

        public string ToLine()
        {
            // The field order matches ReviewColumns, so a written row reads back into the same
            // five parts.
            return string.Join('\t', Sanitize(Key), FormatBoolean(Passed), FormatBoolean(Required), Sanitize(EvidenceId), Sanitize(Note));
        }
    }

    /// <summary>
    /// Failure carries an empty dictionary instead of null, so Values is always safe to read; Load
    /// only uses it after IsSuccess is true.
    /// </summary>
    private sealed class SummaryReadResult
    {
        private SummaryReadResult(bool isSuccess, IReadOnlyDictionary<string, string> values, string message, string stopReason)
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

        public static SummaryReadResult Success(IReadOnlyDictionary<string, string> values)
        {
            return new SummaryReadResult(true, values, string.Empty, string.Empty);
        }

        public static SummaryReadResult Failure(string message, string stopReason)
        {
            return new SummaryReadResult(false, new Dictionary<string, string>(StringComparer.Ordinal), message, stopReason);
        }
    }

    /// <summary>
    /// Failure carries an empty array, so Rows is never null.
    /// </summary>
    private sealed class ReviewReadResult
    {
        private ReviewReadResult(bool isSuccess, IReadOnlyList<ReviewRow> rows, string message, string stopReason)
        {
            IsSuccess = isSuccess;
            Rows = rows;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyList<ReviewRow> Rows { get; }

        public string Message { get; }

        public string StopReason { get; }

        public static ReviewReadResult Success(IReadOnlyList<ReviewRow> rows)
        {
            return new ReviewReadResult(true, rows, string.Empty, string.Empty);
        }

        public static ReviewReadResult Failure(string message, string stopReason)
        {
            return new ReviewReadResult(false, Array.Empty<ReviewRow>(), message, stopReason);
        }
    }
}

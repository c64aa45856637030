/*
 * Evaluates a WinUI 3 release readiness review request and stores it as two evidence files: a
 * key=value summary and a tab-separated review table. Evaluate and Save both go through
 * FromRequest. FromRequest derives the readiness flags, picks the first failing stop reason,
 * hashes the inputs into an evidence ID and attaches the review rows. Load reverses the process:
 * it structurally validates both files, then TryBuildResult recomputes the evidence ID from the
 * stored values and cross-checks the review rows against the summary flags. As a result, a
 * hand-edited file that changes any hashed value or any row's Passed flag fails to load. Save and
 * Load report problems as failure results instead of throwing, except that Save throws on a null
 * request. All helpers are static and share no state.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// v16.12 beta, no-write, no-real-input: WinUI 3 release readiness review を保存/読込する。
///
/// v16.12 beta evidence files は winui3_release_readiness_review_* のみ。
/// production command を有効化せず、guarded implementation が別途必要であることを記録する。
/// </summary>
public sealed class WinUiMigrationReleaseReadinessReviewService
    : IWinUiMigrationReleaseReadinessReviewService
{
    /// <summary>
    /// Save and Load both join these names with the caller's directory. Renaming either one means
    /// files saved under the old name will no longer load.
    /// </summary>
    public const string SummaryFileName = "winui3_release_readiness_review_summary.txt";
    public const string ReviewFileName = "winui3_release_readiness_review_review.tsv";

    /// <summary>
    /// Load compares the first line of each file against these headers with an ordinal check and
    /// rejects the file on any difference.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_RELEASE_READINESS_REVIEW_SUMMARY_V1";
    private const string ReviewHeader = "#AGT_WINUI3_RELEASE_READINESS_REVIEW_REVIEW_V1";
    /// <summary>
    /// Must match the review file's second line exactly. It also fixes the five tab-separated
    /// fields that every row must have.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";
    /// <summary>
    /// Load checks this prefix before recomputing the hash, so a malformed ID fails with
    /// evidence-id-invalid rather than mismatch.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-release-readiness-review-";

    /// <summary>
    /// ReadSummary rejects a summary that lacks any of these keys. TryBuildResult then indexes the
    /// values by these names without checking. A key read there but not listed here would raise
    /// KeyNotFoundException, which Load turns into a load-failed result.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    {
        "EvidenceId",
        "ReleaseReadinessReady",
        "OperatorHandoffSignOffReady",
        "ReleaseNotesReady",
        "RollbackInstructionsReady",
        "InstallerPackageDecisionReady",
        "FinalOperatorInstructionsReady",
        "ReviewerSignOffRecorded",
        "ProductionWritesDisabled",
        "RealInputDisabled",
        "ProductionCutoverCommandDisabled",
        "WinUiProductionCutoverCommandCanExecute",
        "WinUiProductionCutoverCommandMustRemainDisabled",
        "FutureGuardedProductionCutoverImplementationRequired",
        "OperatorHandoffSignOffEvidenceId",
        "ReleaseNotesPath",
        "ReleaseNotesEvidenceId",
        "RollbackInstructionsPath",
        "RollbackInstructionsEvidenceId",
        "InstallerPackageDecisionPath",
        "InstallerPackageDecisionEvidenceId",
        "FinalOperatorInstructionsPath",
        "FinalOperatorInstructionsEvidenceId",
        "ReviewerName",
        "ReviewNote",
        "Message",
        "StopReason"
    };

    /// <summary>
    /// ReadReview requires a row for each of these keys. The same strings appear in BuildReviewRows
    /// and ReviewRowsMatchSummary, and all three lists must stay in sync.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    {
        "release-readiness-review",
        "operator-handoff-signoff-ready",
        "release-notes-reviewed",
        "rollback-instructions-reviewed",
        "installer-package-decision-reviewed",
        "final-operator-instructions-reviewed",
        "reviewer-signoff-recorded",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "future-guarded-implementation-required"
    };

    /// <summary>
    /// A blank or whitespace-only argument falls back to the user's local application data folder.
    /// For example, a root of "D:\data" gives
    /// "D:\data\DradeRen\WinUiMigrationReleaseReadinessReview".
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var root = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(
            root,
            "DradeRen",
            "WinUiMigrationReleaseReadinessReview");
    }

    /// <summary>
    /// Runs the same evaluation as Save but touches no files. Paths come back empty,
    /// CreatedDirectory is false and BytesWritten is 0.
    /// </summary>
    public WinUiMigrationReleaseReadinessReviewResult Evaluate(
        WinUiMigrationReleaseReadinessReviewRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return FromRequest(
            request,
            isSuccess: true,
            createdDirectory: false,
            directoryPath: string.Empty,
            summaryPath: string.Empty,
            reviewPath: string.Empty,
            bytesWritten: 0);
    }

    /// <summary>
    /// Writes the summary file first, then the review file. Unless overwrite is true, it refuses to
    /// replace either file if one already exists. Any exception during directory creation or
    /// writing becomes a save-failed result.
    /// </summary>
    public WinUiMigrationReleaseReadinessReviewResult Save(
        WinUiMigrationReleaseReadinessReviewRequest request,
        string directoryPath,
        bool overwrite = false)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Blank directories are rejected before Path.Combine, which would otherwise resolve the
        // file names against the current directory.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 release readiness review directory is required.",
                "winui3-release-readiness-review-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // Existence is checked before CreateDirectory because that call succeeds whether or
            // not the directory exists. This is the only way to report whether this call created
            // it.
            var createdDirectory = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);

            // The check fails if either file exists, so a directory holding only one of the pair
            // also blocks a save without overwrite.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 release readiness review files already exist.",
                    "winui3-release-readiness-review-file-exists");
            }

            // This first result feeds the writers. Its bytesWritten of 0 does not reach the files
            // or the evidence ID, because the hash does not include the byte count.
            var result = FromRequest(
                request,
                isSuccess: true,
                createdDirectory: createdDirectory,
                directoryPath: directoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: 0);

            // If the second write throws, the summary file written just before stays on disk, and
            // the catch below reports failure.
            File.WriteAllLines(summaryPath, BuildSummaryLines(result), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(result), Encoding.UTF8);

            // The evaluation is rebuilt only to carry the real file sizes. The inputs are the
            // same, so the evidence ID, stop reason and rows match those just written.
            return FromRequest(
                request,
                isSuccess: true,
                createdDirectory: createdDirectory,
                directoryPath: directoryPath,
                summaryPath: summaryPath,
                reviewPath: reviewPath,
                bytesWritten: GetTotalBytes(summaryPath, reviewPath));
        }
        catch (Exception ex)
        {
            // The exception message is embedded in Message, and the stop reason stays a fixed code
            // that callers can test.
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                $"WinUI 3 release readiness review could not be saved: {ex.Message}",
                "winui3-release-readiness-review-save-failed");
        }
    }

    /// <summary>
    /// Checks in a fixed order: directory, summary file, review file, summary structure, review
    /// structure, then content consistency. Returns the first failure found. A fully valid load
    /// yields the values as recorded, not a fresh evaluation.
    /// </summary>
    public WinUiMigrationReleaseReadinessReviewResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 release readiness review directory is required.",
                "winui3-release-readiness-review-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // Each missing item gets its own stop reason, so callers can tell an absent directory
            // from an absent file.
            if (!Directory.Exists(directoryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 release readiness review directory was not found.",
                    "winui3-release-readiness-review-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 release readiness review summary was not found.",
                    "winui3-release-readiness-review-summary-not-found");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 release readiness review table was not found.",
                    "winui3-release-readiness-review-review-not-found");
            }

            // The summary is parsed before the review, so a pair where both files are malformed
            // reports the summary problem.
            var summaryRead = ReadSummary(summaryPath);
            if (!summaryRead.IsSuccess)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    summaryRead.Message,
                    summaryRead.StopReason);
            }

            var reviewRead = ReadReview(reviewPath);
            if (!reviewRead.IsSuccess)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    reviewRead.Message,
                    reviewRead.StopReason);
            }

            // The byte count comes from the current file sizes, so a loaded result reports how
            // large the evidence is on disk.
            if (!TryBuildResult(
                    summaryRead.Values,
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    GetTotalBytes(summaryPath, reviewPath),
                    reviewRead.Rows,
                    out var result,
                    out var message,
                    out var stopReason))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    message,
                    stopReason);
            }

            return result;
        }
        catch (Exception ex)
        {
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                $"WinUI 3 release readiness review could not be loaded: {ex.Message}",
                "winui3-release-readiness-review-load-failed");
        }
    }

    /// <summary>
    /// Shared evaluation used by both Evaluate and Save. It derives readiness from the request
    /// alone, so the same request always produces the same flags, stop reason and evidence ID,
    /// whatever the paths and byte count.
    /// </summary>
    private static WinUiMigrationReleaseReadinessReviewResult FromRequest(
        WinUiMigrationReleaseReadinessReviewRequest request,
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten)
    {
        var signOff = request.OperatorHandoffSignOffResult;
        // The property pattern yields false for a null sign-off as well as for one that failed or
        // is not ready.
        var operatorHandoffSignOffReady = signOff is { IsSuccess: true, SignOffReady: true };

        // A document needs all three of its parts. For example, reviewed true with path "notes.md"
        // and evidence ID "  " is not ready, and the stop reason becomes release-notes-missing.
        var releaseNotesReady = request.ReleaseNotesReviewed &&
                                HasEvidenceReference(request.ReleaseNotesPath, request.ReleaseNotesEvidenceId);

        var rollbackInstructionsReady = request.RollbackInstructionsReviewed &&
                                        HasEvidenceReference(request.RollbackInstructionsPath, request.RollbackInstructionsEvidenceId);

        var installerPackageDecisionReady = request.InstallerPackageDecisionReviewed &&
                                            HasEvidenceReference(request.InstallerPackageDecisionPath, request.InstallerPackageDecisionEvidenceId);

        var finalOperatorInstructionsReady = request.FinalOperatorInstructionsReviewed &&
                                              HasEvidenceReference(request.FinalOperatorInstructionsPath, request.FinalOperatorInstructionsEvidenceId);

        var productionWritesDisabled = request.ProductionWritesRemainDisabled;
        var realInputDisabled = request.RealInputRemainsDisabled;
        var productionCutoverCommandDisabled = request.ProductionCutoverCommandRemainsDisabled;
        // A null sign-off contributes an empty evidence ID instead of throwing, so a blocked
        // review can still be hashed and saved.
        var operatorHandoffSignOffEvidenceId = signOff?.EvidenceId ?? string.Empty;

        // Only the first failing check is reported, in the order ResolveStopReason tests them.
        var stopReason = ResolveStopReason(
            signOff,
            releaseNotesReady,
            rollbackInstructionsReady,
            installerPackageDecisionReady,
            finalOperatorInstructionsReady,
            request.ReviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            request.FutureGuardedProductionCutoverImplementationRequired);

        // Readiness is defined as an empty stop reason, so adding a check to ResolveStopReason
        // automatically gates readiness.
        var releaseReadinessReady = string.IsNullOrWhiteSpace(stopReason);
        var message = releaseReadinessReady
            ? "WinUI 3 release readiness review evidence is ready for a separate guarded production cutover implementation review. " +
              "Production cutover command remains disabled."
            : $"WinUI 3 release readiness review is blocked: {stopReason}.";

        // Strings are sanitized here in the same way BuildSummaryLines sanitizes them before
        // writing. When Load recomputes the hash from the stored, already-sanitized values, it
        // gets the same ID. The two command flags and Message are not hashed.
        var evidenceId = CreateEvidenceId(
            releaseReadinessReady,
            operatorHandoffSignOffReady,
            releaseNotesReady,
            rollbackInstructionsReady,
            installerPackageDecisionReady,
            finalOperatorInstructionsReady,
            request.ReviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            request.FutureGuardedProductionCutoverImplementationRequired,
            Sanitize(operatorHandoffSignOffEvidenceId),
            Sanitize(request.ReleaseNotesPath),
            Sanitize(request.ReleaseNotesEvidenceId),
            Sanitize(request.RollbackInstructionsPath),
            Sanitize(request.RollbackInstructionsEvidenceId),
            Sanitize(request.InstallerPackageDecisionPath),
            Sanitize(request.InstallerPackageDecisionEvidenceId),
            Sanitize(request.FinalOperatorInstructionsPath),
            Sanitize(request.FinalOperatorInstructionsEvidenceId),
            Sanitize(request.ReviewerName),
            Sanitize(request.ReviewNote),
            Sanitize(stopReason));

        // The two command flags are fixed to false and true here whatever the request says. Review
        // rows are left null because they are built from this result in the next step.
        var result = new WinUiMigrationReleaseReadinessReviewResult(
            isSuccess: isSuccess,
            createdDirectory: createdDirectory,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: bytesWritten,
            releaseReadinessReady: releaseReadinessReady,
            operatorHandoffSignOffReady: operatorHandoffSignOffReady,
            releaseNotesReady: releaseNotesReady,
            rollbackInstructionsReady: rollbackInstructionsReady,
            installerPackageDecisionReady: installerPackageDecisionReady,
            finalOperatorInstructionsReady: finalOperatorInstructionsReady,
            reviewerSignOffRecorded: request.ReviewerSignOffRecorded,
            productionWritesDisabled: productionWritesDisabled,
            realInputDisabled: realInputDisabled,
            productionCutoverCommandDisabled: productionCutoverCommandDisabled,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            futureGuardedProductionCutoverImplementationRequired: request.FutureGuardedProductionCutoverImplementationRequired,
            operatorHandoffSignOffEvidenceId: operatorHandoffSignOffEvidenceId,
            releaseNotesPath: request.ReleaseNotesPath,
            releaseNotesEvidenceId: request.ReleaseNotesEvidenceId,
            rollbackInstructionsPath: request.RollbackInstructionsPath,
            rollbackInstructionsEvidenceId: request.RollbackInstructionsEvidenceId,
            installerPackageDecisionPath: request.InstallerPackageDecisionPath,
            installerPackageDecisionEvidenceId: request.InstallerPackageDecisionEvidenceId,
            finalOperatorInstructionsPath: request.FinalOperatorInstructionsPath,
            finalOperatorInstructionsEvidenceId: request.FinalOperatorInstructionsEvidenceId,
            evidenceId: evidenceId,
            reviewerName: request.ReviewerName,
            reviewNote: request.ReviewNote,
            message: message,
            stopReason: stopReason,
            reviewRows: null!);

        // Rows depend on the result's own flags and evidence IDs, which is why the result is built
        // twice.
        return WithReviewRows(result);
    }

    /// <summary>
    /// Returns the code for the first failing check, or an empty string when every check passes.
    /// The order is: sign-off present, sign-off loaded, sign-off ready, the four documents,
    /// reviewer sign-off, the three disabled flags, then the future-implementation flag. Reordering
    /// the checks changes which reason a multiply-blocked review reports.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationOperatorHandoffSignOffResult? signOff,
        bool releaseNotesReady,
        bool rollbackInstructionsReady,
        bool installerPackageDecisionReady,
        bool finalOperatorInstructionsReady,
        bool reviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool futureGuardedProductionCutoverImplementationRequired)
    {
        // Missing, failed and not-ready sign-offs each get their own code. Because of this order,
        // a failed load is never reported as merely blocked.
        if (signOff is null)
        {
            return "winui3-release-readiness-review-operator-signoff-missing";
        }

        if (!signOff.IsSuccess)
        {
            return "winui3-release-readiness-review-operator-signoff-load-failed";
        }

        if (!signOff.SignOffReady)
        {
            return "winui3-release-readiness-review-operator-signoff-blocked";
        }

        if (!releaseNotesReady)
        {
            return "winui3-release-readiness-review-release-notes-missing";
        }

        if (!rollbackInstructionsReady)
        {
            return "winui3-release-readiness-review-rollback-instructions-missing";
        }

        if (!installerPackageDecisionReady)
        {
            return "winui3-release-readiness-review-installer-package-decision-missing";
        }

        if (!finalOperatorInstructionsReady)
        {
            return "winui3-release-readiness-review-final-operator-instructions-missing";
        }

        // This is checked only after all four documents pass, so a review missing both a document
        // and the sign-off reports the document.
        if (!reviewerSignOffRecorded)
        {
            return "winui3-release-readiness-review-manual-reviewer-signoff-missing";
        }

        // Each safety flag blocks when it is false, meaning the request does not confirm that the
        // capability stays disabled.
        if (!productionWritesDisabled)
        {
            return "winui3-release-readiness-review-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-release-readiness-review-real-input-enabled";
        }

        if (!productionCutoverCommandDisabled)
        {
            return "winui3-release-readiness-review-production-cutover-command-enabled";
        }

        if (!futureGuardedProductionCutoverImplementationRequired)
        {
            return "winui3-release-readiness-review-future-implementation-not-required";
        }

        // An empty string is what FromRequest treats as ready.
        return string.Empty;
    }

    /// <summary>
    /// Returns a copy of the result with every field carried over and ReviewRows filled with the
    /// serialized row lines. The result type is immutable, so this is the only way to add the rows.
    /// </summary>
    private static WinUiMigrationReleaseReadinessReviewResult WithReviewRows(
        WinUiMigrationReleaseReadinessReviewResult result)
    {
        return new WinUiMigrationReleaseReadinessReviewResult(
            isSuccess: result.IsSuccess,
            createdDirectory: result.CreatedDirectory,
            directoryPath: result.DirectoryPath,
            summaryPath: result.SummaryPath,
            reviewPath: result.ReviewPath,
            bytesWritten: result.BytesWritten,
            releaseReadinessReady: result.ReleaseReadinessReady,
            operatorHandoffSignOffReady: result.OperatorHandoffSignOffReady,
            releaseNotesReady: result.ReleaseNotesReady,
            rollbackInstructionsReady: result.RollbackInstructionsReady,
            installerPackageDecisionReady: result.InstallerPackageDecisionReady,
            finalOperatorInstructionsReady: result.FinalOperatorInstructionsReady,
            reviewerSignOffRecorded: result.ReviewerSignOffRecorded,
            productionWritesDisabled: result.ProductionWritesDisabled,
            realInputDisabled: result.RealInputDisabled,
            productionCutoverCommandDisabled: result.ProductionCutoverCommandDisabled,
            winUiProductionCutoverCommandCanExecute: result.WinUiProductionCutoverCommandCanExecute,
            winUiProductionCutoverCommandMustRemainDisabled: result.WinUiProductionCutoverCommandMustRemainDisabled,
            futureGuardedProductionCutoverImplementationRequired: result.FutureGuardedProductionCutoverImplementationRequired,
            operatorHandoffSignOffEvidenceId: result.OperatorHandoffSignOffEvidenceId,
            releaseNotesPath: result.ReleaseNotesPath,
            releaseNotesEvidenceId: result.ReleaseNotesEvidenceId,
            rollbackInstructionsPath: result.RollbackInstructionsPath,
            rollbackInstructionsEvidenceId: result.RollbackInstructionsEvidenceId,
            installerPackageDecisionPath: result.InstallerPackageDecisionPath,
            installerPackageDecisionEvidenceId: result.InstallerPackageDecisionEvidenceId,
            finalOperatorInstructionsPath: result.FinalOperatorInstructionsPath,
            finalOperatorInstructionsEvidenceId: result.FinalOperatorInstructionsEvidenceId,
            evidenceId: result.EvidenceId,
            reviewerName: result.ReviewerName,
            reviewNote: result.ReviewNote,
            message: result.Message,
            stopReason: result.StopReason,
            reviewRows: BuildReviewRows(result).Select(row => row.ToLine()).ToArray());
    }

    /// <summary>
    /// Emits the header followed by one key=value line per field. Values are sanitized so that no
    /// CR, LF or tab splits a line. ReadSummary does not depend on this order, but every key
    /// written here must be one that TryBuildResult reads.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(
        WinUiMigrationReleaseReadinessReviewResult result)
    {
        return new[]
        {
            SummaryHeader,
            $"EvidenceId={Sanitize(result.EvidenceId)}",
            $"ReleaseReadinessReady={FormatBoolean(result.ReleaseReadinessReady)}",
            $"OperatorHandoffSignOffReady={FormatBoolean(result.OperatorHandoffSignOffReady)}",
            $"ReleaseNotesReady={FormatBoolean(result.ReleaseNotesReady)}",
            $"RollbackInstructionsReady={FormatBoolean(result.RollbackInstructionsReady)}",
            $"InstallerPackageDecisionReady={FormatBoolean(result.InstallerPackageDecisionReady)}",
            $"FinalOperatorInstructionsReady={FormatBoolean(result.FinalOperatorInstructionsReady)}",
            $"ReviewerSignOffRecorded={FormatBoolean(result.ReviewerSignOffRecorded)}",
            $"ProductionWritesDisabled={FormatBoolean(result.ProductionWritesDisabled)}",
            $"RealInputDisabled={FormatBoolean(result.RealInputDisabled)}",
            $"ProductionCutoverCommandDisabled={FormatBoolean(result.ProductionCutoverCommandDisabled)}",
            $"WinUiProductionCutoverCommandCanExecute={FormatBoolean(result.WinUiProductionCutoverCommandCanExecute)}",
            $"WinUiProductionCutoverCommandMustRemainDisabled={FormatBoolean(result.WinUiProductionCutoverCommandMustRemainDisabled)}",
            $"FutureGuardedProductionCutoverImplementationRequired={FormatBoolean(result.FutureGuardedProductionCutoverImplementationRequired)}",
            $"OperatorHandoffSignOffEvidenceId={Sanitize(result.OperatorHandoffSignOffEvidenceId)}",
            $"ReleaseNotesPath={Sanitize(result.ReleaseNotesPath)}",
            $"ReleaseNotesEvidenceId={Sanitize(result.ReleaseNotesEvidenceId)}",
            $"RollbackInstructionsPath={Sanitize(result.RollbackInstructionsPath)}",
            $"RollbackInstructionsEvidenceId={Sanitize(result.RollbackInstructionsEvidenceId)}",
            $"InstallerPackageDecisionPath={Sanitize(result.InstallerPackageDecisionPath)}",
            $"InstallerPackageDecisionEvidenceId={Sanitize(result.InstallerPackageDecisionEvidenceId)}",
            $"FinalOperatorInstructionsPath={Sanitize(result.FinalOperatorInstructionsPath)}",
            $"FinalOperatorInstructionsEvidenceId={Sanitize(result.FinalOperatorInstructionsEvidenceId)}",
            $"ReviewerName={Sanitize(result.ReviewerName)}",
            $"ReviewNote={Sanitize(result.ReviewNote)}",
            $"Message={Sanitize(result.Message)}",
            $"StopReason={Sanitize(result.StopReason)}"
        };
    }

    /// <summary>
    /// The review file is the header, the column line, then the same eleven row lines stored in
    /// ReviewRows.
    /// </summary>
    private static IReadOnlyList<string> BuildReviewLines(
        WinUiMigrationReleaseReadinessReviewResult result)
    {
        return new[]
        {
            ReviewHeader,
            ReviewColumns
        }.Concat(BuildReviewRows(result).Select(row => row.ToLine())).ToArray();
    }

    /// <summary>
    /// Produces eleven rows, each with Required set to true. The four document rows and the
    /// sign-off row carry their own evidence IDs, and the rest carry this review's evidence ID. The
    /// Note column is fixed text and is not checked on load.
    /// </summary>
    private static IReadOnlyList<ReviewRow> BuildReviewRows(
        WinUiMigrationReleaseReadinessReviewResult result)
    {
        return new[]
        {
            new ReviewRow("release-readiness-review", result.ReleaseReadinessReady, true, result.EvidenceId,
                "Review-only release readiness record; no production cutover command is enabled."),
            new ReviewRow("operator-handoff-signoff-ready", result.OperatorHandoffSignOffReady, true,
                result.OperatorHandoffSignOffEvidenceId, "Operator handoff sign-off must be ready."),
            new ReviewRow("release-notes-reviewed", result.ReleaseNotesReady, true, result.ReleaseNotesEvidenceId,
                "Release notes path and evidence ID are reviewed."),
            new ReviewRow("rollback-instructions-reviewed", result.RollbackInstructionsReady, true,
                result.RollbackInstructionsEvidenceId, "Rollback instructions path and evidence ID are reviewed."),
            new ReviewRow("installer-package-decision-reviewed", result.InstallerPackageDecisionReady, true,
                result.InstallerPackageDecisionEvidenceId, "Installer/package naming decision is reviewed."),
            new ReviewRow("final-operator-instructions-reviewed", result.FinalOperatorInstructionsReady, true,
                result.FinalOperatorInstructionsEvidenceId, "Final operator instructions are reviewed."),
            new ReviewRow("reviewer-signoff-recorded", result.ReviewerSignOffRecorded, true, result.EvidenceId,
                "Manual reviewer sign-off is recorded for release readiness."),
            new ReviewRow("production-writes-disabled", result.ProductionWritesDisabled, true, result.EvidenceId,
                "WinUI 3 beta production writes remain disabled."),
            new ReviewRow("real-input-disabled", result.RealInputDisabled, true, result.EvidenceId,
                "WinUI 3 beta real input remains disabled."),
            new ReviewRow("production-cutover-command-disabled", result.ProductionCutoverCommandDisabled, true, result.EvidenceId,
                "No WinUI 3 production cutover command can execute from this evidence."),
            new ReviewRow("future-guarded-implementation-required", result.FutureGuardedProductionCutoverImplementationRequired, true, result.EvidenceId,
                "A separate guarded implementation is still required before production cutover.")
        };
    }

    /// <summary>
    /// Returns either every key/value pair of the summary or a failure with a specific stop reason.
    /// It validates structure only, and TryBuildResult checks the content.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        // Encoding.UTF8 writes a byte order mark, and reading with it removes the mark, so
        // lines[0] can compare equal to the header.
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failure(
                "WinUI 3 release readiness review summary header is invalid.",
                "winui3-release-readiness-review-summary-header-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        // Blank lines after the header are skipped, so trailing empty lines do not fail the read.
        foreach (var line in lines.Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // An index of -1 means there is no separator and an index of 0 means an empty key;
            // both are rejected. A value may contain further '=' characters, because only the
            // first one splits the line.
            var separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                return SummaryReadResult.Failure(
                    "WinUI 3 release readiness review summary contains an invalid line.",
                    "winui3-release-readiness-review-summary-line-invalid");
            }

            // A repeated key does not fail the read; the last occurrence wins. Unknown keys are
            // kept but ignored.
            values[line[..separatorIndex]] = line[(separatorIndex + 1)..];
        }

        // Presence is checked only after parsing, so the missing-key failure names the first
        // required key that is absent, in list order.
        foreach (var requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return SummaryReadResult.Failure(
                    $"WinUI 3 release readiness review summary is missing {requiredKey}.",
                    "winui3-release-readiness-review-summary-key-missing");
            }
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// Parses the review table into rows after checking both fixed header lines. It rejects any row
    /// that does not have exactly five fields or whose Passed or Required field is not a boolean.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        // A file with only the header, or with a changed column line, fails here before any rows
        // are read.
        if (lines.Length < 2 ||
            !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal) ||
            !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failure(
                "WinUI 3 release readiness review header is invalid.",
                "winui3-release-readiness-review-review-header-invalid");
        }

        var rows = new List<ReviewRow>();
        foreach (var line in lines.Skip(2))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // ToLine sanitizes every text field, so a row written by Save always splits into
            // exactly five fields. A stray tab in an edited row changes the count and fails the
            // load.
            var parts = line.Split('\t');
            if (parts.Length != 5)
            {
                return ReviewReadResult.Failure(
                    "WinUI 3 release readiness review contains an invalid row.",
                    "winui3-release-readiness-review-review-row-invalid");
            }

            // TryParseBoolean accepts 1 and 0 as well as True and False. A hand-written 1
            // therefore parses as passed.
            if (!TryParseBoolean(parts[1], out var passed) || !TryParseBoolean(parts[2], out var required))
            {
                return ReviewReadResult.Failure(
                    "WinUI 3 release readiness review contains an invalid boolean value.",
                    "winui3-release-readiness-review-review-boolean-invalid");
            }

            rows.Add(new ReviewRow(parts[0], passed, required, parts[3], parts[4]));
        }

        // Each required key must appear at least once. Extra rows and duplicates pass this check,
        // and ReviewRowsMatchSummary then uses the first row with each key.
        foreach (var requiredKey in RequiredReviewKeys)
        {
            if (!rows.Any(row => string.Equals(row.Key, requiredKey, StringComparison.Ordinal)))
            {
                return ReviewReadResult.Failure(
                    $"WinUI 3 release readiness review is missing {requiredKey}.",
                    "winui3-release-readiness-review-review-key-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// Turns validated summary values into a result and returns false with a message and stop
    /// reason at the first inconsistency. The checks run in this order: boolean parsing, evidence
    /// ID prefix, recomputed hash, the two command flags, then agreement between rows and summary.
    /// </summary>
    private static bool TryBuildResult(
        IReadOnlyDictionary<string, string> values,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        IReadOnlyList<ReviewRow> reviewRows,
        out WinUiMigrationReleaseReadinessReviewResult result,
        out string message,
        out string stopReason)
    {
        // The out parameters are assigned up front because every early return leaves them at these
        // defaults apart from the message and stop reason.
        result = null!;
        message = string.Empty;
        stopReason = string.Empty;

        // The indexer cannot throw here because ReadSummary already required every key read in
        // this method.
        if (!TryParseBoolean(values["ReleaseReadinessReady"], out var releaseReadinessReady) ||
            !TryParseBoolean(values["OperatorHandoffSignOffReady"], out var operatorHandoffSignOffReady) ||
            !TryParseBoolean(values["ReleaseNotesReady"], out var releaseNotesReady) ||
            !TryParseBoolean(values["RollbackInstructionsReady"], out var rollbackInstructionsReady) ||
            !TryParseBoolean(values["InstallerPackageDecisionReady"], out var installerPackageDecisionReady) ||
            !TryParseBoolean(values["FinalOperatorInstructionsReady"], out var finalOperatorInstructionsReady) ||
            !TryParseBoolean(values["ReviewerSignOffRecorded"], out var reviewerSignOffRecorded) ||
            !TryParseBoolean(values["ProductionWritesDisabled"], out var productionWritesDisabled) ||
            !TryParseBoolean(values["RealInputDisabled"], out var realInputDisabled) ||
            !TryParseBoolean(values["ProductionCutoverCommandDisabled"], out var productionCutoverCommandDisabled) ||
            !TryParseBoolean(values["WinUiProductionCutoverCommandCanExecute"], out var winUiProductionCutoverCommandCanExecute) ||
            !TryParseBoolean(values["WinUiProductionCutoverCommandMustRemainDisabled"], out var winUiProductionCutoverCommandMustRemainDisabled) ||
            !TryParseBoolean(values["FutureGuardedProductionCutoverImplementationRequired"], out var futureGuardedImplementationRequired))
        {
            message = "WinUI 3 release readiness review summary contains an invalid boolean value.";
            stopReason = "winui3-release-readiness-review-summary-boolean-invalid";
            return false;
        }

        // The evidence ID is not sanitized on read; it must match the prefix and the recomputed
        // hash as stored.
        var evidenceId = values["EvidenceId"];
        if (!evidenceId.StartsWith(EvidenceIdPrefix, StringComparison.Ordinal))
        {
            message = "WinUI 3 release readiness review evidence ID is invalid.";
            stopReason = "winui3-release-readiness-review-evidence-id-invalid";
            return false;
        }

        // These values are used exactly as read. Save wrote them sanitized, so hashing them
        // reproduces the argument list that FromRequest hashed.
        var operatorHandoffSignOffEvidenceId = values["OperatorHandoffSignOffEvidenceId"];
        var releaseNotesPath = values["ReleaseNotesPath"];
        var releaseNotesEvidenceId = values["ReleaseNotesEvidenceId"];
        var rollbackInstructionsPath = values["RollbackInstructionsPath"];
        var rollbackInstructionsEvidenceId = values["RollbackInstructionsEvidenceId"];
        var installerPackageDecisionPath = values["InstallerPackageDecisionPath"];
        var installerPackageDecisionEvidenceId = values["InstallerPackageDecisionEvidenceId"];
        var finalOperatorInstructionsPath = values["FinalOperatorInstructionsPath"];
        var finalOperatorInstructionsEvidenceId = values["FinalOperatorInstructionsEvidenceId"];
        var reviewerName = values["ReviewerName"];
        var reviewNote = values["ReviewNote"];
        var recordedMessage = values["Message"];
        var recordedStopReason = values["StopReason"];

        // The argument order must match the CreateEvidenceId call in FromRequest exactly. Swapping
        // two arguments would make every saved file fail with evidence-id-mismatch.
        var expectedEvidenceId = CreateEvidenceId(
            releaseReadinessReady,
            operatorHandoffSignOffReady,
            releaseNotesReady,
            rollbackInstructionsReady,
            installerPackageDecisionReady,
            finalOperatorInstructionsReady,
            reviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            futureGuardedImplementationRequired,
            operatorHandoffSignOffEvidenceId,
            releaseNotesPath,
            releaseNotesEvidenceId,
            rollbackInstructionsPath,
            rollbackInstructionsEvidenceId,
            installerPackageDecisionPath,
            installerPackageDecisionEvidenceId,
            finalOperatorInstructionsPath,
            finalOperatorInstructionsEvidenceId,
            reviewerName,
            reviewNote,
            recordedStopReason);

        // Changing any hashed summary value, such as flipping ReleaseNotesReady, changes the
        // expected ID and fails the load here.
        if (!string.Equals(evidenceId, expectedEvidenceId, StringComparison.Ordinal))
        {
            message = "WinUI 3 release readiness review evidence ID does not match the summary.";
            stopReason = "winui3-release-readiness-review-evidence-id-mismatch";
            return false;
        }

        // The two command flags are not part of the hash, so they are checked directly. Any value
        // other than false and true respectively is rejected.
        if (winUiProductionCutoverCommandCanExecute)
        {
            message = "WinUI 3 release readiness review cannot enable the production cutover command.";
            stopReason = "winui3-release-readiness-review-production-cutover-command-enabled";
            return false;
        }

        if (!winUiProductionCutoverCommandMustRemainDisabled)
        {
            message = "WinUI 3 release readiness review must keep the production cutover command disabled.";
            stopReason = "winui3-release-readiness-review-production-cutover-command-not-guarded";
            return false;
        }

        // Without this step, an edited review table could contradict a summary that still hashes
        // correctly.
        if (!ReviewRowsMatchSummary(
                reviewRows,
                releaseReadinessReady,
                operatorHandoffSignOffReady,
                releaseNotesReady,
                rollbackInstructionsReady,
                installerPackageDecisionReady,
                finalOperatorInstructionsReady,
                reviewerSignOffRecorded,
                productionWritesDisabled,
                realInputDisabled,
                productionCutoverCommandDisabled,
                futureGuardedImplementationRequired))
        {
            message = "WinUI 3 release readiness review rows do not match the summary.";
            stopReason = "winui3-release-readiness-review-review-summary-mismatch";
            return false;
        }

        // The recorded message and stop reason are returned as they are stored; they are not
        // recomputed. CreatedDirectory is false because Load never creates anything.
        result = new WinUiMigrationReleaseReadinessReviewResult(
            isSuccess: true,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: bytesWritten,
            releaseReadinessReady: releaseReadinessReady,
            operatorHandoffSignOffReady: operatorHandoffSignOffReady,
            releaseNotesReady: releaseNotesReady,
            rollbackInstructionsReady: rollbackInstructionsReady,
            installerPackageDecisionReady: installerPackageDecisionReady,
            finalOperatorInstructionsReady: finalOperatorInstructionsReady,
            reviewerSignOffRecorded: reviewerSignOffRecorded,
            productionWritesDisabled: productionWritesDisabled,
            realInputDisabled: realInputDisabled,
            productionCutoverCommandDisabled: productionCutoverCommandDisabled,
            winUiProductionCutoverCommandCanExecute: winUiProductionCutoverCommandCanExecute,
            winUiProductionCutoverCommandMustRemainDisabled: winUiProductionCutoverCommandMustRemainDisabled,
            futureGuardedProductionCutoverImplementationRequired: futureGuardedImplementationRequired,
            operatorHandoffSignOffEvidenceId: operatorHandoffSignOffEvidenceId,
            releaseNotesPath: releaseNotesPath,
            releaseNotesEvidenceId: releaseNotesEvidenceId,
            rollbackInstructionsPath: rollbackInstructionsPath,
            rollbackInstructionsEvidenceId: rollbackInstructionsEvidenceId,
            installerPackageDecisionPath: installerPackageDecisionPath,
            installerPackageDecisionEvidenceId: installerPackageDecisionEvidenceId,
            finalOperatorInstructionsPath: finalOperatorInstructionsPath,
            finalOperatorInstructionsEvidenceId: finalOperatorInstructionsEvidenceId,
            evidenceId: evidenceId,
            reviewerName: reviewerName,
            reviewNote: reviewNote,
            message: recordedMessage,
            stopReason: recordedStopReason,
            reviewRows: reviewRows.Select(row => row.ToLine()).ToArray());

        return true;
    }

    /// <summary>
    /// True only when every one of the eleven keys has a row that is marked Required and whose
    /// Passed value equals the matching summary flag. Row evidence IDs and notes are not compared.
    /// </summary>
    private static bool ReviewRowsMatchSummary(
        IReadOnlyList<ReviewRow> rows,
        bool releaseReadinessReady,
        bool operatorHandoffSignOffReady,
        bool releaseNotesReady,
        bool rollbackInstructionsReady,
        bool installerPackageDecisionReady,
        bool finalOperatorInstructionsReady,
        bool reviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool futureGuardedImplementationRequired)
    {
        return Check("release-readiness-review", releaseReadinessReady)
               && Check("operator-handoff-signoff-ready", operatorHandoffSignOffReady)
               && Check("release-notes-reviewed", releaseNotesReady)
               && Check("rollback-instructions-reviewed", rollbackInstructionsReady)
               && Check("installer-package-decision-reviewed", installerPackageDecisionReady)
               && Check("final-operator-instructions-reviewed", finalOperatorInstructionsReady)
               && Check("reviewer-signoff-recorded", reviewerSignOffRecorded)
               && Check("production-writes-disabled", productionWritesDisabled)
               && Check("real-input-disabled", realInputDisabled)
               && Check("production-cutover-command-disabled", productionCutoverCommandDisabled)
               && Check("future-guarded-implementation-required", futureGuardedImplementationRequired);

        bool Check(string key, bool expectedPassed)
        {
            // FirstOrDefault means that when a key appears in more than one row, only the first
            // row counts.
            var row = rows.FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.Ordinal));
            return row is not null && row.Required && row.Passed == expectedPassed;
        }
    }

    /// <summary>
    /// The failure shape sets every readiness flag to false and every safety flag to its disabled
    /// or required side. A caller that reads only the flags never sees a failed operation as ready
    /// or as enabling the command.
    /// </summary>
    private static WinUiMigrationReleaseReadinessReviewResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        return new WinUiMigrationReleaseReadinessReviewResult(
            isSuccess: false,
            createdDirectory: false,
            directoryPath: directoryPath,
            summaryPath: summaryPath,
            reviewPath: reviewPath,
            bytesWritten: 0,
            releaseReadinessReady: false,
            operatorHandoffSignOffReady: false,
            releaseNotesReady: false,
            rollbackInstructionsReady: false,
            installerPackageDecisionReady: false,
            finalOperatorInstructionsReady: false,
            reviewerSignOffRecorded: false,
            productionWritesDisabled: true,
            realInputDisabled: true,
            productionCutoverCommandDisabled: true,
            winUiProductionCutoverCommandCanExecute: false,
            winUiProductionCutoverCommandMustRemainDisabled: true,
            futureGuardedProductionCutoverImplementationRequired: true,
            operatorHandoffSignOffEvidenceId: string.Empty,
            releaseNotesPath: string.Empty,
            releaseNotesEvidenceId: string.Empty,
            rollbackInstructionsPath: string.Empty,
            rollbackInstructionsEvidenceId: string.Empty,
            installerPackageDecisionPath: string.Empty,
            installerPackageDecisionEvidenceId: string.Empty,
            finalOperatorInstructionsPath: string.Empty,
            finalOperatorInstructionsEvidenceId: string.Empty,
            evidenceId: string.Empty,
            reviewerName: string.Empty,
            reviewNote: string.Empty,
            message: message,
            stopReason: stopReason,
            reviewRows: null!);
    }

    /// <summary>
    /// Whitespace-only values count as missing. For example, a path of " " fails even though it is
    /// non-empty.
    /// </summary>
    private static bool HasEvidenceReference(string path, string evidenceId)
    {
        return !string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(evidenceId);
    }

    /// <summary>
    /// Joins the string form of each value with newlines, hashes the UTF-8 bytes with SHA-256 and
    /// keeps the first 8 bytes as hex. A call from FromRequest passes 23 values: 11 booleans
    /// rendered as True or False, followed by 12 strings.
    /// </summary>
    private static string CreateEvidenceId(params object[] values)
    {
        var source = string.Join(
            "\n",
            values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty));

        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(source));
        // 8 bytes become 16 lowercase hex characters after the prefix.
        return EvidenceIdPrefix + ToHex(hash, 8);
    }

    /// <summary>
    /// Writes each byte as two lowercase hex digits. Math.Min keeps a count larger than the array
    /// from reading past its end.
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
    /// Files that do not exist add nothing, so the total is 0 when neither file is present.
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
    /// Accepts anything bool.TryParse accepts, which ignores case, plus exactly 1 and 0. Any other
    /// value, including "yes", fails.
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
    /// Writes the same capitalized True and False text that Convert.ToString produces for booleans,
    /// so written text and hashed text agree.
    /// </summary>
    private static string FormatBoolean(bool value) => value ? "True" : "False";

    /// <summary>
    /// Replaces CR, LF and tab with spaces, then trims, so values cannot break line or column
    /// structure. For example, "a\tb\n" becomes "a b", and null becomes an empty string.
    /// </summary>
    private static string Sanitize(string? value)
    {
        return (value ?? string.Empty)
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Replace("\t", " ", StringComparison.Ordinal)
            .Trim();
    }

    /// <summary>
    /// One review table row holding a key, a passed flag, a required flag, an evidence ID and a
    /// note. It is built by BuildReviewRows or parsed by ReadReview.
    /// </summary>
    private sealed class ReviewRow
    {
        public ReviewRow(
            string key,
            bool passed,
            bool required,
            string evidenceId,
            string note)
        {
            Key = key;
            Passed = passed;
            Required = required;
            EvidenceId = evidenceId;
            Note = note;
        }

        public string Key { get; }

        public bool Passed { get; }

        public bool Required { get; }

        public string EvidenceId { get; }

        public string Note { get; }

        /// <summary>
        /// Sanitizing each text field here is what guarantees that ReadReview splits the line into
        /// exactly five fields.
        /// </summary>
        public string ToLine()
        {
            return string.Join(
                "\t",
                Sanitize(Key),
                FormatBoolean(Passed),
                FormatBoolean(Required),
                Sanitize(EvidenceId),
                Sanitize(Note));
        }
    }

    /// <summary>
    /// Outcome of ReadSummary. Only the two factories can create it, and a failure carries an empty
    /// dictionary instead of null.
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

        public static SummaryReadResult Success(IReadOnlyDictionary<string, string> values)
        {
            return new SummaryReadResult(true, values, string.Empty, string.Empty);
        }

        public static SummaryReadResult Failure(
            string message,
            string stopReason)
        {
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                message,
                stopReason);
        }
    }

    /// <summary>
    /// Outcome of ReadReview. A failure carries an empty row array, so Rows is never null.
    /// </summary>
    private sealed class ReviewReadResult
    {
        private ReviewReadResult(
            bool isSuccess,
            IReadOnlyList<ReviewRow> rows,
            string message,
            string stopReason)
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

        public static ReviewReadResult Failure(
            string message,
            string stopReason)
        {
            return new ReviewReadResult(
                false,
                Array.Empty<ReviewRow>(),
                message,
                stopReason);
        }
    }
}

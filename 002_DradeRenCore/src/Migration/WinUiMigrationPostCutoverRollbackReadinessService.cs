/*
 * Evaluates a WinUI 3 post-cutover rollback readiness request against a fixed chain of gates, and
 * saves the outcome as two files or loads it back: a key=value summary and a tab-separated review
 * table. Evaluate and Save both go through FromRequest. It turns each reviewed flag, with its path
 * and evidence ID, into a gate result, takes the first failing gate as the stop reason, hashes the
 * inputs into an evidence ID and attaches one review row per gate. Load reads both files, checks
 * their headers and required keys, recomputes the evidence ID from the summary values and requires
 * the review rows to agree with the summary flags. The class holds only constants and read-only
 * key lists, so its methods keep no state between calls and can be called in any order.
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
/// Holds no per-call state, so one instance can be reused for any number of evaluations, saves and
/// loads.
/// </summary>
public sealed class WinUiMigrationPostCutoverRollbackReadinessService : IWinUiMigrationPostCutoverRollbackReadinessService
{
    /// <summary>
    /// Fixed file names inside the chosen directory. Save and Load combine them with the directory
    /// in the same way, so renaming either one makes Load report summary-not-found or
    /// review-not-found for directories saved earlier.
    /// </summary>
    public const string SummaryFileName = "winui3_post_cutover_rollback_readiness_summary.txt";
    public const string ReviewFileName = "winui3_post_cutover_rollback_readiness_review.tsv";
    /// <summary>
    /// First line of the summary file. ReadSummary compares it ordinally, so any change in case or
    /// an extra space fails with summary-header-invalid.
    /// </summary>
    private const string SummaryHeader = "#AGT_WINUI3_POST_CUTOVER_ROLLBACK_READINESS_SUMMARY_V1";
    /// <summary>
    /// The review table starts with this header and then the column line. ReadReview requires both
    /// to match exactly.
    /// </summary>
    private const string ReviewHeader = "#AGT_WINUI3_POST_CUTOVER_ROLLBACK_READINESS_REVIEW_V1";
    /// <summary>
    /// Each data row must split into exactly these five tab-separated fields, in this order.
    /// </summary>
    private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";
    /// <summary>
    /// Every evidence ID is this prefix followed by 16 lowercase hex digits. Load rejects a summary
    /// whose EvidenceId lacks the prefix before it recomputes the hash.
    /// </summary>
    private const string EvidenceIdPrefix = "winui3-post-cutover-rollback-readiness-";

    /// <summary>
    /// Keys that ReadSummary demands before TryBuildResult indexes the map directly. Every key read
    /// with values[...] there must be listed here, and every key listed here must be written by
    /// BuildSummaryLines, otherwise saved files fail to load with summary-key-missing.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "PostCutoverRollbackReadinessReady",
        "ReleaseReadinessReviewReady",
        "GuardedImplementationReviewArchived",
        "PostCutoverSmokeReady",
        "RollbackCommandReviewReady",
        "RollbackRunbookExecutionReady",
        "ArchivedWinFormsPackageReady",
        "RestoredAgtValidationReady",
        "OperatorAcceptanceRecordReady",
        "ProductionExecutableIdentificationReady",
        "IncidentRollbackOwnerRecorded",
        "ReviewerSignOffRecorded",
        "ProductionWritesDisabled",
        "RealInputDisabled",
        "ProductionCutoverCommandDisabled",
        "WinUiProductionCutoverCommandCanExecute",
        "WinUiProductionCutoverCommandMustRemainDisabled",
        "WinFormsFallbackArtifactsRetained",
        "FallbackRetentionPlanReady",
        "ReleaseReadinessReviewEvidenceId",
        "GuardedImplementationReviewPath",
        "GuardedImplementationReviewEvidenceId",
        "PostCutoverSmokePath",
        "PostCutoverSmokeEvidenceId",
        "RollbackCommandReviewPath",
        "RollbackCommandReviewEvidenceId",
        "RollbackRunbookExecutionPath",
        "RollbackRunbookExecutionEvidenceId",
        "ArchivedWinFormsPackagePath",
        "ArchivedWinFormsPackageEvidenceId",
        "RestoredAgtValidationPath",
        "RestoredAgtValidationEvidenceId",
        "OperatorAcceptanceRecordPath",
        "OperatorAcceptanceRecordEvidenceId",
        "ProductionExecutableIdentificationPath",
        "ProductionExecutableIdentificationEvidenceId",
        "IncidentRollbackOwner",
        "FallbackRetentionPlanPath",
        "FallbackRetentionPlanEvidenceId",
        "ReviewerName",
        "ReviewNote",
        "Message",
        "StopReason"
    ];

    /// <summary>
    /// Review keys that ReadReview requires to appear at least once. They are the 17 keys
    /// WithReviewRows writes and ReviewRowsMatchSummary checks. Rows with other keys are accepted
    /// and ignored.
    /// </summary>
    private static readonly string[] RequiredReviewKeys =
    [
        "post-cutover-rollback-readiness",
        "release-readiness-review-ready",
        "guarded-implementation-review-archived",
        "post-cutover-smoke-reviewed",
        "rollback-command-reviewed",
        "rollback-runbook-execution-reviewed",
        "archived-winforms-package-reviewed",
        "restored-agt-validation-reviewed",
        "operator-acceptance-record-reviewed",
        "production-executable-identification-reviewed",
        "incident-rollback-owner-recorded",
        "reviewer-signoff-recorded",
        "production-writes-disabled",
        "real-input-disabled",
        "production-cutover-command-disabled",
        "winforms-fallback-artifacts-retained",
        "fallback-retention-plan-reviewed"
    ];

    /// <summary>
    /// Returns root\DradeRen\WinUiMigrationPostCutoverRollbackReadiness. Root is the given path, or
    /// the user's local application data folder when the argument is null, empty or whitespace.
    /// Nothing is created on disk.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? localAppDataPath = null)
    {
        var root = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(root, "DradeRen", "WinUiMigrationPostCutoverRollbackReadiness");
    }

    /// <summary>
    /// Pure evaluation with no file access: the result has empty paths and zero bytes. IsSuccess is
    /// true even when readiness is blocked, so callers must read the readiness flag and StopReason
    /// to learn whether the gates passed.
    /// </summary>
    public WinUiMigrationPostCutoverRollbackReadinessResult Evaluate(
        WinUiMigrationPostCutoverRollbackReadinessRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return FromRequest(request, isSuccess: true, createdDirectory: false, string.Empty, string.Empty, string.Empty, bytesWritten: 0);
    }

    /// <summary>
    /// Writes both files for the evaluated request. A blank directory, existing files without
    /// overwrite, and any I/O error come back as failure results rather than exceptions; only a
    /// null request throws.
    /// </summary>
    public WinUiMigrationPostCutoverRollbackReadinessResult Save(
        WinUiMigrationPostCutoverRollbackReadinessRequest request,
        string directoryPath,
        bool overwrite = false)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // A blank directory is rejected before any path is built, so this failure carries empty
        // paths.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 post-cutover rollback readiness directory is required.", "winui3-post-cutover-rollback-readiness-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // Captured before CreateDirectory so the result can report whether this call made the
            // directory. CreateDirectory does nothing when the directory already exists.
            var createdDirectory = !Directory.Exists(directoryPath);
            Directory.CreateDirectory(directoryPath);
            // Either file existing blocks the save unless overwrite is set. The check runs after
            // CreateDirectory, so a refused save can still leave a newly made, empty directory
            // behind.
            if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 post-cutover rollback readiness files already exist.", "winui3-post-cutover-rollback-readiness-file-exists");
            }

            // The first evaluation only builds the file contents. bytesWritten is 0 because
            // nothing is written yet, and neither the summary nor the evidence ID contains the
            // byte count.
            var evaluated = FromRequest(request, isSuccess: true, createdDirectory, directoryPath, summaryPath, reviewPath, bytesWritten: 0);
            // The summary is written first. If writing the review table then throws, the catch
            // returns save-failed while the summary stays on disk, and a later Load reports
            // review-not-found.
            File.WriteAllLines(summaryPath, BuildSummaryLines(evaluated), Encoding.UTF8);
            File.WriteAllLines(reviewPath, BuildReviewLines(evaluated), Encoding.UTF8);

            // Re-evaluated only to fill in the real combined file size. The evidence ID, flags and
            // rows equal those in the written files, because none of them depend on bytesWritten
            // or the paths.
            return FromRequest(request, isSuccess: true, createdDirectory, directoryPath, summaryPath, reviewPath, GetTotalBytes(summaryPath, reviewPath));
        }
        catch (Exception ex)
        {
            // Any exception from creating the directory or writing the files, such as access
            // denied or an invalid path, becomes a failure result carrying the exception text.
            return Failure(directoryPath, summaryPath, reviewPath, $"WinUI 3 post-cutover rollback readiness could not be saved: {ex.Message}", "winui3-post-cutover-rollback-readiness-save-failed");
        }
    }

    /// <summary>
    /// Validates in this order: directory, summary file, review file, summary format, review
    /// format, then the cross-checks in TryBuildResult. The first problem found decides the stop
    /// reason.
    /// </summary>
    public WinUiMigrationPostCutoverRollbackReadinessResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(string.Empty, string.Empty, string.Empty, "WinUI 3 post-cutover rollback readiness directory is required.", "winui3-post-cutover-rollback-readiness-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            if (!Directory.Exists(directoryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 post-cutover rollback readiness directory was not found.", "winui3-post-cutover-rollback-readiness-directory-not-found");
            }

            // Both files must exist before either is parsed, so a missing review table is reported
            // even when the summary is malformed.
            if (!File.Exists(summaryPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 post-cutover rollback readiness summary was not found.", "winui3-post-cutover-rollback-readiness-summary-not-found");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(directoryPath, summaryPath, reviewPath, "WinUI 3 post-cutover rollback readiness review table was not found.", "winui3-post-cutover-rollback-readiness-review-not-found");
            }

            // Format errors keep the reader's own message and stop reason. The returned failure
            // resets every flag and text field to the Failure defaults.
            var summaryResult = ReadSummary(summaryPath);
            if (!summaryResult.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, summaryResult.Message, summaryResult.StopReason);
            }

            var reviewReadResult = ReadReview(reviewPath);
            if (!reviewReadResult.IsSuccess)
            {
                return Failure(directoryPath, summaryPath, reviewPath, reviewReadResult.Message, reviewReadResult.StopReason);
            }

            // The byte count passed here is the size of the files as found on disk, not bytes
            // written by this call.
            if (!TryBuildResult(
                    summaryResult.Values,
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    GetTotalBytes(summaryPath, reviewPath),
                    reviewReadResult.Rows,
                    out var result,
                    out var message,
                    out var stopReason))
            {
                return Failure(directoryPath, summaryPath, reviewPath, message, stopReason);
            }

            return result;
        }
        catch (Exception ex)
        {
            // I/O errors end here as load-failed, for example a file removed or locked between the
            // existence checks and the read.
            return Failure(directoryPath, summaryPath, reviewPath, $"WinUI 3 post-cutover rollback readiness could not be loaded: {ex.Message}", "winui3-post-cutover-rollback-readiness-load-failed");
        }
    }

    /// <summary>
    /// Central evaluation shared by Evaluate and Save. An evidence gate passes only when its
    /// reviewed flag is true and both its path and evidence ID are non-blank. The owner gate needs
    /// only a non-blank name; the disabled and retained gates copy the request booleans. Readiness
    /// means ResolveStopReason found no failing gate.
    /// </summary>
    private static WinUiMigrationPostCutoverRollbackReadinessResult FromRequest(
        WinUiMigrationPostCutoverRollbackReadinessRequest request,
        bool isSuccess,
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten)
    {
        var release = request.ReleaseReadinessReviewResult;
        // Release readiness needs a supplied result that both loaded successfully and reported
        // ready. A null result counts as not ready and leaves the release evidence ID empty.
        var releaseReady = release is not null && release.IsSuccess && release.ReleaseReadinessReady;
        // Example: the reviewed flag is true and a path is given, but the evidence ID is
        // whitespace only. The gate is false, so once release readiness passes, the stop reason
        // becomes guarded-implementation-review-missing.
        var guardedImplementationReviewArchived = request.GuardedImplementationReviewArchived
            && HasEvidenceReference(request.GuardedImplementationReviewPath, request.GuardedImplementationReviewEvidenceId);
        var postCutoverSmokeReady = request.PostCutoverSmokeReviewed
            && HasEvidenceReference(request.PostCutoverSmokePath, request.PostCutoverSmokeEvidenceId);
        var rollbackCommandReviewReady = request.RollbackCommandReviewReviewed
            && HasEvidenceReference(request.RollbackCommandReviewPath, request.RollbackCommandReviewEvidenceId);
        var rollbackRunbookExecutionReady = request.RollbackRunbookExecutionReviewed
            && HasEvidenceReference(request.RollbackRunbookExecutionPath, request.RollbackRunbookExecutionEvidenceId);
        var archivedWinFormsPackageReady = request.ArchivedWinFormsPackageReviewed
            && HasEvidenceReference(request.ArchivedWinFormsPackagePath, request.ArchivedWinFormsPackageEvidenceId);
        var restoredAgtValidationReady = request.RestoredAgtValidationReviewed
            && HasEvidenceReference(request.RestoredAgtValidationPath, request.RestoredAgtValidationEvidenceId);
        var operatorAcceptanceRecordReady = request.OperatorAcceptanceRecordReviewed
            && HasEvidenceReference(request.OperatorAcceptanceRecordPath, request.OperatorAcceptanceRecordEvidenceId);
        var productionExecutableIdentificationReady = request.ProductionExecutableIdentificationReviewed
            && HasEvidenceReference(request.ProductionExecutableIdentificationPath, request.ProductionExecutableIdentificationEvidenceId);
        // Only the presence of the owner is checked. The text itself goes into the summary and
        // into the owner review row's note.
        var incidentRollbackOwnerRecorded = !string.IsNullOrWhiteSpace(request.IncidentRollbackOwner);
        var reviewerSignOffRecorded = request.ReviewerSignOffRecorded;
        var productionWritesDisabled = request.ProductionWritesRemainDisabled;
        var realInputDisabled = request.RealInputRemainsDisabled;
        var productionCutoverCommandDisabled = request.ProductionCutoverCommandRemainsDisabled;
        var winFormsFallbackArtifactsRetained = request.WinFormsFallbackArtifactsRetained;
        var fallbackRetentionPlanReady = request.FallbackRetentionPlanReviewed
            && HasEvidenceReference(request.FallbackRetentionPlanPath, request.FallbackRetentionPlanEvidenceId);
        // Taken from the release result even when it is not ready, so a blocked release still
        // contributes its ID to the hash and the summary.
        var releaseReadinessReviewEvidenceId = release?.EvidenceId ?? string.Empty;
        var stopReason = ResolveStopReason(
            release,
            guardedImplementationReviewArchived,
            postCutoverSmokeReady,
            rollbackCommandReviewReady,
            rollbackRunbookExecutionReady,
            archivedWinFormsPackageReady,
            restoredAgtValidationReady,
            operatorAcceptanceRecordReady,
            productionExecutableIdentificationReady,
            incidentRollbackOwnerRecorded,
            reviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            winFormsFallbackArtifactsRetained,
            fallbackRetentionPlanReady);
        // ResolveStopReason returns an empty string only after its last check passes, so an empty
        // stop reason means every gate passed.
        var ready = string.IsNullOrWhiteSpace(stopReason);
        // A blocked message embeds the stop reason. For example, if only RealInputRemainsDisabled
        // is false, it ends with "blocked:
        // winui3-post-cutover-rollback-readiness-real-input-enabled.". The message is not hashed.
        var message = ready
            ? "WinUI 3 post-cutover rollback readiness evidence is ready for fallback-retirement review. Production cutover command remains disabled from this review."
            : $"WinUI 3 post-cutover rollback readiness is blocked: {stopReason}.";
        // The order and count of arguments must match the CreateEvidenceId call in TryBuildResult
        // exactly, because Load recomputes the ID from the summary values in that order and
        // rejects any difference. The hash covers the readiness flag, 16 gate flags and 23 texts
        // ending with the stop reason. It does not cover the message, the saved file paths or the
        // two command flags.
        var evidenceId = CreateEvidenceId(
            ready,
            releaseReady,
            guardedImplementationReviewArchived,
            postCutoverSmokeReady,
            rollbackCommandReviewReady,
            rollbackRunbookExecutionReady,
            archivedWinFormsPackageReady,
            restoredAgtValidationReady,
            operatorAcceptanceRecordReady,
            productionExecutableIdentificationReady,
            incidentRollbackOwnerRecorded,
            reviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            winFormsFallbackArtifactsRetained,
            fallbackRetentionPlanReady,
            releaseReadinessReviewEvidenceId,
            request.GuardedImplementationReviewPath,
            request.GuardedImplementationReviewEvidenceId,
            request.PostCutoverSmokePath,
            request.PostCutoverSmokeEvidenceId,
            request.RollbackCommandReviewPath,
            request.RollbackCommandReviewEvidenceId,
            request.RollbackRunbookExecutionPath,
            request.RollbackRunbookExecutionEvidenceId,
            request.ArchivedWinFormsPackagePath,
            request.ArchivedWinFormsPackageEvidenceId,
            request.RestoredAgtValidationPath,
            request.RestoredAgtValidationEvidenceId,
            request.OperatorAcceptanceRecordPath,
            request.OperatorAcceptanceRecordEvidenceId,
            request.ProductionExecutableIdentificationPath,
            request.ProductionExecutableIdentificationEvidenceId,
            request.IncidentRollbackOwner,
            request.FallbackRetentionPlanPath,
            request.FallbackRetentionPlanEvidenceId,
            request.ReviewerName,
            request.ReviewNote,
            stopReason);

        // Arguments are positional, so their order must follow the result constructor. The
        // literals false and true fix WinUiProductionCutoverCommandCanExecute and
        // WinUiProductionCutoverCommandMustRemainDisabled, the same pair Load insists on. The
        // final null stands for the review rows, which WithReviewRows fills in.
        var result = new WinUiMigrationPostCutoverRollbackReadinessResult(
            isSuccess,
            createdDirectory,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            ready,
            releaseReady,
            guardedImplementationReviewArchived,
            postCutoverSmokeReady,
            rollbackCommandReviewReady,
            rollbackRunbookExecutionReady,
            archivedWinFormsPackageReady,
            restoredAgtValidationReady,
            operatorAcceptanceRecordReady,
            productionExecutableIdentificationReady,
            incidentRollbackOwnerRecorded,
            reviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            false,
            true,
            winFormsFallbackArtifactsRetained,
            fallbackRetentionPlanReady,
            releaseReadinessReviewEvidenceId,
            request.GuardedImplementationReviewPath,
            request.GuardedImplementationReviewEvidenceId,
            request.PostCutoverSmokePath,
            request.PostCutoverSmokeEvidenceId,
            request.RollbackCommandReviewPath,
            request.RollbackCommandReviewEvidenceId,
            request.RollbackRunbookExecutionPath,
            request.RollbackRunbookExecutionEvidenceId,
            request.ArchivedWinFormsPackagePath,
            request.ArchivedWinFormsPackageEvidenceId,
            request.RestoredAgtValidationPath,
            request.RestoredAgtValidationEvidenceId,
            request.OperatorAcceptanceRecordPath,
            request.OperatorAcceptanceRecordEvidenceId,
            request.ProductionExecutableIdentificationPath,
            request.ProductionExecutableIdentificationEvidenceId,
            request.IncidentRollbackOwner,
            request.FallbackRetentionPlanPath,
            request.FallbackRetentionPlanEvidenceId,
            evidenceId,
            request.ReviewerName,
            request.ReviewNote,
            message,
            stopReason,
            null);

        return WithReviewRows(result);
    }

    /// <summary>
    /// Checks the gates in a fixed order and returns the reason for the first one that fails, or an
    /// empty string when all pass. A request with several gaps therefore shows one reason at a
    /// time. Reordering the checks changes which reason appears and, because the stop reason is
    /// hashed, the evidence ID as well.
    /// </summary>
    private static string ResolveStopReason(
        WinUiMigrationReleaseReadinessReviewResult? release,
        bool guardedImplementationReviewArchived,
        bool postCutoverSmokeReady,
        bool rollbackCommandReviewReady,
        bool rollbackRunbookExecutionReady,
        bool archivedWinFormsPackageReady,
        bool restoredAgtValidationReady,
        bool operatorAcceptanceRecordReady,
        bool productionExecutableIdentificationReady,
        bool incidentRollbackOwnerRecorded,
        bool reviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool winFormsFallbackArtifactsRetained,
        bool fallbackRetentionPlanReady)
    {
        // The three release checks are kept apart. No result supplied, a result whose load failed,
        // and a loaded result that is not ready each get their own reason.
        if (release is null)
        {
            return "winui3-post-cutover-rollback-readiness-release-readiness-missing";
        }

        if (!release.IsSuccess)
        {
            return "winui3-post-cutover-rollback-readiness-release-readiness-load-failed";
        }

        if (!release.ReleaseReadinessReady)
        {
            return "winui3-post-cutover-rollback-readiness-release-readiness-blocked";
        }

        if (!guardedImplementationReviewArchived)
        {
            return "winui3-post-cutover-rollback-readiness-guarded-implementation-review-missing";
        }

        if (!postCutoverSmokeReady)
        {
            return "winui3-post-cutover-rollback-readiness-post-cutover-smoke-missing";
        }

        if (!rollbackCommandReviewReady)
        {
            return "winui3-post-cutover-rollback-readiness-rollback-command-review-missing";
        }

        if (!rollbackRunbookExecutionReady)
        {
            return "winui3-post-cutover-rollback-readiness-rollback-runbook-execution-missing";
        }

        if (!archivedWinFormsPackageReady)
        {
            return "winui3-post-cutover-rollback-readiness-archived-winforms-package-missing";
        }

        if (!restoredAgtValidationReady)
        {
            return "winui3-post-cutover-rollback-readiness-restored-agt-validation-missing";
        }

        if (!operatorAcceptanceRecordReady)
        {
            return "winui3-post-cutover-rollback-readiness-operator-acceptance-record-missing";
        }

        if (!productionExecutableIdentificationReady)
        {
            return "winui3-post-cutover-rollback-readiness-production-executable-identification-missing";
        }

        // The owner and sign-off checks come after all the evidence checks. A request missing both
        // evidence and an owner reports the evidence gap first.
        if (!incidentRollbackOwnerRecorded)
        {
            return "winui3-post-cutover-rollback-readiness-incident-rollback-owner-missing";
        }

        if (!reviewerSignOffRecorded)
        {
            return "winui3-post-cutover-rollback-readiness-manual-reviewer-signoff-missing";
        }

        // These three checks pass when the request states that the item stays disabled. A false
        // value gives a stop reason ending in "-enabled".
        if (!productionWritesDisabled)
        {
            return "winui3-post-cutover-rollback-readiness-production-writes-enabled";
        }

        if (!realInputDisabled)
        {
            return "winui3-post-cutover-rollback-readiness-real-input-enabled";
        }

        if (!productionCutoverCommandDisabled)
        {
            return "winui3-post-cutover-rollback-readiness-production-cutover-command-enabled";
        }

        if (!winFormsFallbackArtifactsRetained)
        {
            return "winui3-post-cutover-rollback-readiness-winforms-fallback-artifacts-not-retained";
        }

        if (!fallbackRetentionPlanReady)
        {
            return "winui3-post-cutover-rollback-readiness-fallback-retention-plan-missing";
        }

        // FromRequest reads this empty string as the signal that every gate passed.
        return string.Empty;
    }

    /// <summary>
    /// ReadSummary accepts keys in any order, but each one written here must keep its exact
    /// spelling to satisfy RequiredSummaryKeys. Flags use FormatBoolean and free text goes through
    /// Sanitize, so no value can break a line. EvidenceId is written as is because it holds only
    /// the prefix and hex digits.
    /// </summary>
    private static string[] BuildSummaryLines(WinUiMigrationPostCutoverRollbackReadinessResult result)
    {
        return
        [
            SummaryHeader,
            $"EvidenceId={result.EvidenceId}",
            $"PostCutoverRollbackReadinessReady={FormatBoolean(result.PostCutoverRollbackReadinessReady)}",
            $"ReleaseReadinessReviewReady={FormatBoolean(result.ReleaseReadinessReviewReady)}",
            $"GuardedImplementationReviewArchived={FormatBoolean(result.GuardedImplementationReviewArchived)}",
            $"PostCutoverSmokeReady={FormatBoolean(result.PostCutoverSmokeReady)}",
            $"RollbackCommandReviewReady={FormatBoolean(result.RollbackCommandReviewReady)}",
            $"RollbackRunbookExecutionReady={FormatBoolean(result.RollbackRunbookExecutionReady)}",
            $"ArchivedWinFormsPackageReady={FormatBoolean(result.ArchivedWinFormsPackageReady)}",
            $"RestoredAgtValidationReady={FormatBoolean(result.RestoredAgtValidationReady)}",
            $"OperatorAcceptanceRecordReady={FormatBoolean(result.OperatorAcceptanceRecordReady)}",
            $"ProductionExecutableIdentificationReady={FormatBoolean(result.ProductionExecutableIdentificationReady)}",
            $"IncidentRollbackOwnerRecorded={FormatBoolean(result.IncidentRollbackOwnerRecorded)}",
            $"ReviewerSignOffRecorded={FormatBoolean(result.ReviewerSignOffRecorded)}",
            $"ProductionWritesDisabled={FormatBoolean(result.ProductionWritesDisabled)}",
            $"RealInputDisabled={FormatBoolean(result.RealInputDisabled)}",
            $"ProductionCutoverCommandDisabled={FormatBoolean(result.ProductionCutoverCommandDisabled)}",
            $"WinUiProductionCutoverCommandCanExecute={FormatBoolean(result.WinUiProductionCutoverCommandCanExecute)}",
            $"WinUiProductionCutoverCommandMustRemainDisabled={FormatBoolean(result.WinUiProductionCutoverCommandMustRemainDisabled)}",
            $"WinFormsFallbackArtifactsRetained={FormatBoolean(result.WinFormsFallbackArtifactsRetained)}",
            $"FallbackRetentionPlanReady={FormatBoolean(result.FallbackRetentionPlanReady)}",
            $"ReleaseReadinessReviewEvidenceId={Sanitize(result.ReleaseReadinessReviewEvidenceId)}",
            $"GuardedImplementationReviewPath={Sanitize(result.GuardedImplementationReviewPath)}",
            $"GuardedImplementationReviewEvidenceId={Sanitize(result.GuardedImplementationReviewEvidenceId)}",
            $"PostCutoverSmokePath={Sanitize(result.PostCutoverSmokePath)}",
            $"PostCutoverSmokeEvidenceId={Sanitize(result.PostCutoverSmokeEvidenceId)}",
            $"RollbackCommandReviewPath={Sanitize(result.RollbackCommandReviewPath)}",
            $"RollbackCommandReviewEvidenceId={Sanitize(result.RollbackCommandReviewEvidenceId)}",
            $"RollbackRunbookExecutionPath={Sanitize(result.RollbackRunbookExecutionPath)}",
            $"RollbackRunbookExecutionEvidenceId={Sanitize(result.RollbackRunbookExecutionEvidenceId)}",
            $"ArchivedWinFormsPackagePath={Sanitize(result.ArchivedWinFormsPackagePath)}",
            $"ArchivedWinFormsPackageEvidenceId={Sanitize(result.ArchivedWinFormsPackageEvidenceId)}",
            $"RestoredAgtValidationPath={Sanitize(result.RestoredAgtValidationPath)}",
            $"RestoredAgtValidationEvidenceId={Sanitize(result.RestoredAgtValidationEvidenceId)}",
            $"OperatorAcceptanceRecordPath={Sanitize(result.OperatorAcceptanceRecordPath)}",
            $"OperatorAcceptanceRecordEvidenceId={Sanitize(result.OperatorAcceptanceRecordEvidenceId)}",
            $"ProductionExecutableIdentificationPath={Sanitize(result.ProductionExecutableIdentificationPath)}",
            $"ProductionExecutableIdentificationEvidenceId={Sanitize(result.ProductionExecutableIdentificationEvidenceId)}",
            $"IncidentRollbackOwner={Sanitize(result.IncidentRollbackOwner)}",
            $"FallbackRetentionPlanPath={Sanitize(result.FallbackRetentionPlanPath)}",
            $"FallbackRetentionPlanEvidenceId={Sanitize(result.FallbackRetentionPlanEvidenceId)}",
            $"ReviewerName={Sanitize(result.ReviewerName)}",
            $"ReviewNote={Sanitize(result.ReviewNote)}",
            $"Message={Sanitize(result.Message)}",
            $"StopReason={Sanitize(result.StopReason)}"
        ];
    }

    /// <summary>
    /// Header, column line, then the already formatted rows. The rows are present because
    /// FromRequest always passes its result through WithReviewRows before Save calls this.
    /// </summary>
    private static string[] BuildReviewLines(WinUiMigrationPostCutoverRollbackReadinessResult result)
    {
        return
        [
            ReviewHeader,
            ReviewColumns,
            .. result.ReviewRows
        ];
    }

    /// <summary>
    /// Copies the result and adds one formatted review row per gate, 17 in all, matching
    /// RequiredReviewKeys. Every row is marked required, and ReviewRowMatches relies on that when
    /// loading.
    /// </summary>
    private static WinUiMigrationPostCutoverRollbackReadinessResult WithReviewRows(
        WinUiMigrationPostCutoverRollbackReadinessResult result)
    {
        // Each row's evidence column holds the matching gate's evidence ID. The owner, sign-off
        // and three disabled rows have no evidence of their own and use the overall evidence ID.
        // The WinForms fallback row takes the archived package evidence ID. Notes are fixed text
        // or the gate's path, owner or reviewer name.
        var rows = new[]
        {
            new ReviewRow("post-cutover-rollback-readiness", result.PostCutoverRollbackReadinessReady, required: true, result.EvidenceId, result.Message).ToLine(),
            new ReviewRow("release-readiness-review-ready", result.ReleaseReadinessReviewReady, required: true, result.ReleaseReadinessReviewEvidenceId, "Gate 6 release readiness review is loaded and ready.").ToLine(),
            new ReviewRow("guarded-implementation-review-archived", result.GuardedImplementationReviewArchived, required: true, result.GuardedImplementationReviewEvidenceId, result.GuardedImplementationReviewPath).ToLine(),
            new ReviewRow("post-cutover-smoke-reviewed", result.PostCutoverSmokeReady, required: true, result.PostCutoverSmokeEvidenceId, result.PostCutoverSmokePath).ToLine(),
            new ReviewRow("rollback-command-reviewed", result.RollbackCommandReviewReady, required: true, result.RollbackCommandReviewEvidenceId, result.RollbackCommandReviewPath).ToLine(),
            new ReviewRow("rollback-runbook-execution-reviewed", result.RollbackRunbookExecutionReady, required: true, result.RollbackRunbookExecutionEvidenceId, result.RollbackRunbookExecutionPath).ToLine(),
            new ReviewRow("archived-winforms-package-reviewed", result.ArchivedWinFormsPackageReady, required: true, result.ArchivedWinFormsPackageEvidenceId, result.ArchivedWinFormsPackagePath).ToLine(),
            new ReviewRow("restored-agt-validation-reviewed", result.RestoredAgtValidationReady, required: true, result.RestoredAgtValidationEvidenceId, result.RestoredAgtValidationPath).ToLine(),
            new ReviewRow("operator-acceptance-record-reviewed", result.OperatorAcceptanceRecordReady, required: true, result.OperatorAcceptanceRecordEvidenceId, result.OperatorAcceptanceRecordPath).ToLine(),
            new ReviewRow("production-executable-identification-reviewed", result.ProductionExecutableIdentificationReady, required: true, result.ProductionExecutableIdentificationEvidenceId, result.ProductionExecutableIdentificationPath).ToLine(),
            new ReviewRow("incident-rollback-owner-recorded", result.IncidentRollbackOwnerRecorded, required: true, result.EvidenceId, result.IncidentRollbackOwner).ToLine(),
            new ReviewRow("reviewer-signoff-recorded", result.ReviewerSignOffRecorded, required: true, result.EvidenceId, result.ReviewerName).ToLine(),
            new ReviewRow("production-writes-disabled", result.ProductionWritesDisabled, required: true, result.EvidenceId, "Production writes stay disabled during review.").ToLine(),
            new ReviewRow("real-input-disabled", result.RealInputDisabled, required: true, result.EvidenceId, "Real input stays disabled during review.").ToLine(),
            new ReviewRow("production-cutover-command-disabled", result.ProductionCutoverCommandDisabled, required: true, result.EvidenceId, "The WinUI production cutover command remains disabled.").ToLine(),
            new ReviewRow("winforms-fallback-artifacts-retained", result.WinFormsFallbackArtifactsRetained, required: true, result.ArchivedWinFormsPackageEvidenceId, "WinForms AGT.exe rollback executable retention path/hash and fallback artifacts list are verified.").ToLine(),
            new ReviewRow("fallback-retention-plan-reviewed", result.FallbackRetentionPlanReady, required: true, result.FallbackRetentionPlanEvidenceId, result.FallbackRetentionPlanPath).ToLine()
        };

        // Every field is copied unchanged in constructor order; only the last argument, the rows
        // array, differs.
        return new WinUiMigrationPostCutoverRollbackReadinessResult(
            result.IsSuccess,
            result.CreatedDirectory,
            result.DirectoryPath,
            result.SummaryPath,
            result.ReviewPath,
            result.BytesWritten,
            result.PostCutoverRollbackReadinessReady,
            result.ReleaseReadinessReviewReady,
            result.GuardedImplementationReviewArchived,
            result.PostCutoverSmokeReady,
            result.RollbackCommandReviewReady,
            result.RollbackRunbookExecutionReady,
            result.ArchivedWinFormsPackageReady,
            result.RestoredAgtValidationReady,
            result.OperatorAcceptanceRecordReady,
            result.ProductionExecutableIdentificationReady,
            result.IncidentRollbackOwnerRecorded,
            result.ReviewerSignOffRecorded,
            result.ProductionWritesDisabled,
            result.RealInputDisabled,
            result.ProductionCutoverCommandDisabled,
            result.WinUiProductionCutoverCommandCanExecute,
            result.WinUiProductionCutoverCommandMustRemainDisabled,
            result.WinFormsFallbackArtifactsRetained,
            result.FallbackRetentionPlanReady,
            result.ReleaseReadinessReviewEvidenceId,
            result.GuardedImplementationReviewPath,
            result.GuardedImplementationReviewEvidenceId,
            result.PostCutoverSmokePath,
            result.PostCutoverSmokeEvidenceId,
            result.RollbackCommandReviewPath,
            result.RollbackCommandReviewEvidenceId,
            result.RollbackRunbookExecutionPath,
            result.RollbackRunbookExecutionEvidenceId,
            result.ArchivedWinFormsPackagePath,
            result.ArchivedWinFormsPackageEvidenceId,
            result.RestoredAgtValidationPath,
            result.RestoredAgtValidationEvidenceId,
            result.OperatorAcceptanceRecordPath,
            result.OperatorAcceptanceRecordEvidenceId,
            result.ProductionExecutableIdentificationPath,
            result.ProductionExecutableIdentificationEvidenceId,
            result.IncidentRollbackOwner,
            result.FallbackRetentionPlanPath,
            result.FallbackRetentionPlanEvidenceId,
            result.EvidenceId,
            result.ReviewerName,
            result.ReviewNote,
            result.Message,
            result.StopReason,
            rows);
    }

    /// <summary>
    /// Parses the summary into a key/value map. Unknown keys are kept but never read, and a
    /// repeated key keeps its last value.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        // An empty file fails here just like a wrong first line.
        if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failure("WinUI 3 post-cutover rollback readiness summary header is invalid.", "winui3-post-cutover-rollback-readiness-summary-header-invalid");
        }

        // The ordinal comparer makes keys case-sensitive, so "evidenceid=..." does not satisfy the
        // EvidenceId requirement.
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var line in lines.Skip(1))
        {
            // Splitting at the first '=' lets values contain '='. For example, "ReviewNote=a=b"
            // gives key ReviewNote and value "a=b". A blank line gives -1 and a line starting with
            // '=' gives 0; both fail here.
            var index = line.IndexOf('=');
            if (index <= 0)
            {
                return SummaryReadResult.Failure("WinUI 3 post-cutover rollback readiness summary contains an invalid line.", "winui3-post-cutover-rollback-readiness-summary-line-invalid");
            }

            var key = line[..index];
            var value = line[(index + 1)..];
            values[key] = value;
        }

        // Checked after all lines are read, so the reported key is the first missing one in
        // RequiredSummaryKeys order, not in file order.
        foreach (var requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return SummaryReadResult.Failure($"WinUI 3 post-cutover rollback readiness summary is missing {requiredKey}.", "winui3-post-cutover-rollback-readiness-summary-key-missing");
            }
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// Parses the review table into rows. Rows with extra keys or repeated keys are accepted; only
    /// the presence of each required key is checked here.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
        // Fewer than two lines means the header or the column line is missing. A table with both
        // lines and no rows passes this check and then fails on the first required key.
        if (lines.Length < 2 || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal) || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return ReviewReadResult.Failure("WinUI 3 post-cutover rollback readiness review header is invalid.", "winui3-post-cutover-rollback-readiness-review-header-invalid");
        }

        var rows = new List<ReviewRow>();
        foreach (var line in lines.Skip(2))
        {
            // Split does not trim, so a blank line gives one field and a note containing a tab
            // gives six; both fail here. Notes written by ToLine cannot contain tabs because
            // Sanitize replaces them.
            var parts = line.Split('\t');
            if (parts.Length != 5)
            {
                return ReviewReadResult.Failure("WinUI 3 post-cutover rollback readiness review contains an invalid row.", "winui3-post-cutover-rollback-readiness-review-row-invalid");
            }

            // Both columns go through TryParseBoolean, so "True", "false", "1" and "0" are all
            // accepted.
            if (!TryParseBoolean(parts[1], out var passed) || !TryParseBoolean(parts[2], out var required))
            {
                return ReviewReadResult.Failure("WinUI 3 post-cutover rollback readiness review contains an invalid boolean value.", "winui3-post-cutover-rollback-readiness-review-boolean-invalid");
            }

            rows.Add(new ReviewRow(parts[0], passed, required, parts[3], parts[4]));
        }

        foreach (var key in RequiredReviewKeys)
        {
            if (!rows.Any(row => string.Equals(row.Key, key, StringComparison.Ordinal)))
            {
                return ReviewReadResult.Failure($"WinUI 3 post-cutover rollback readiness review is missing {key}.", "winui3-post-cutover-rollback-readiness-review-key-missing");
            }
        }

        return ReviewReadResult.Success(rows);
    }

    /// <summary>
    /// Turns the validated summary map and review rows into a loaded result, or reports the first
    /// disagreement. It does not run the gate logic again. The stored flags are accepted once the
    /// recomputed evidence ID matches, the command guard pair is false/true, and each required
    /// review row agrees with its summary flag.
    /// </summary>
    private static bool TryBuildResult(
        IReadOnlyDictionary<string, string> values,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        IReadOnlyList<ReviewRow> reviewRows,
        out WinUiMigrationPostCutoverRollbackReadinessResult result,
        out string message,
        out string stopReason)
    {
        // The out values are set first, so every false return leaves result null and a message and
        // stop reason naming the failed check.
        result = null!;
        message = string.Empty;
        stopReason = string.Empty;

        // ReadSummary's required-key check guarantees every key read here. All 19 flags must
        // parse; the short-circuit stops at the first one that does not.
        if (!TryParseBoolean(values["PostCutoverRollbackReadinessReady"], out var postCutoverRollbackReadinessReady)
            || !TryParseBoolean(values["ReleaseReadinessReviewReady"], out var releaseReadinessReviewReady)
            || !TryParseBoolean(values["GuardedImplementationReviewArchived"], out var guardedImplementationReviewArchived)
            || !TryParseBoolean(values["PostCutoverSmokeReady"], out var postCutoverSmokeReady)
            || !TryParseBoolean(values["RollbackCommandReviewReady"], out var rollbackCommandReviewReady)
            || !TryParseBoolean(values["RollbackRunbookExecutionReady"], out var rollbackRunbookExecutionReady)
            || !TryParseBoolean(values["ArchivedWinFormsPackageReady"], out var archivedWinFormsPackageReady)
            || !TryParseBoolean(values["RestoredAgtValidationReady"], out var restoredAgtValidationReady)
            || !TryParseBoolean(values["OperatorAcceptanceRecordReady"], out var operatorAcceptanceRecordReady)
            || !TryParseBoolean(values["ProductionExecutableIdentificationReady"], out var productionExecutableIdentificationReady)
            || !TryParseBoolean(values["IncidentRollbackOwnerRecorded"], out var incidentRollbackOwnerRecorded)
            || !TryParseBoolean(values["ReviewerSignOffRecorded"], out var reviewerSignOffRecorded)
            || !TryParseBoolean(values["ProductionWritesDisabled"], out var productionWritesDisabled)
            || !TryParseBoolean(values["RealInputDisabled"], out var realInputDisabled)
            || !TryParseBoolean(values["ProductionCutoverCommandDisabled"], out var productionCutoverCommandDisabled)
            || !TryParseBoolean(values["WinUiProductionCutoverCommandCanExecute"], out var productionCommandCanExecute)
            || !TryParseBoolean(values["WinUiProductionCutoverCommandMustRemainDisabled"], out var productionCutoverCommandMustRemainDisabled)
            || !TryParseBoolean(values["WinFormsFallbackArtifactsRetained"], out var winFormsFallbackArtifactsRetained)
            || !TryParseBoolean(values["FallbackRetentionPlanReady"], out var fallbackRetentionPlanReady))
        {
            message = "WinUI 3 post-cutover rollback readiness summary contains an invalid boolean value.";
            stopReason = "winui3-post-cutover-rollback-readiness-summary-boolean-invalid";
            return false;
        }

        var evidenceId = values["EvidenceId"];
        // A quick shape check before hashing. An ID with the right prefix but wrong digits is
        // caught by the comparison below.
        if (!evidenceId.StartsWith(EvidenceIdPrefix, StringComparison.Ordinal))
        {
            message = "WinUI 3 post-cutover rollback readiness evidence ID is invalid.";
            stopReason = "winui3-post-cutover-rollback-readiness-evidence-id-invalid";
            return false;
        }

        var releaseReadinessReviewEvidenceId = values["ReleaseReadinessReviewEvidenceId"];
        var guardedImplementationReviewPath = values["GuardedImplementationReviewPath"];
        var guardedImplementationReviewEvidenceId = values["GuardedImplementationReviewEvidenceId"];
        var postCutoverSmokePath = values["PostCutoverSmokePath"];
        var postCutoverSmokeEvidenceId = values["PostCutoverSmokeEvidenceId"];
        var rollbackCommandReviewPath = values["RollbackCommandReviewPath"];
        var rollbackCommandReviewEvidenceId = values["RollbackCommandReviewEvidenceId"];
        var rollbackRunbookExecutionPath = values["RollbackRunbookExecutionPath"];
        var rollbackRunbookExecutionEvidenceId = values["RollbackRunbookExecutionEvidenceId"];
        var archivedWinFormsPackagePath = values["ArchivedWinFormsPackagePath"];
        var archivedWinFormsPackageEvidenceId = values["ArchivedWinFormsPackageEvidenceId"];
        var restoredAgtValidationPath = values["RestoredAgtValidationPath"];
        var restoredAgtValidationEvidenceId = values["RestoredAgtValidationEvidenceId"];
        var operatorAcceptanceRecordPath = values["OperatorAcceptanceRecordPath"];
        var operatorAcceptanceRecordEvidenceId = values["OperatorAcceptanceRecordEvidenceId"];
        var productionExecutableIdentificationPath = values["ProductionExecutableIdentificationPath"];
        var productionExecutableIdentificationEvidenceId = values["ProductionExecutableIdentificationEvidenceId"];
        var incidentRollbackOwner = values["IncidentRollbackOwner"];
        var fallbackRetentionPlanPath = values["FallbackRetentionPlanPath"];
        var fallbackRetentionPlanEvidenceId = values["FallbackRetentionPlanEvidenceId"];
        var reviewerName = values["ReviewerName"];
        var reviewNote = values["ReviewNote"];
        var loadedMessage = values["Message"];
        var loadedStopReason = values["StopReason"];

        // Recomputes the ID from the stored values in the order FromRequest used. CreateEvidenceId
        // formats and sanitizes values the same way, so a file written by Save reproduces its ID,
        // while editing any hashed value makes it differ. A flag stored as "1" parses to true and
        // hashes as "True", so it still matches.
        var expectedEvidenceId = CreateEvidenceId(
            postCutoverRollbackReadinessReady,
            releaseReadinessReviewReady,
            guardedImplementationReviewArchived,
            postCutoverSmokeReady,
            rollbackCommandReviewReady,
            rollbackRunbookExecutionReady,
            archivedWinFormsPackageReady,
            restoredAgtValidationReady,
            operatorAcceptanceRecordReady,
            productionExecutableIdentificationReady,
            incidentRollbackOwnerRecorded,
            reviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            winFormsFallbackArtifactsRetained,
            fallbackRetentionPlanReady,
            releaseReadinessReviewEvidenceId,
            guardedImplementationReviewPath,
            guardedImplementationReviewEvidenceId,
            postCutoverSmokePath,
            postCutoverSmokeEvidenceId,
            rollbackCommandReviewPath,
            rollbackCommandReviewEvidenceId,
            rollbackRunbookExecutionPath,
            rollbackRunbookExecutionEvidenceId,
            archivedWinFormsPackagePath,
            archivedWinFormsPackageEvidenceId,
            restoredAgtValidationPath,
            restoredAgtValidationEvidenceId,
            operatorAcceptanceRecordPath,
            operatorAcceptanceRecordEvidenceId,
            productionExecutableIdentificationPath,
            productionExecutableIdentificationEvidenceId,
            incidentRollbackOwner,
            fallbackRetentionPlanPath,
            fallbackRetentionPlanEvidenceId,
            reviewerName,
            reviewNote,
            loadedStopReason);

        if (!string.Equals(evidenceId, expectedEvidenceId, StringComparison.Ordinal))
        {
            message = "WinUI 3 post-cutover rollback readiness evidence ID does not match the summary.";
            stopReason = "winui3-post-cutover-rollback-readiness-evidence-id-mismatch";
            return false;
        }

        // The command guard pair is checked on its own because neither value is hashed. A summary
        // claiming the command can execute, or no longer has to stay disabled, is rejected even
        // when its ID matches.
        if (productionCommandCanExecute)
        {
            message = "WinUI 3 post-cutover rollback readiness cannot enable the production cutover command.";
            stopReason = "winui3-post-cutover-rollback-readiness-production-cutover-command-enabled";
            return false;
        }

        if (!productionCutoverCommandMustRemainDisabled)
        {
            message = "WinUI 3 post-cutover rollback readiness must keep the production cutover command disabled.";
            stopReason = "winui3-post-cutover-rollback-readiness-production-cutover-command-not-guarded";
            return false;
        }

        // Only the Passed and Required columns are compared. The rows' evidence and note columns
        // are loaded as they stand, without comparison to the summary.
        if (!ReviewRowsMatchSummary(
                reviewRows,
                postCutoverRollbackReadinessReady,
                releaseReadinessReviewReady,
                guardedImplementationReviewArchived,
                postCutoverSmokeReady,
                rollbackCommandReviewReady,
                rollbackRunbookExecutionReady,
                archivedWinFormsPackageReady,
                restoredAgtValidationReady,
                operatorAcceptanceRecordReady,
                productionExecutableIdentificationReady,
                incidentRollbackOwnerRecorded,
                reviewerSignOffRecorded,
                productionWritesDisabled,
                realInputDisabled,
                productionCutoverCommandDisabled,
                winFormsFallbackArtifactsRetained,
                fallbackRetentionPlanReady))
        {
            message = "WinUI 3 post-cutover rollback readiness rows do not match the summary.";
            stopReason = "winui3-post-cutover-rollback-readiness-review-summary-mismatch";
            return false;
        }

        // A loaded result always reports IsSuccess true and CreatedDirectory false. Message and
        // StopReason come from the file. Rows are re-serialized with ToLine, so a row stored with
        // "1" comes back as "True".
        result = new WinUiMigrationPostCutoverRollbackReadinessResult(
            true,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            postCutoverRollbackReadinessReady,
            releaseReadinessReviewReady,
            guardedImplementationReviewArchived,
            postCutoverSmokeReady,
            rollbackCommandReviewReady,
            rollbackRunbookExecutionReady,
            archivedWinFormsPackageReady,
            restoredAgtValidationReady,
            operatorAcceptanceRecordReady,
            productionExecutableIdentificationReady,
            incidentRollbackOwnerRecorded,
            reviewerSignOffRecorded,
            productionWritesDisabled,
            realInputDisabled,
            productionCutoverCommandDisabled,
            productionCommandCanExecute,
            productionCutoverCommandMustRemainDisabled,
            winFormsFallbackArtifactsRetained,
            fallbackRetentionPlanReady,
            releaseReadinessReviewEvidenceId,
            guardedImplementationReviewPath,
            guardedImplementationReviewEvidenceId,
            postCutoverSmokePath,
            postCutoverSmokeEvidenceId,
            rollbackCommandReviewPath,
            rollbackCommandReviewEvidenceId,
            rollbackRunbookExecutionPath,
            rollbackRunbookExecutionEvidenceId,
            archivedWinFormsPackagePath,
            archivedWinFormsPackageEvidenceId,
            restoredAgtValidationPath,
            restoredAgtValidationEvidenceId,
            operatorAcceptanceRecordPath,
            operatorAcceptanceRecordEvidenceId,
            productionExecutableIdentificationPath,
            productionExecutableIdentificationEvidenceId,
            incidentRollbackOwner,
            fallbackRetentionPlanPath,
            fallbackRetentionPlanEvidenceId,
            evidenceId,
            reviewerName,
            reviewNote,
            loadedMessage,
            loadedStopReason,
            reviewRows.Select(row => row.ToLine()).ToArray());

        return true;
    }

    /// <summary>
    /// All 17 keys need a matching row. When a key repeats, only its first row counts.
    /// </summary>
    private static bool ReviewRowsMatchSummary(
        IReadOnlyList<ReviewRow> rows,
        bool postCutoverRollbackReadinessReady,
        bool releaseReadinessReviewReady,
        bool guardedImplementationReviewArchived,
        bool postCutoverSmokeReady,
        bool rollbackCommandReviewReady,
        bool rollbackRunbookExecutionReady,
        bool archivedWinFormsPackageReady,
        bool restoredAgtValidationReady,
        bool operatorAcceptanceRecordReady,
        bool productionExecutableIdentificationReady,
        bool incidentRollbackOwnerRecorded,
        bool reviewerSignOffRecorded,
        bool productionWritesDisabled,
        bool realInputDisabled,
        bool productionCutoverCommandDisabled,
        bool winFormsFallbackArtifactsRetained,
        bool fallbackRetentionPlanReady)
    {
        return ReviewRowMatches(rows, "post-cutover-rollback-readiness", postCutoverRollbackReadinessReady)
            && ReviewRowMatches(rows, "release-readiness-review-ready", releaseReadinessReviewReady)
            && ReviewRowMatches(rows, "guarded-implementation-review-archived", guardedImplementationReviewArchived)
            && ReviewRowMatches(rows, "post-cutover-smoke-reviewed", postCutoverSmokeReady)
            && ReviewRowMatches(rows, "rollback-command-reviewed", rollbackCommandReviewReady)
            && ReviewRowMatches(rows, "rollback-runbook-execution-reviewed", rollbackRunbookExecutionReady)
            && ReviewRowMatches(rows, "archived-winforms-package-reviewed", archivedWinFormsPackageReady)
            && ReviewRowMatches(rows, "restored-agt-validation-reviewed", restoredAgtValidationReady)
            && ReviewRowMatches(rows, "operator-acceptance-record-reviewed", operatorAcceptanceRecordReady)
            && ReviewRowMatches(rows, "production-executable-identification-reviewed", productionExecutableIdentificationReady)
            && ReviewRowMatches(rows, "incident-rollback-owner-recorded", incidentRollbackOwnerRecorded)
            && ReviewRowMatches(rows, "reviewer-signoff-recorded", reviewerSignOffRecorded)
            && ReviewRowMatches(rows, "production-writes-disabled", productionWritesDisabled)
            && ReviewRowMatches(rows, "real-input-disabled", realInputDisabled)
            && ReviewRowMatches(rows, "production-cutover-command-disabled", productionCutoverCommandDisabled)
            && ReviewRowMatches(rows, "winforms-fallback-artifacts-retained", winFormsFallbackArtifactsRetained)
            && ReviewRowMatches(rows, "fallback-retention-plan-reviewed", fallbackRetentionPlanReady);
    }

    /// <summary>
    /// Shared shape for every failure. IsSuccess and all readiness gates are false, and the three
    /// disabled checks and MustRemainDisabled are true. CanExecute is false, every text except
    /// message and stop reason is empty, and rows are null, so a failure never reports the
    /// production cutover command as runnable.
    /// </summary>
    private static WinUiMigrationPostCutoverRollbackReadinessResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        return new WinUiMigrationPostCutoverRollbackReadinessResult(
            false,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            0,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            false,
            true,
            true,
            true,
            false,
            true,
            false,
            false,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            message,
            stopReason,
            null);
    }

    /// <summary>
    /// True only when both texts contain a non-whitespace character; a null in either gives false.
    /// </summary>
    private static bool HasEvidenceReference(string path, string evidenceId)
    {
        return !string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(evidenceId);
    }

    /// <summary>
    /// Builds the evidence ID from all values in order. Each value is turned into invariant-culture
    /// text, so booleans become "True" or "False" and null becomes an empty string, and then
    /// sanitized as the summary stores it. The texts are joined with "\n" and hashed with SHA-256.
    /// Only the first 8 bytes of the hash are kept as 16 lowercase hex characters, so the ID is
    /// EvidenceIdPrefix plus 16 hex digits. Adding, removing or reordering an argument changes
    /// every ID, and files saved before such a change will fail the mismatch check on load.
    /// </summary>
    private static string CreateEvidenceId(params object?[] values)
    {
        // Example: a raw request path "a\tb " is stored in the summary as "a b", and both hash as
        // "a b". That is why Save's ID matches Load's recomputation even though FromRequest passes
        // unsanitized request text.
        var input = string.Join("\n", values.Select(value => Sanitize(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty)));
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        return $"{EvidenceIdPrefix}{ToHex(bytes, count: 8)}";
    }

    /// <summary>
    /// Writes the first count bytes as two lowercase hex digits each; for example, bytes 0x0A and
    /// 0xFF give "0aff". A shorter array simply yields fewer digits.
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
    /// Sums the sizes of the given files and counts missing ones as zero, so a file that is not
    /// there adds nothing instead of failing.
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
    /// Passes only when the first row with this key exists, is marked required and has the expected
    /// Passed value. A missing row, or one marked not required, fails the whole comparison.
    /// </summary>
    private static bool ReviewRowMatches(IReadOnlyList<ReviewRow> rows, string key, bool expectedPassed)
    {
        var row = rows.FirstOrDefault(item => string.Equals(item.Key, key, StringComparison.Ordinal));
        return row is not null && row.Required && row.Passed == expectedPassed;
    }

    /// <summary>
    /// Accepts what bool.TryParse accepts (case-insensitive true/false, surrounding whitespace
    /// allowed) plus the exact strings "1" and "0". Anything else, such as "yes" or " 1", fails.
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
    /// Always "True" or "False", the same text Convert.ToString gives for booleans inside
    /// CreateEvidenceId, so written flags and hashed flags agree.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? "True" : "False";
    }

    /// <summary>
    /// Replaces carriage returns, line feeds and tabs with spaces, then trims the ends; for
    /// example, " x\ty\r\n" becomes "x y". This keeps each summary value on one line and each
    /// review field inside one column. Null becomes empty.
    /// </summary>
    private static string Sanitize(string value)
    {
        return (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ").Trim();
    }

    /// <summary>
    /// One row of the review table. The constructor stores values unsanitized, and sanitizing
    /// happens only in ToLine, so rows read from a file keep exactly the text between tabs.
    /// </summary>
    private sealed class ReviewRow
    {
        public ReviewRow(string key, bool passed, bool required, string evidenceId, string note)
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
        /// Produces the five-column line ReadReview expects. Booleans are written as "True" or
        /// "False" however they were read.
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
    /// Outcome of ReadSummary. On failure the map is empty rather than null and Message and
    /// StopReason explain why; on success both texts are empty.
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
    /// Outcome of ReadReview. On failure the rows are an empty array rather than null, with Message
    /// and StopReason set; on success both texts are empty.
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

/*
 * Decides whether a WinUI 3 migration has met every final-audit condition, then saves that verdict
 * as two files and reads it back. Evaluate and Save pass a request through FromRequest, which
 * derives the readiness flags, picks the first blocking stop reason and hashes the inputs into an
 * evidence ID; WithReviewRows then attaches one review row per required key. Save writes a
 * Key=Value summary and a tab-separated review table. Load reads both files, checks headers,
 * required keys and fixed policy text, and recomputes the evidence ID so that a summary edited
 * after saving is rejected. Directory and file problems come back as failed results with a stop
 * reason rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Migration
{
    /// <summary>
    /// Holds only constants and static read-only key arrays, so calls share no mutable state; all
    /// helpers are static.
    /// </summary>
    public sealed class WinUiMigrationFinalAuditService : IWinUiMigrationFinalAuditService
    {
        /// <summary>
        /// The file names are fixed, so one directory holds at most one audit. Save joins these
        /// names to the directory it is given, and Load looks for exactly these names.
        /// </summary>
        public const string SummaryFileName = "winui3_final_migration_audit_summary.txt";
        public const string ReviewFileName = "winui3_final_migration_audit_review.tsv";
        /// <summary>
        /// Each header must be the exact first line of its file. ReadSummary and ReadReview reject
        /// a first line that differs by even one character, so a file with any other layout is not
        /// parsed as this one.
        /// </summary>
        private const string SummaryHeader = "#AGT_WINUI3_FINAL_MIGRATION_AUDIT_SUMMARY_V1";
        private const string ReviewHeader = "#AGT_WINUI3_FINAL_MIGRATION_AUDIT_REVIEW_V1";
        /// <summary>
        /// Must be the exact second line of the review table. BuildReviewRow emits its five
        /// tab-separated fields in this same order.
        /// </summary>
        private const string ReviewColumns = "Key\tPassed\tRequired\tEvidenceId\tNote";
        /// <summary>
        /// CreateEvidenceId puts this prefix in front of 16 lowercase hex characters of a SHA-256
        /// digest.
        /// </summary>
        private const string EvidenceIdPrefix = "winui3-final-migration-audit-";
        /// <summary>
        /// BuildSummaryLines writes Product and DisplayProduct as literal text, not from these
        /// constants, yet Load requires the stored values to equal these constants. Changing a
        /// constant here without changing the literal there makes every newly saved summary fail to
        /// load.
        /// </summary>
        private const string Product = "DradeRen.WinUI";
        private const string DisplayProduct = "AGT";
        /// <summary>
        /// This policy text, like the others below, is written to the summary, hashed into the
        /// evidence ID and compared ordinally on load. Rewording it changes new evidence IDs, and
        /// summaries saved with the old wording then fail to load.
        /// </summary>
        private const string ProductIdentifierBoundary = "Product=DradeRen.WinUI remains an internal package/project identifier; DisplayProduct=AGT is the formal product name.";
        /// <summary>
        /// Composed at compile time and contains '=' signs. ReadSummary splits each line at the
        /// first '=' only, so FinalAuditIdentityRequired=Product=DradeRen.WinUI, ... still parses
        /// to key FinalAuditIdentityRequired with the rest of the line as its value.
        /// </summary>
        private const string FinalAuditIdentityRequired = "Product=DradeRen.WinUI, DisplayProduct=AGT, ProductIdentifierBoundary=" + ProductIdentifierBoundary;
        /// <summary>
        /// In this class the text is only written, hashed and checked on load. The flag names
        /// inside it are not parsed or enforced here; FinalAuditReady comes from ResolveStopReason.
        /// </summary>
        public const string FinalAuditFormalObjectivesRequired = "FinalAuditReady=True, Gate2OperatorEvidenceReady=True, WinFormsLineRealComparisonReady=True, Gate7PostCutoverRollbackReadinessReady=True, Gate8FormalCutoverApprovalEvidenceReady=True, ReleaseReadinessHandoffReady=True";
        /// <summary>
        /// Comma-separated with no spaces. It is appended to Gate8FormalCutoverRequired and also
        /// stored under its own key, so a change alters both summary values together.
        /// </summary>
        public const string Gate8FormalCutoverRequiredEvidenceCategories = "real-operator-machine-evidence,side-by-side-pilot-evidence,production-cutover-implementation-review,rollback-archive,winforms-baseline-package-review,winforms-fallback-retention,user-acceptance,final-reviewer-signoff,production-cutover-command-disabled";
        /// <summary>
        /// Descriptive here: FromRequest computes its Gate 8 flag from request fields and nested
        /// results, not from the terms in this string.
        /// </summary>
        public const string Gate8FormalCutoverRequired = "AllGate8PipelineStepsPassed=True, Gate8FormalCutoverReady=True, Gate8FormalCutoverApprovalReady=True, Gate8FinalReviewerSignoffArchived=True, WinFormsBaselineRollbackReviewExitCode=0; RequiredEvidenceCategories=" + Gate8FormalCutoverRequiredEvidenceCategories;
        /// <summary>
        /// Written to the summary and used as the note of the release-tag-handoff-guardrail review
        /// row, which is always marked passed; this class makes no tag decision from it.
        /// </summary>
        private const string ReleaseTagHandoffGuardrail = "Release tags may be created only on the approved clean HEAD after strict Gate 2, WinForms LINE real comparison, Gate 7 rollback readiness, Gate 8, final audit, and release readiness handoff are all ready; local diagnostics, README-only artifacts, and review-only bundles must not create or request release tags.";
        /// <summary>
        /// Text form of the array below. The array drives the row check in HasRequiredReviewRows,
        /// while in this class this string is only written, hashed and quoted in a review note.
        /// Edit both together, or the summary will describe rows other than the ones actually
        /// checked.
        /// </summary>
        public const string Gate7PostCutoverRollbackReadinessRequiredRows = "post-cutover-rollback-readiness,release-readiness-review-ready,guarded-implementation-review-archived,post-cutover-smoke-reviewed,rollback-command-reviewed,rollback-runbook-execution-reviewed,archived-winforms-package-reviewed,restored-agt-validation-reviewed,operator-acceptance-record-reviewed,production-executable-identification-reviewed,incident-rollback-owner-recorded,reviewer-signoff-recorded,production-writes-disabled,real-input-disabled,production-cutover-command-disabled,winforms-fallback-artifacts-retained,fallback-retention-plan-reviewed";
        /// <summary>
        /// The 17 row keys a Gate 7 post-cutover rollback result must carry before it counts as
        /// ready. Each key is matched ordinally against the trimmed text before the first tab of a
        /// row.
        /// </summary>
        private static readonly string[] Gate7PostCutoverRollbackReadinessRequiredReviewKeys = new[]
        {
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
        };
        /// <summary>
        /// Baseline identity values. Each is written to the summary, hashed and required verbatim
        /// on load; the product and executable names also serve as evidence IDs on their review
        /// rows.
        /// </summary>
        private const string WinFormsBaselineProduct = "AGT";
        private const string WinFormsBaselineExecutable = "AGT.exe";
        private const string WinFormsBaselineBoundary = "WinForms AGT.exe remains the formal production baseline and rollback executable until formal cutover; WinUI migration artifacts must stay separate and must not replace it.";
        /// <summary>
        /// Recorded in the summary as a required template name; nothing in this class opens or
        /// checks that file.
        /// </summary>
        private const string RequiredWinFormsBaselineRollbackReviewTemplate = "winforms_baseline_rollback_retention_review_template.tsv";
        private const string RequiredWinFormsBaselinePackageReview = "WinForms AGT.exe baseline package path, SHA-256/hash, smoke result, production executable identification, and reviewer sign-off";
        private const string RequiredWinFormsRollbackRetentionReview = "WinForms AGT.exe rollback retention path, SHA-256/hash, fallback artifacts list, fallback retention plan, and reviewer sign-off";
        /// <summary>
        /// Used only as the note of the winforms-baseline-rollback row. Unlike the texts around it,
        /// it has no summary key of its own and is not hashed into the evidence ID.
        /// </summary>
        private const string WinFormsBaselineRollbackReviewNote = "WinForms AGT.exe baseline package path, SHA-256/hash, smoke result, production executable identification, rollback retention path, rollback executable SHA-256/hash, fallback artifacts list, fallback retention plan, and reviewer sign-off archived.";
        private const string WinFormsSelfTargetCompatibilityBoundary = "AGT and AGT.exe are the formal WinForms product labels; legacy DradeRen and DradeRen.exe may remain only as self-target detection aliases so older target settings cannot make AGT control itself.";
        private const string WinFormsBuildCompatibilityDependency = "System.Resources.Extensions is explicitly referenced so the WinForms AGT.exe build remains stable while WinUI migration work continues.";
        /// <summary>
        /// FromRequest copies the runtime-library texts and the three flags below into every
        /// result, and WithReviewRows checks them against these same constants. On the evaluate
        /// path those rows therefore always pass; on load the same values are checked as summary
        /// text instead.
        /// </summary>
        private const string RuntimeLibraryEvidenceBoundary = "Runtime/library .dll files are dependency artifacts and cannot satisfy Gate 2 operator evidence, WinForms LINE real comparison evidence, Gate 7 rollback readiness evidence, Gate 8 approval evidence, final audit evidence, release tagging, or formal handoff by themselves.";
        /// <summary>
        /// Both rejection texts are stored in each result and compared ordinally with these
        /// constants by the runtime-library review rows.
        /// </summary>
        private const string FinalAuditRuntimeLibraryEvidenceRejection = "Runtime/library .dll files do not count as final audit evidence by themselves.";
        private const string FormalHandoffRejectedRuntimeLibraryEvidence = "Runtime/library .dll files do not create formal handoff readiness.";
        /// <summary>
        /// Stored as one summary value. It has no tabs, line breaks or edge spaces, so Sanitize
        /// leaves it unchanged and the exact comparison on load holds.
        /// </summary>
        private const string FinalAuditRejectedSubstitutes = "local diagnostics,README-only archive setup,review-only bundles,source snapshots,source-only archives,hash-only notes,file hashes,checksums,parser self-test output,diagnostic-only output,unapproved tags,tag-only records,runtime/library .dll files,synthetic placeholders,templates,drafts,-AllowBlocked diagnostic runs,allowblocked evidence ID variants";
        /// <summary>
        /// FormatBoolean writes these as lowercase true or false. TryBuildResult compares them with
        /// literal true, true and false rather than with these constants, so changing a value here
        /// makes newly saved summaries fail to load.
        /// </summary>
        private const bool FinalAuditArchiveIgnoresRuntimeLibraryArtifacts = true;
        private const bool FinalAuditRuntimeLibraryEvidenceRejectedByPolicy = true;
        private const bool RuntimeLibraryFilesCreateFormalHandoff = false;
        /// <summary>
        /// Every key Load requires in the summary. BuildSummaryLines writes each of them, so a
        /// summary from Save passes this check, and a missing line is reported by the first absent
        /// key in this order.
        /// </summary>
        private static readonly string[] RequiredSummaryKeys = new[]
        {
            "EvidenceId",
            "Product",
            "DisplayProduct",
            "ProductIdentifierBoundary",
            "FinalAuditIdentityRequired",
            "FinalAuditFormalObjectivesRequired",
            "Gate8FormalCutoverRequired",
            "Gate8FormalCutoverRequiredEvidenceCategories",
            "ReleaseTagHandoffGuardrail",
            "Gate7PostCutoverRollbackReadinessRequiredRows",
            "WinFormsBaselineProduct",
            "WinFormsBaselineExecutable",
            "WinFormsBaselineBoundary",
            "RequiredWinFormsBaselineRollbackReviewTemplate",
            "RequiredWinFormsBaselinePackageReview",
            "RequiredWinFormsRollbackRetentionReview",
            "WinFormsSelfTargetCompatibilityBoundary",
            "WinFormsBuildCompatibilityDependency",
            "RuntimeLibraryEvidenceBoundary",
            "FinalAuditArchiveIgnoresRuntimeLibraryArtifacts",
            "FinalAuditRuntimeLibraryEvidenceRejectedByPolicy",
            "FinalAuditRuntimeLibraryEvidenceRejection",
            "RuntimeLibraryFilesCreateFormalHandoff",
            "FormalHandoffRejectedRuntimeLibraryEvidence",
            "FinalAuditRejectedSubstitutes",
            "FinalAuditReady",
            "OperatorMachineEvidenceReady",
            "ReleaseReadinessReviewReady",
            "PostCutoverRollbackReadinessReady",
            "Gate2OperatorEvidenceReady",
            "WinFormsLineRealComparisonReady",
            "Gate8FormalCutoverApprovalEvidenceReady",
            "ReleaseReadinessHandoffReady",
            "WinFormsBaselineBuildPassed",
            "WinUiBuildPassed",
            "CoreParityHarnessPassed",
            "ReviewOnlyGuardrailsPassed",
            "BetaSmokePassed",
            "SideBySidePilotEvidenceReady",
            "ProductionCutoverImplementationReviewReady",
            "RollbackArchiveReady",
            "UserProductionCutoverAcceptanceReady",
            "ReviewerSignOffRecorded",
            "ProductionWritesDisabled",
            "RealInputDisabled",
            "ProductionCutoverCommandDisabled",
            "WinUiProductionCutoverCommandCanExecute",
            "WinUiProductionCutoverCommandMustRemainDisabled",
            "OperatorMachineEvidenceId",
            "ReleaseReadinessReviewEvidenceId",
            "PostCutoverRollbackReadinessEvidenceId",
            "SideBySidePilotEvidencePath",
            "SideBySidePilotEvidenceId",
            "ProductionCutoverImplementationReviewPath",
            "ProductionCutoverImplementationReviewEvidenceId",
            "RollbackArchivePath",
            "RollbackArchiveEvidenceId",
            "UserAcceptancePath",
            "UserAcceptanceEvidenceId",
            "ReviewerName",
            "ReviewNote",
            "Message",
            "StopReason"
        };
        /// <summary>
        /// First-column keys the review table must contain, in the same order as the 36 rows
        /// WithReviewRows builds. ReadReview checks only presence. A row added there without a key
        /// here goes unchecked, and a key added here without a row makes every saved table fail to
        /// load.
        /// </summary>
        private static readonly string[] RequiredReviewKeys = new[]
        {
            "final-migration-audit",
            "product-display-name-boundary",
            "winforms-baseline-product",
            "winforms-baseline-executable",
            "winforms-baseline-boundary",
            "winforms-baseline-rollback",
            "winforms-self-target-compatibility-boundary",
            "winforms-build-compatibility-dependency",
            "runtime-library-evidence-boundary",
            "final-audit-runtime-library-evidence-rejection",
            "runtime-library-formal-handoff-boundary",
            "final-audit-rejected-substitutes",
            "operator-machine-evidence-ready",
            "release-readiness-review-ready",
            "post-cutover-rollback-readiness-ready",
            "gate7-post-cutover-rollback-readiness-required-rows",
            "gate2-operator-evidence-ready",
            "winforms-line-real-comparison-ready",
            "gate8-formal-cutover-approval-evidence-ready",
            "gate8-formal-cutover-required",
            "gate8-formal-cutover-required-evidence-categories",
            "release-readiness-handoff-ready",
            "release-tag-handoff-guardrail",
            "winforms-baseline-build-passed",
            "winui-build-passed",
            "core-parity-harness-passed",
            "review-only-guardrails-passed",
            "beta-smoke-passed",
            "side-by-side-pilot-evidence-ready",
            "production-cutover-implementation-review-ready",
            "rollback-archive-ready",
            "user-production-cutover-acceptance-ready",
            "reviewer-signoff-recorded",
            "production-writes-disabled",
            "real-input-disabled",
            "production-cutover-command-disabled"
        };

        /// <summary>
        /// Falls back to the user's local application data folder when no path is given, including
        /// when it is blank or whitespace. For example, "C:\\Data" gives
        /// "C:\\Data\\DradeRen\\WinUiMigrationFinalAudit".
        /// </summary>
        public string GetDefaultEvidenceDirectory(string localAppDataPath = null)
        {
            var root = string.IsNullOrWhiteSpace(localAppDataPath)
                ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                : localAppDataPath;

            // Only builds the path; the folder is not created here. Save creates whatever
            // directory it is given.
            return Path.Combine(root, "DradeRen", "WinUiMigrationFinalAudit");
        }

        /// <summary>
        /// Computes the verdict in memory with no directory, empty paths and zero bytes. IsSuccess
        /// is true even when the audit is blocked, so callers read FinalAuditReady and StopReason
        /// for the verdict. A null request throws, unlike the directory and file problems that Save
        /// and Load return as failed results.
        /// </summary>
        public WinUiMigrationFinalAuditResult Evaluate(WinUiMigrationFinalAuditRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            return FromRequest(request, true, false, string.Empty, string.Empty, string.Empty, 0L);
        }

        /// <summary>
        /// Writes the audit for the request into directoryPath. With overwrite false, an existing
        /// summary or review file stops the save before anything is written; with overwrite true
        /// both files are replaced. Any exception while creating the folder or writing becomes a
        /// failed result carrying the exception message.
        /// </summary>
        public WinUiMigrationFinalAuditResult Save(
            WinUiMigrationFinalAuditRequest request,
            string directoryPath,
            bool overwrite = false)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Blank or whitespace input fails here, before any path is built, so the failed result
            // carries empty paths.
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return Failure(
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    "WinUI 3 final migration audit directory is required.",
                    "winui3-final-migration-audit-directory-missing");
            }

            // Paths are built before the try block so every failure result, including the one from
            // the catch, reports where the files would be.
            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            try
            {
                // Sampled before CreateDirectory so that CreatedDirectory records whether this
                // call made the folder; CreateDirectory does nothing when the folder already
                // exists.
                var createdDirectory = !Directory.Exists(directoryPath);
                Directory.CreateDirectory(directoryPath);

                // Either existing file is enough to refuse. A file can exist only if the folder
                // already existed, so a refused save leaves the disk unchanged.
                if (!overwrite && (File.Exists(summaryPath) || File.Exists(reviewPath)))
                {
                    return Failure(
                        directoryPath,
                        summaryPath,
                        reviewPath,
                        "WinUI 3 final migration audit files already exist.",
                        "winui3-final-migration-audit-file-exists");
                }

                // The first pass builds the file content with zero bytes because the size is known
                // only after writing. Bytes are not part of the evidence ID, so the ID is
                // identical in both passes.
                var result = FromRequest(
                    request,
                    true,
                    createdDirectory,
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    0L);

                // The summary is written before the review table. If the second write throws, the
                // catch reports failure while the summary already written stays on disk, and a
                // later Save then needs overwrite.
                File.WriteAllLines(summaryPath, BuildSummaryLines(result), Encoding.UTF8);
                File.WriteAllLines(reviewPath, BuildReviewLines(result), Encoding.UTF8);

                // The second pass repeats the whole evaluation only to record the combined size of
                // both files as written, including any encoding preamble and line endings.
                return FromRequest(
                    request,
                    true,
                    createdDirectory,
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    GetTotalBytes(summaryPath, reviewPath));
            }
            catch (Exception exception)
            {
                // Paths are still reported so the caller can see which location failed.
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 final migration audit could not be saved: " + exception.Message,
                    "winui3-final-migration-audit-save-failed");
            }
        }

        /// <summary>
        /// Reads a saved audit back. Checks run in a fixed order: directory, summary file, review
        /// file, summary header, review header and keys, then summary values and evidence ID. The
        /// first problem wins and is returned as a failed result with every readiness flag false.
        /// Load never creates the folder or any file.
        /// </summary>
        public WinUiMigrationFinalAuditResult Load(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return Failure(
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    "WinUI 3 final migration audit directory is required.",
                    "winui3-final-migration-audit-directory-missing");
            }

            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            try
            {
                // Checked apart from the files so that the stop reason tells a missing folder from
                // a missing summary or review file.
                if (!Directory.Exists(directoryPath))
                {
                    return Failure(
                        directoryPath,
                        summaryPath,
                        reviewPath,
                        "WinUI 3 final migration audit directory was not found.",
                        "winui3-final-migration-audit-directory-not-found");
                }

                if (!File.Exists(summaryPath))
                {
                    return Failure(
                        directoryPath,
                        summaryPath,
                        reviewPath,
                        "WinUI 3 final migration audit summary was not found.",
                        "winui3-final-migration-audit-summary-not-found");
                }

                if (!File.Exists(reviewPath))
                {
                    return Failure(
                        directoryPath,
                        summaryPath,
                        reviewPath,
                        "WinUI 3 final migration audit review table was not found.",
                        "winui3-final-migration-audit-review-not-found");
                }

                // The summary is parsed before the review, so when both files are malformed the
                // summary problem is reported.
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

                // Review rows pass through as read. Only their keys were checked by ReadReview;
                // they are not rebuilt or compared with the summary flags.
                if (!TryBuildResult(
                    summary.Values,
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    GetTotalBytes(summaryPath, reviewPath),
                    review.Rows,
                    out var result,
                    out var message,
                    out var stopReason))
                {
                    return Failure(directoryPath, summaryPath, reviewPath, message, stopReason);
                }

                return result;
            }
            catch (Exception exception)
            {
                // Read errors end here, for example denied access or a file removed after the
                // existence checks.
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 final migration audit could not be loaded: " + exception.Message,
                    "winui3-final-migration-audit-load-failed");
            }
        }

        /// <summary>
        /// The one place readiness is derived from a request; Evaluate and both passes of Save go
        /// through it. It reads the three nested results, turns each reviewed flag plus path and ID
        /// into a readiness value, combines these into gate flags, picks a stop reason, hashes
        /// everything into the evidence ID, then hands the result to WithReviewRows.
        /// </summary>
        private static WinUiMigrationFinalAuditResult FromRequest(
            WinUiMigrationFinalAuditRequest request,
            bool isSuccess,
            bool createdDirectory,
            string directoryPath,
            string summaryPath,
            string reviewPath,
            long bytesWritten)
        {
            var operatorEvidence = request.OperatorMachineEvidenceStatus;
            var releaseReadiness = request.ReleaseReadinessReviewResult;
            var postCutoverRollback = request.PostCutoverRollbackReadinessResult;
            // A null nested result counts as not ready rather than throwing; ResolveStopReason
            // gives the same nulls their own stop reasons.
            var operatorEvidenceReady = operatorEvidence != null && operatorEvidence.AllRequiredEvidenceReady;
            // A release readiness result that failed to load counts as not ready even if its ready
            // flag is set.
            var releaseReadinessReady = releaseReadiness != null && releaseReadiness.IsSuccess && releaseReadiness.ReleaseReadinessReady;
            // The order of the && terms matters: review rows are inspected only after the result
            // exists, loaded successfully and reports ready.
            var postCutoverRollbackReadinessReady = postCutoverRollback != null
                && postCutoverRollback.IsSuccess
                && postCutoverRollback.PostCutoverRollbackReadinessReady
                && HasRequiredReviewRows(postCutoverRollback.ReviewRows, Gate7PostCutoverRollbackReadinessRequiredReviewKeys);
            // Each of the four evidence items needs its reviewed flag plus a non-blank path and
            // ID. For example, SideBySidePilotEvidenceReviewed true with a path but an ID of "  "
            // is not ready.
            var sideBySidePilotReady = request.SideBySidePilotEvidenceReviewed
                && HasEvidenceReference(request.SideBySidePilotEvidencePath, request.SideBySidePilotEvidenceId);
            var implementationReviewReady = request.ProductionCutoverImplementationReviewed
                && HasEvidenceReference(request.ProductionCutoverImplementationReviewPath, request.ProductionCutoverImplementationReviewEvidenceId);
            var rollbackArchiveReady = request.RollbackArchiveVerified
                && HasEvidenceReference(request.RollbackArchivePath, request.RollbackArchiveEvidenceId);
            var userAcceptanceReady = request.UserAcceptedProductionCutover
                && HasEvidenceReference(request.UserAcceptancePath, request.UserAcceptanceEvidenceId);
            // Gate 2 mirrors operator evidence exactly. The LINE comparison also requires the
            // side-by-side pilot.
            var gate2OperatorEvidenceReady = operatorEvidenceReady;
            var winFormsLineRealComparisonReady = operatorEvidenceReady && sideBySidePilotReady;
            // Gate 8 approval coverage combines release readiness, implementation review, user
            // acceptance and sign-off. The rollback archive and build flags are not part of it,
            // though they still block FinalAuditReady through the stop reason.
            var gate8FormalCutoverApprovalEvidenceReady = releaseReadinessReady
                && implementationReviewReady
                && userAcceptanceReady
                && request.ReviewerSignOffRecorded;
            // Handoff readiness is release readiness alone.
            var releaseReadinessHandoffReady = releaseReadinessReady;
            // Only a ready operator status contributes IDs. For example, "env-1" and "line-2" give
            // "env-1+line-2", while a blank second ID gives just "env-1".
            var operatorEvidenceId = operatorEvidenceReady
                ? CombineEvidenceIds(operatorEvidence.EnvironmentSmokeMatrix.EvidenceId, operatorEvidence.LineCaptureBundle.EvidenceId)
                : string.Empty;
            // These two IDs are taken whenever the result exists, even if it is blocked, so the
            // review rows still name the evidence that was examined.
            var releaseReadinessEvidenceId = releaseReadiness?.EvidenceId ?? string.Empty;
            var postCutoverRollbackReadinessEvidenceId = postCutoverRollback?.EvidenceId ?? string.Empty;
            // Receives the raw nested results rather than the derived flags, so it can tell a
            // missing result from a failed load or a blocked one.
            var stopReason = ResolveStopReason(
                operatorEvidence,
                releaseReadiness,
                postCutoverRollback,
                request.WinFormsBaselineBuildPassed,
                request.WinUiBuildPassed,
                request.CoreParityHarnessPassed,
                request.ReviewOnlyGuardrailsPassed,
                request.BetaSmokePassed,
                sideBySidePilotReady,
                implementationReviewReady,
                rollbackArchiveReady,
                userAcceptanceReady,
                request.ReviewerSignOffRecorded,
                request.ProductionWritesRemainDisabled,
                request.RealInputRemainsDisabled,
                request.ProductionCutoverCommandRemainsDisabled);
            // Ready means ResolveStopReason found nothing. It returns empty only after every check
            // passes, so FinalAuditReady true implies each component flag, each gate flag and all
            // three disabled-state flags are true.
            var ready = string.IsNullOrWhiteSpace(stopReason);
            var message = ready
                ? "WinUI 3 final migration audit evidence is ready for a separate guarded production cutover decision. Production cutover command remains disabled from this audit."
                : "WinUI 3 final migration audit is blocked: " + stopReason + ".";
            // The argument list must match the recomputation in TryBuildResult item for item and
            // in the same order, because Load rebuilds the ID from the summary and rejects any
            // difference. Message, paths, byte count, review rows and the success and created
            // flags are not hashed. A changed stop reason, reviewer note or evidence path does
            // change the ID.
            var evidenceId = CreateEvidenceId(
                Product,
                DisplayProduct,
                ProductIdentifierBoundary,
                FinalAuditIdentityRequired,
                FinalAuditFormalObjectivesRequired,
                Gate8FormalCutoverRequired,
                Gate8FormalCutoverRequiredEvidenceCategories,
                ReleaseTagHandoffGuardrail,
                Gate7PostCutoverRollbackReadinessRequiredRows,
                WinFormsBaselineProduct,
                WinFormsBaselineExecutable,
                WinFormsBaselineBoundary,
                RequiredWinFormsBaselineRollbackReviewTemplate,
                RequiredWinFormsBaselinePackageReview,
                RequiredWinFormsRollbackRetentionReview,
                WinFormsSelfTargetCompatibilityBoundary,
                WinFormsBuildCompatibilityDependency,
                RuntimeLibraryEvidenceBoundary,
                FinalAuditArchiveIgnoresRuntimeLibraryArtifacts,
                FinalAuditRuntimeLibraryEvidenceRejectedByPolicy,
                FinalAuditRuntimeLibraryEvidenceRejection,
                RuntimeLibraryFilesCreateFormalHandoff,
                FormalHandoffRejectedRuntimeLibraryEvidence,
                FinalAuditRejectedSubstitutes,
                ready,
                operatorEvidenceReady,
                releaseReadinessReady,
                postCutoverRollbackReadinessReady,
                gate2OperatorEvidenceReady,
                winFormsLineRealComparisonReady,
                gate8FormalCutoverApprovalEvidenceReady,
                releaseReadinessHandoffReady,
                request.WinFormsBaselineBuildPassed,
                request.WinUiBuildPassed,
                request.CoreParityHarnessPassed,
                request.ReviewOnlyGuardrailsPassed,
                request.BetaSmokePassed,
                sideBySidePilotReady,
                implementationReviewReady,
                rollbackArchiveReady,
                userAcceptanceReady,
                request.ReviewerSignOffRecorded,
                request.ProductionWritesRemainDisabled,
                request.RealInputRemainsDisabled,
                request.ProductionCutoverCommandRemainsDisabled,
                operatorEvidenceId,
                releaseReadinessEvidenceId,
                postCutoverRollbackReadinessEvidenceId,
                Sanitize(request.SideBySidePilotEvidencePath),
                Sanitize(request.SideBySidePilotEvidenceId),
                Sanitize(request.ProductionCutoverImplementationReviewPath),
                Sanitize(request.ProductionCutoverImplementationReviewEvidenceId),
                Sanitize(request.RollbackArchivePath),
                Sanitize(request.RollbackArchiveEvidenceId),
                Sanitize(request.UserAcceptancePath),
                Sanitize(request.UserAcceptanceEvidenceId),
                Sanitize(request.ReviewerName),
                Sanitize(request.ReviewNote),
                stopReason);

            // The raw request strings are stored here; Sanitize is applied when the summary lines
            // are written. The literal false and true set the cutover command's can-execute and
            // must-remain-disabled values for every evaluated result, and the review rows stay
            // null until WithReviewRows.
            var result = new WinUiMigrationFinalAuditResult(
                isSuccess,
                createdDirectory,
                directoryPath,
                summaryPath,
                reviewPath,
                bytesWritten,
                ready,
                operatorEvidenceReady,
                releaseReadinessReady,
                postCutoverRollbackReadinessReady,
                gate2OperatorEvidenceReady,
                winFormsLineRealComparisonReady,
                gate8FormalCutoverApprovalEvidenceReady,
                releaseReadinessHandoffReady,
                request.WinFormsBaselineBuildPassed,
                request.WinUiBuildPassed,
                request.CoreParityHarnessPassed,
                request.ReviewOnlyGuardrailsPassed,
                request.BetaSmokePassed,
                sideBySidePilotReady,
                implementationReviewReady,
                rollbackArchiveReady,
                userAcceptanceReady,
                request.ReviewerSignOffRecorded,
                request.ProductionWritesRemainDisabled,
                request.RealInputRemainsDisabled,
                request.ProductionCutoverCommandRemainsDisabled,
                false,
                true,
                operatorEvidenceId,
                releaseReadinessEvidenceId,
                postCutoverRollbackReadinessEvidenceId,
                request.SideBySidePilotEvidencePath,
                request.SideBySidePilotEvidenceId,
                request.ProductionCutoverImplementationReviewPath,
                request.ProductionCutoverImplementationReviewEvidenceId,
                request.RollbackArchivePath,
                request.RollbackArchiveEvidenceId,
                request.UserAcceptancePath,
                request.UserAcceptanceEvidenceId,
                evidenceId,
                request.ReviewerName,
                request.ReviewNote,
                message,
                stopReason,
                null,
                FinalAuditArchiveIgnoresRuntimeLibraryArtifacts,
                FinalAuditRuntimeLibraryEvidenceRejectedByPolicy,
                FinalAuditRuntimeLibraryEvidenceRejection,
                RuntimeLibraryEvidenceBoundary,
                RuntimeLibraryFilesCreateFormalHandoff,
                FormalHandoffRejectedRuntimeLibraryEvidence,
                FinalAuditRejectedSubstitutes);

            // WithReviewRows returns a new result carrying the rows; the object built above is
            // discarded.
            return WithReviewRows(result);
        }

        /// <summary>
        /// Returns the stop reason for the first failing condition in a fixed order: operator
        /// evidence, release readiness, Gate 7 rollback readiness, the five build and test flags,
        /// the four evidence items, sign-off, then the three disabled-state flags. For example, if
        /// release readiness is null and the WinUI build also failed, only
        /// release-readiness-missing is reported.
        /// </summary>
        private static string ResolveStopReason(
            WinUiMigrationOperatorMachineEvidenceStatus operatorEvidence,
            WinUiMigrationReleaseReadinessReviewResult releaseReadiness,
            WinUiMigrationPostCutoverRollbackReadinessResult postCutoverRollback,
            bool winFormsBaselineBuildPassed,
            bool winUiBuildPassed,
            bool coreParityHarnessPassed,
            bool reviewOnlyGuardrailsPassed,
            bool betaSmokePassed,
            bool sideBySidePilotReady,
            bool implementationReviewReady,
            bool rollbackArchiveReady,
            bool userAcceptanceReady,
            bool reviewerSignOffRecorded,
            bool productionWritesDisabled,
            bool realInputDisabled,
            bool productionCutoverCommandDisabled)
        {
            // The two other nested results have missing, load-failed and blocked reasons; the
            // operator status has no success flag checked here, so it has only missing and
            // blocked.
            if (operatorEvidence == null)
            {
                return "winui3-final-migration-audit-operator-machine-evidence-missing";
            }

            if (!operatorEvidence.AllRequiredEvidenceReady)
            {
                return "winui3-final-migration-audit-operator-machine-evidence-blocked";
            }

            if (releaseReadiness == null)
            {
                return "winui3-final-migration-audit-release-readiness-missing";
            }

            if (!releaseReadiness.IsSuccess)
            {
                return "winui3-final-migration-audit-release-readiness-load-failed";
            }

            if (!releaseReadiness.ReleaseReadinessReady)
            {
                return "winui3-final-migration-audit-release-readiness-blocked";
            }

            if (postCutoverRollback == null)
            {
                return "winui3-final-migration-audit-post-cutover-rollback-readiness-missing";
            }

            if (!postCutoverRollback.IsSuccess)
            {
                return "winui3-final-migration-audit-post-cutover-rollback-readiness-load-failed";
            }

            if (!postCutoverRollback.PostCutoverRollbackReadinessReady)
            {
                return "winui3-final-migration-audit-post-cutover-rollback-readiness-blocked";
            }

            // Uses the same row test as FromRequest, so this reason appears exactly when the
            // result is otherwise ready but lacks one of the 17 Gate 7 keys.
            if (!HasRequiredReviewRows(postCutoverRollback.ReviewRows, Gate7PostCutoverRollbackReadinessRequiredReviewKeys))
            {
                return "winui3-final-migration-audit-post-cutover-rollback-readiness-required-rows-missing";
            }

            // The flags and evidence items from here on arrive as booleans, so the reason cannot
            // say whether a reviewed flag, a path or an ID was what was missing.
            if (!winFormsBaselineBuildPassed)
            {
                return "winui3-final-migration-audit-winforms-baseline-build-missing";
            }

            if (!winUiBuildPassed)
            {
                return "winui3-final-migration-audit-winui-build-missing";
            }

            if (!coreParityHarnessPassed)
            {
                return "winui3-final-migration-audit-core-parity-harness-missing";
            }

            if (!reviewOnlyGuardrailsPassed)
            {
                return "winui3-final-migration-audit-review-only-guardrails-missing";
            }

            if (!betaSmokePassed)
            {
                return "winui3-final-migration-audit-beta-smoke-missing";
            }

            if (!sideBySidePilotReady)
            {
                return "winui3-final-migration-audit-side-by-side-pilot-evidence-missing";
            }

            if (!implementationReviewReady)
            {
                return "winui3-final-migration-audit-production-cutover-implementation-review-missing";
            }

            if (!rollbackArchiveReady)
            {
                return "winui3-final-migration-audit-rollback-archive-missing";
            }

            if (!userAcceptanceReady)
            {
                return "winui3-final-migration-audit-user-acceptance-missing";
            }

            if (!reviewerSignOffRecorded)
            {
                return "winui3-final-migration-audit-reviewer-signoff-missing";
            }

            // Enabled production writes, real input or cutover command block the audit even when
            // all evidence is ready.
            if (!productionWritesDisabled)
            {
                return "winui3-final-migration-audit-production-writes-enabled";
            }

            if (!realInputDisabled)
            {
                return "winui3-final-migration-audit-real-input-enabled";
            }

            if (!productionCutoverCommandDisabled)
            {
                return "winui3-final-migration-audit-production-cutover-command-enabled";
            }

            // Empty rather than null. FromRequest tests it with IsNullOrWhiteSpace, and the
            // summary writes it as an empty StopReason= line.
            return string.Empty;
        }

        /// <summary>
        /// Builds the header followed by one Key=Value line per required key. Values from the
        /// result are sanitized so each stays on a single line. The fixed policy constants are
        /// written directly because they contain no line breaks or tabs. Booleans appear as
        /// lowercase true or false, and line order does not matter to ReadSummary, which keys by
        /// name.
        /// </summary>
        private static string[] BuildSummaryLines(WinUiMigrationFinalAuditResult result)
        {
            return new[]
            {
                SummaryHeader,
                "EvidenceId=" + result.EvidenceId,
                "Product=DradeRen.WinUI",
                "DisplayProduct=AGT",
                "ProductIdentifierBoundary=" + ProductIdentifierBoundary,
                "FinalAuditIdentityRequired=" + FinalAuditIdentityRequired,
                "FinalAuditFormalObjectivesRequired=" + FinalAuditFormalObjectivesRequired,
                "Gate8FormalCutoverRequired=" + Gate8FormalCutoverRequired,
                "Gate8FormalCutoverRequiredEvidenceCategories=" + Gate8FormalCutoverRequiredEvidenceCategories,
                "ReleaseTagHandoffGuardrail=" + ReleaseTagHandoffGuardrail,
                "Gate7PostCutoverRollbackReadinessRequiredRows=" + Gate7PostCutoverRollbackReadinessRequiredRows,
                "WinFormsBaselineProduct=" + WinFormsBaselineProduct,
                "WinFormsBaselineExecutable=" + WinFormsBaselineExecutable,
                "WinFormsBaselineBoundary=" + WinFormsBaselineBoundary,
                "RequiredWinFormsBaselineRollbackReviewTemplate=" + RequiredWinFormsBaselineRollbackReviewTemplate,
                "RequiredWinFormsBaselinePackageReview=" + RequiredWinFormsBaselinePackageReview,
                "RequiredWinFormsRollbackRetentionReview=" + RequiredWinFormsRollbackRetentionReview,
                "WinFormsSelfTargetCompatibilityBoundary=" + WinFormsSelfTargetCompatibilityBoundary,
                "WinFormsBuildCompatibilityDependency=" + WinFormsBuildCompatibilityDependency,
                "RuntimeLibraryEvidenceBoundary=" + Sanitize(result.RuntimeLibraryEvidenceBoundary),
                "FinalAuditArchiveIgnoresRuntimeLibraryArtifacts=" + FormatBoolean(result.FinalAuditArchiveIgnoresRuntimeLibraryArtifacts),
                "FinalAuditRuntimeLibraryEvidenceRejectedByPolicy=" + FormatBoolean(result.FinalAuditRuntimeLibraryEvidenceRejectedByPolicy),
                "FinalAuditRuntimeLibraryEvidenceRejection=" + Sanitize(result.FinalAuditRuntimeLibraryEvidenceRejection),
                "RuntimeLibraryFilesCreateFormalHandoff=" + FormatBoolean(result.RuntimeLibraryFilesCreateFormalHandoff),
                "FormalHandoffRejectedRuntimeLibraryEvidence=" + Sanitize(result.FormalHandoffRejectedRuntimeLibraryEvidence),
                "FinalAuditRejectedSubstitutes=" + Sanitize(result.FinalAuditRejectedSubstitutes),
                "FinalAuditReady=" + FormatBoolean(result.FinalAuditReady),
                "OperatorMachineEvidenceReady=" + FormatBoolean(result.OperatorMachineEvidenceReady),
                "ReleaseReadinessReviewReady=" + FormatBoolean(result.ReleaseReadinessReviewReady),
                "PostCutoverRollbackReadinessReady=" + FormatBoolean(result.PostCutoverRollbackReadinessReady),
                "Gate2OperatorEvidenceReady=" + FormatBoolean(result.Gate2OperatorEvidenceReady),
                "WinFormsLineRealComparisonReady=" + FormatBoolean(result.WinFormsLineRealComparisonReady),
                "Gate8FormalCutoverApprovalEvidenceReady=" + FormatBoolean(result.Gate8FormalCutoverApprovalEvidenceReady),
                "ReleaseReadinessHandoffReady=" + FormatBoolean(result.ReleaseReadinessHandoffReady),
                "WinFormsBaselineBuildPassed=" + FormatBoolean(result.WinFormsBaselineBuildPassed),
                "WinUiBuildPassed=" + FormatBoolean(result.WinUiBuildPassed),
                "CoreParityHarnessPassed=" + FormatBoolean(result.CoreParityHarnessPassed),
                "ReviewOnlyGuardrailsPassed=" + FormatBoolean(result.ReviewOnlyGuardrailsPassed),
                "BetaSmokePassed=" + FormatBoolean(result.BetaSmokePassed),
                "SideBySidePilotEvidenceReady=" + FormatBoolean(result.SideBySidePilotEvidenceReady),
                "ProductionCutoverImplementationReviewReady=" + FormatBoolean(result.ProductionCutoverImplementationReviewReady),
                "RollbackArchiveReady=" + FormatBoolean(result.RollbackArchiveReady),
                "UserProductionCutoverAcceptanceReady=" + FormatBoolean(result.UserProductionCutoverAcceptanceReady),
                "ReviewerSignOffRecorded=" + FormatBoolean(result.ReviewerSignOffRecorded),
                "ProductionWritesDisabled=" + FormatBoolean(result.ProductionWritesDisabled),
                "RealInputDisabled=" + FormatBoolean(result.RealInputDisabled),
                "ProductionCutoverCommandDisabled=" + FormatBoolean(result.ProductionCutoverCommandDisabled),
                "WinUiProductionCutoverCommandCanExecute=" + FormatBoolean(result.WinUiProductionCutoverCommandCanExecute),
                "WinUiProductionCutoverCommandMustRemainDisabled=" + FormatBoolean(result.WinUiProductionCutoverCommandMustRemainDisabled),
                "OperatorMachineEvidenceId=" + Sanitize(result.OperatorMachineEvidenceId),
                "ReleaseReadinessReviewEvidenceId=" + Sanitize(result.ReleaseReadinessReviewEvidenceId),
                "PostCutoverRollbackReadinessEvidenceId=" + Sanitize(result.PostCutoverRollbackReadinessEvidenceId),
                "SideBySidePilotEvidencePath=" + Sanitize(result.SideBySidePilotEvidencePath),
                "SideBySidePilotEvidenceId=" + Sanitize(result.SideBySidePilotEvidenceId),
                "ProductionCutoverImplementationReviewPath=" + Sanitize(result.ProductionCutoverImplementationReviewPath),
                "ProductionCutoverImplementationReviewEvidenceId=" + Sanitize(result.ProductionCutoverImplementationReviewEvidenceId),
                "RollbackArchivePath=" + Sanitize(result.RollbackArchivePath),
                "RollbackArchiveEvidenceId=" + Sanitize(result.RollbackArchiveEvidenceId),
                "UserAcceptancePath=" + Sanitize(result.UserAcceptancePath),
                "UserAcceptanceEvidenceId=" + Sanitize(result.UserAcceptanceEvidenceId),
                "ReviewerName=" + Sanitize(result.ReviewerName),
                "ReviewNote=" + Sanitize(result.ReviewNote),
                "Message=" + Sanitize(result.Message),
                "StopReason=" + Sanitize(result.StopReason)
            };
        }

        /// <summary>
        /// Header, column line, then the rows from WithReviewRows. Save passes only FromRequest
        /// results here, and those always have their rows filled.
        /// </summary>
        private static string[] BuildReviewLines(WinUiMigrationFinalAuditResult result)
        {
            var lines = new List<string>
            {
                ReviewHeader,
                ReviewColumns
            };

            lines.AddRange(result.ReviewRows);
            return lines.ToArray();
        }

        /// <summary>
        /// Builds the 36 review rows from a finished result and returns a copy of it carrying them,
        /// with keys and order matching RequiredReviewKeys. The boundary and requirement rows are
        /// always marked passed. The runtime-library rows pass whenever the result holds the
        /// constant texts and flags, which every FromRequest result does.
        /// </summary>
        private static WinUiMigrationFinalAuditResult WithReviewRows(WinUiMigrationFinalAuditResult result)
        {
            // When blocked, the first row's note quotes the stop reason, for example "Final
            // migration audit is blocked by winui3-final-migration-audit-beta-smoke-missing.".
            var reviewRows = new[]
            {
                BuildReviewRow(
                    "final-migration-audit",
                    result.FinalAuditReady,
                    true,
                    result.EvidenceId,
                    result.FinalAuditReady
                        ? "All final migration gates are ready."
                        : "Final migration audit is blocked by " + result.StopReason + "."),
                BuildReviewRow("product-display-name-boundary", true, true, string.Empty, "Product=DradeRen.WinUI remains internal; DisplayProduct=AGT is the formal product name."),
                BuildReviewRow("winforms-baseline-product", true, true, WinFormsBaselineProduct, "WinForms baseline product remains AGT."),
                BuildReviewRow("winforms-baseline-executable", true, true, WinFormsBaselineExecutable, "WinForms baseline executable remains AGT.exe."),
                BuildReviewRow("winforms-baseline-boundary", true, true, string.Empty, "WinForms AGT.exe remains the formal production baseline until cutover."),
                BuildReviewRow("winforms-baseline-rollback", result.FinalAuditReady, true, result.EvidenceId, WinFormsBaselineRollbackReviewNote),
                BuildReviewRow("winforms-self-target-compatibility-boundary", true, true, string.Empty, WinFormsSelfTargetCompatibilityBoundary),
                BuildReviewRow("winforms-build-compatibility-dependency", true, true, "System.Resources.Extensions", "WinForms AGT.exe build compatibility dependency is explicit."),
                BuildReviewRow("runtime-library-evidence-boundary", string.Equals(result.RuntimeLibraryEvidenceBoundary, RuntimeLibraryEvidenceBoundary, StringComparison.Ordinal), true, string.Empty, RuntimeLibraryEvidenceBoundary),
                BuildReviewRow("final-audit-runtime-library-evidence-rejection", result.FinalAuditArchiveIgnoresRuntimeLibraryArtifacts && result.FinalAuditRuntimeLibraryEvidenceRejectedByPolicy && string.Equals(result.FinalAuditRuntimeLibraryEvidenceRejection, FinalAuditRuntimeLibraryEvidenceRejection, StringComparison.Ordinal), true, string.Empty, FinalAuditRuntimeLibraryEvidenceRejection),
                BuildReviewRow("runtime-library-formal-handoff-boundary", !result.RuntimeLibraryFilesCreateFormalHandoff && string.Equals(result.FormalHandoffRejectedRuntimeLibraryEvidence, FormalHandoffRejectedRuntimeLibraryEvidence, StringComparison.Ordinal), true, string.Empty, FormalHandoffRejectedRuntimeLibraryEvidence),
                BuildReviewRow("final-audit-rejected-substitutes", string.Equals(result.FinalAuditRejectedSubstitutes, FinalAuditRejectedSubstitutes, StringComparison.Ordinal), true, string.Empty, FinalAuditRejectedSubstitutes),
                BuildReviewRow("operator-machine-evidence-ready", result.OperatorMachineEvidenceReady, true, result.OperatorMachineEvidenceId, "Real operator-machine evidence must include environment and WinForms LINE capture bundles."),
                BuildReviewRow("release-readiness-review-ready", result.ReleaseReadinessReviewReady, true, result.ReleaseReadinessReviewEvidenceId, "Release readiness review must be archived."),
                BuildReviewRow("post-cutover-rollback-readiness-ready", result.PostCutoverRollbackReadinessReady, true, result.PostCutoverRollbackReadinessEvidenceId, "Post-cutover rollback readiness must be archived."),
                BuildReviewRow("gate7-post-cutover-rollback-readiness-required-rows", result.PostCutoverRollbackReadinessReady, true, result.PostCutoverRollbackReadinessEvidenceId, "Gate 7 rollback readiness review must contain: " + Gate7PostCutoverRollbackReadinessRequiredRows),
                BuildReviewRow("gate2-operator-evidence-ready", result.Gate2OperatorEvidenceReady, true, result.OperatorMachineEvidenceId, "Gate 2 requires strict operator-machine evidence from the real environment."),
                BuildReviewRow("winforms-line-real-comparison-ready", result.WinFormsLineRealComparisonReady, true, result.SideBySidePilotEvidenceId, "WinForms AGT.exe LINE capture and WinUI comparison evidence must both be ready."),
                BuildReviewRow("gate8-formal-cutover-approval-evidence-ready", result.Gate8FormalCutoverApprovalEvidenceReady, true, result.ProductionCutoverImplementationReviewEvidenceId, "Final audit requires archived Gate 8 approval evidence coverage; the Gate 8 pipeline still owns formal approval."),
                BuildReviewRow("gate8-formal-cutover-required", true, true, result.ProductionCutoverImplementationReviewEvidenceId, "Gate 8 formal cutover requires: " + Gate8FormalCutoverRequired),
                BuildReviewRow("gate8-formal-cutover-required-evidence-categories", true, true, result.ProductionCutoverImplementationReviewEvidenceId, "Gate 8 required evidence categories: " + Gate8FormalCutoverRequiredEvidenceCategories),
                BuildReviewRow("release-readiness-handoff-ready", result.ReleaseReadinessHandoffReady, true, result.ReleaseReadinessReviewEvidenceId, "Release readiness handoff evidence must be archived; git tag remains enforced by mainline handoff readiness."),
                BuildReviewRow("release-tag-handoff-guardrail", true, true, string.Empty, ReleaseTagHandoffGuardrail),
                BuildReviewRow("winforms-baseline-build-passed", result.WinFormsBaselineBuildPassed, true, string.Empty, "Committed WinForms baseline must still build."),
                BuildReviewRow("winui-build-passed", result.WinUiBuildPassed, true, string.Empty, "WinUI 3 app must build."),
                BuildReviewRow("core-parity-harness-passed", result.CoreParityHarnessPassed, true, string.Empty, "Core parity harness must pass."),
                BuildReviewRow("review-only-guardrails-passed", result.ReviewOnlyGuardrailsPassed, true, string.Empty, "Review-only guardrails must pass."),
                BuildReviewRow("beta-smoke-passed", result.BetaSmokePassed, true, string.Empty, "WinUI beta smoke must pass."),
                BuildReviewRow("side-by-side-pilot-evidence-ready", result.SideBySidePilotEvidenceReady, true, result.SideBySidePilotEvidenceId, "Side-by-side WinForms/WinUI pilot evidence must be reviewed."),
                BuildReviewRow("production-cutover-implementation-review-ready", result.ProductionCutoverImplementationReviewReady, true, result.ProductionCutoverImplementationReviewEvidenceId, "Guarded production cutover implementation review must be archived."),
                BuildReviewRow("rollback-archive-ready", result.RollbackArchiveReady, true, result.RollbackArchiveEvidenceId, "Rollback archive, fallback artifacts, and fallback retention plan must be verified."),
                BuildReviewRow("user-production-cutover-acceptance-ready", result.UserProductionCutoverAcceptanceReady, true, result.UserAcceptanceEvidenceId, "User acceptance is required before a separate cutover action."),
                BuildReviewRow("reviewer-signoff-recorded", result.ReviewerSignOffRecorded, true, string.Empty, "Final reviewer sign-off must be recorded."),
                BuildReviewRow("production-writes-disabled", result.ProductionWritesDisabled, true, string.Empty, "Production writes must stay disabled during final audit."),
                BuildReviewRow("real-input-disabled", result.RealInputDisabled, true, string.Empty, "WinUI real input must stay disabled during final audit."),
                BuildReviewRow("production-cutover-command-disabled", result.ProductionCutoverCommandDisabled
                    && !result.WinUiProductionCutoverCommandCanExecute
                    && result.WinUiProductionCutoverCommandMustRemainDisabled, true, string.Empty, "Production cutover command must remain disabled by the audit.")
            };

            // Every field is copied unchanged except the review rows, which replace the null rows
            // set in FromRequest. The argument order must stay aligned with the result
            // constructor.
            return new WinUiMigrationFinalAuditResult(
                result.IsSuccess,
                result.CreatedDirectory,
                result.DirectoryPath,
                result.SummaryPath,
                result.ReviewPath,
                result.BytesWritten,
                result.FinalAuditReady,
                result.OperatorMachineEvidenceReady,
                result.ReleaseReadinessReviewReady,
                result.PostCutoverRollbackReadinessReady,
                result.Gate2OperatorEvidenceReady,
                result.WinFormsLineRealComparisonReady,
                result.Gate8FormalCutoverApprovalEvidenceReady,
                result.ReleaseReadinessHandoffReady,
                result.WinFormsBaselineBuildPassed,
                result.WinUiBuildPassed,
                result.CoreParityHarnessPassed,
                result.ReviewOnlyGuardrailsPassed,
                result.BetaSmokePassed,
                result.SideBySidePilotEvidenceReady,
                result.ProductionCutoverImplementationReviewReady,
                result.RollbackArchiveReady,
                result.UserProductionCutoverAcceptanceReady,
                result.ReviewerSignOffRecorded,
                result.ProductionWritesDisabled,
                result.RealInputDisabled,
                result.ProductionCutoverCommandDisabled,
                result.WinUiProductionCutoverCommandCanExecute,
                result.WinUiProductionCutoverCommandMustRemainDisabled,
                result.OperatorMachineEvidenceId,
                result.ReleaseReadinessReviewEvidenceId,
                result.PostCutoverRollbackReadinessEvidenceId,
                result.SideBySidePilotEvidencePath,
                result.SideBySidePilotEvidenceId,
                result.ProductionCutoverImplementationReviewPath,
                result.ProductionCutoverImplementationReviewEvidenceId,
                result.RollbackArchivePath,
                result.RollbackArchiveEvidenceId,
                result.UserAcceptancePath,
                result.UserAcceptanceEvidenceId,
                result.EvidenceId,
                result.ReviewerName,
                result.ReviewNote,
                result.Message,
                result.StopReason,
                reviewRows,
                result.FinalAuditArchiveIgnoresRuntimeLibraryArtifacts,
                result.FinalAuditRuntimeLibraryEvidenceRejectedByPolicy,
                result.FinalAuditRuntimeLibraryEvidenceRejection,
                result.RuntimeLibraryEvidenceBoundary,
                result.RuntimeLibraryFilesCreateFormalHandoff,
                result.FormalHandoffRejectedRuntimeLibraryEvidence,
                result.FinalAuditRejectedSubstitutes);
        }

        /// <summary>
        /// Turns parsed summary values into a result and checks that they were not altered. All
        /// required keys must be present, the fixed policy values must equal the constants exactly,
        /// and the stored evidence ID must equal one recomputed from the values. On any failure
        /// result stays null, and message and stopReason describe the first problem found.
        /// </summary>
        private static bool TryBuildResult(
            IReadOnlyDictionary<string, string> values,
            string directoryPath,
            string summaryPath,
            string reviewPath,
            long bytesWritten,
            IReadOnlyList<string> reviewRows,
            out WinUiMigrationFinalAuditResult result,
            out string message,
            out string stopReason)
        {
            result = null;
            message = string.Empty;
            stopReason = string.Empty;

            // Runs first because every later step reads values by indexer, which throws on a
            // missing key. For example, a summary without a ReviewNote line stops here and names
            // that key in the message.
            foreach (var key in RequiredSummaryKeys)
            {
                if (!values.ContainsKey(key))
                {
                    message = "WinUI 3 final migration audit summary is missing key: " + key + ".";
                    stopReason = "winui3-final-migration-audit-summary-key-missing";
                    return false;
                }
            }

            // The || chain stops at the first mismatch and leaves that call's message and stop
            // reason in the out parameters. The three policy booleans are compared with lowercase
            // text, so a file holding True fails here even though ParseBoolean would accept it.
            if (!TryRequireSummaryValue(values, "Product", Product, out message, out stopReason, "winui3-final-migration-audit-product-invalid") ||
                !TryRequireSummaryValue(values, "DisplayProduct", DisplayProduct, out message, out stopReason, "winui3-final-migration-audit-display-product-invalid") ||
                !TryRequireSummaryValue(values, "ProductIdentifierBoundary", ProductIdentifierBoundary, out message, out stopReason, "winui3-final-migration-audit-product-identifier-boundary-invalid") ||
                !TryRequireSummaryValue(values, "FinalAuditIdentityRequired", FinalAuditIdentityRequired, out message, out stopReason, "winui3-final-migration-audit-final-audit-identity-required-invalid") ||
                !TryRequireSummaryValue(values, "FinalAuditFormalObjectivesRequired", FinalAuditFormalObjectivesRequired, out message, out stopReason, "winui3-final-migration-audit-formal-objectives-required-invalid") ||
                !TryRequireSummaryValue(values, "Gate8FormalCutoverRequired", Gate8FormalCutoverRequired, out message, out stopReason, "winui3-final-migration-audit-gate8-formal-cutover-required-invalid") ||
                !TryRequireSummaryValue(values, "Gate8FormalCutoverRequiredEvidenceCategories", Gate8FormalCutoverRequiredEvidenceCategories, out message, out stopReason, "winui3-final-migration-audit-gate8-formal-cutover-required-evidence-categories-invalid") ||
                !TryRequireSummaryValue(values, "ReleaseTagHandoffGuardrail", ReleaseTagHandoffGuardrail, out message, out stopReason, "winui3-final-migration-audit-release-tag-handoff-guardrail-invalid") ||
                !TryRequireSummaryValue(values, "Gate7PostCutoverRollbackReadinessRequiredRows", Gate7PostCutoverRollbackReadinessRequiredRows, out message, out stopReason, "winui3-final-migration-audit-gate7-post-cutover-rollback-readiness-required-rows-invalid") ||
                !TryRequireSummaryValue(values, "WinFormsBaselineProduct", WinFormsBaselineProduct, out message, out stopReason, "winui3-final-migration-audit-winforms-baseline-product-invalid") ||
                !TryRequireSummaryValue(values, "WinFormsBaselineExecutable", WinFormsBaselineExecutable, out message, out stopReason, "winui3-final-migration-audit-winforms-baseline-executable-invalid") ||
                !TryRequireSummaryValue(values, "WinFormsBaselineBoundary", WinFormsBaselineBoundary, out message, out stopReason, "winui3-final-migration-audit-winforms-baseline-boundary-invalid") ||
                !TryRequireSummaryValue(values, "RequiredWinFormsBaselineRollbackReviewTemplate", RequiredWinFormsBaselineRollbackReviewTemplate, out message, out stopReason, "winui3-final-migration-audit-winforms-baseline-rollback-review-template-invalid") ||
                !TryRequireSummaryValue(values, "RequiredWinFormsBaselinePackageReview", RequiredWinFormsBaselinePackageReview, out message, out stopReason, "winui3-final-migration-audit-winforms-baseline-package-review-invalid") ||
                !TryRequireSummaryValue(values, "RequiredWinFormsRollbackRetentionReview", RequiredWinFormsRollbackRetentionReview, out message, out stopReason, "winui3-final-migration-audit-winforms-rollback-retention-review-invalid") ||
                !TryRequireSummaryValue(values, "WinFormsSelfTargetCompatibilityBoundary", WinFormsSelfTargetCompatibilityBoundary, out message, out stopReason, "winui3-final-migration-audit-winforms-self-target-compatibility-boundary-invalid") ||
                !TryRequireSummaryValue(values, "WinFormsBuildCompatibilityDependency", WinFormsBuildCompatibilityDependency, out message, out stopReason, "winui3-final-migration-audit-winforms-build-compatibility-dependency-invalid") ||
                !TryRequireSummaryValue(values, "RuntimeLibraryEvidenceBoundary", RuntimeLibraryEvidenceBoundary, out message, out stopReason, "winui3-final-migration-audit-runtime-library-evidence-boundary-invalid") ||
                !TryRequireSummaryValue(values, "FinalAuditArchiveIgnoresRuntimeLibraryArtifacts", FormatBoolean(true), out message, out stopReason, "winui3-final-migration-audit-runtime-library-archive-ignore-policy-invalid") ||
                !TryRequireSummaryValue(values, "FinalAuditRuntimeLibraryEvidenceRejectedByPolicy", FormatBoolean(true), out message, out stopReason, "winui3-final-migration-audit-runtime-library-rejected-policy-invalid") ||
                !TryRequireSummaryValue(values, "FinalAuditRuntimeLibraryEvidenceRejection", FinalAuditRuntimeLibraryEvidenceRejection, out message, out stopReason, "winui3-final-migration-audit-runtime-library-rejection-invalid") ||
                !TryRequireSummaryValue(values, "RuntimeLibraryFilesCreateFormalHandoff", FormatBoolean(false), out message, out stopReason, "winui3-final-migration-audit-runtime-library-formal-handoff-invalid") ||
                !TryRequireSummaryValue(values, "FormalHandoffRejectedRuntimeLibraryEvidence", FormalHandoffRejectedRuntimeLibraryEvidence, out message, out stopReason, "winui3-final-migration-audit-runtime-library-formal-handoff-rejection-invalid") ||
                !TryRequireSummaryValue(values, "FinalAuditRejectedSubstitutes", FinalAuditRejectedSubstitutes, out message, out stopReason, "winui3-final-migration-audit-rejected-substitutes-invalid"))
            {
                // message and stopReason already hold the values from the failing check.
                return false;
            }

            // Built before the ID check so the recomputation hashes the parsed booleans and
            // strings in the same types FromRequest used. Review rows come from the review file
            // unchanged. Every loaded result has IsSuccess true and CreatedDirectory false.
            result = new WinUiMigrationFinalAuditResult(
                true,
                false,
                directoryPath,
                summaryPath,
                reviewPath,
                bytesWritten,
                ParseBoolean(values["FinalAuditReady"]),
                ParseBoolean(values["OperatorMachineEvidenceReady"]),
                ParseBoolean(values["ReleaseReadinessReviewReady"]),
                ParseBoolean(values["PostCutoverRollbackReadinessReady"]),
                ParseBoolean(values["Gate2OperatorEvidenceReady"]),
                ParseBoolean(values["WinFormsLineRealComparisonReady"]),
                ParseBoolean(values["Gate8FormalCutoverApprovalEvidenceReady"]),
                ParseBoolean(values["ReleaseReadinessHandoffReady"]),
                ParseBoolean(values["WinFormsBaselineBuildPassed"]),
                ParseBoolean(values["WinUiBuildPassed"]),
                ParseBoolean(values["CoreParityHarnessPassed"]),
                ParseBoolean(values["ReviewOnlyGuardrailsPassed"]),
                ParseBoolean(values["BetaSmokePassed"]),
                ParseBoolean(values["SideBySidePilotEvidenceReady"]),
                ParseBoolean(values["ProductionCutoverImplementationReviewReady"]),
                ParseBoolean(values["RollbackArchiveReady"]),
                ParseBoolean(values["UserProductionCutoverAcceptanceReady"]),
                ParseBoolean(values["ReviewerSignOffRecorded"]),
                ParseBoolean(values["ProductionWritesDisabled"]),
                ParseBoolean(values["RealInputDisabled"]),
                ParseBoolean(values["ProductionCutoverCommandDisabled"]),
                ParseBoolean(values["WinUiProductionCutoverCommandCanExecute"]),
                ParseBoolean(values["WinUiProductionCutoverCommandMustRemainDisabled"]),
                values["OperatorMachineEvidenceId"],
                values["ReleaseReadinessReviewEvidenceId"],
                values["PostCutoverRollbackReadinessEvidenceId"],
                values["SideBySidePilotEvidencePath"],
                values["SideBySidePilotEvidenceId"],
                values["ProductionCutoverImplementationReviewPath"],
                values["ProductionCutoverImplementationReviewEvidenceId"],
                values["RollbackArchivePath"],
                values["RollbackArchiveEvidenceId"],
                values["UserAcceptancePath"],
                values["UserAcceptanceEvidenceId"],
                values["EvidenceId"],
                values["ReviewerName"],
                values["ReviewNote"],
                values["Message"],
                values["StopReason"],
                reviewRows,
                ParseBoolean(values["FinalAuditArchiveIgnoresRuntimeLibraryArtifacts"]),
                ParseBoolean(values["FinalAuditRuntimeLibraryEvidenceRejectedByPolicy"]),
                values["FinalAuditRuntimeLibraryEvidenceRejection"],
                values["RuntimeLibraryEvidenceBoundary"],
                ParseBoolean(values["RuntimeLibraryFilesCreateFormalHandoff"]),
                values["FormalHandoffRejectedRuntimeLibraryEvidence"],
                values["FinalAuditRejectedSubstitutes"]);

            // Recomputed from the loaded values in the same order as FromRequest. Flags are
            // re-parsed, so an unparsable flag becomes false and no longer matches if it was
            // hashed as true. Editing a hashed value, such as changing FinalAuditReady from false
            // to true, changes the expected ID and fails the load. Message is not hashed and is
            // taken as read.
            var expectedEvidenceId = CreateEvidenceId(
                values["Product"],
                values["DisplayProduct"],
                values["ProductIdentifierBoundary"],
                values["FinalAuditIdentityRequired"],
                values["FinalAuditFormalObjectivesRequired"],
                values["Gate8FormalCutoverRequired"],
                values["Gate8FormalCutoverRequiredEvidenceCategories"],
                values["ReleaseTagHandoffGuardrail"],
                values["Gate7PostCutoverRollbackReadinessRequiredRows"],
                values["WinFormsBaselineProduct"],
                values["WinFormsBaselineExecutable"],
                values["WinFormsBaselineBoundary"],
                values["RequiredWinFormsBaselineRollbackReviewTemplate"],
                values["RequiredWinFormsBaselinePackageReview"],
                values["RequiredWinFormsRollbackRetentionReview"],
                values["WinFormsSelfTargetCompatibilityBoundary"],
                values["WinFormsBuildCompatibilityDependency"],
                values["RuntimeLibraryEvidenceBoundary"],
                result.FinalAuditArchiveIgnoresRuntimeLibraryArtifacts,
                result.FinalAuditRuntimeLibraryEvidenceRejectedByPolicy,
                result.FinalAuditRuntimeLibraryEvidenceRejection,
                result.RuntimeLibraryFilesCreateFormalHandoff,
                result.FormalHandoffRejectedRuntimeLibraryEvidence,
                result.FinalAuditRejectedSubstitutes,
                result.FinalAuditReady,
                result.OperatorMachineEvidenceReady,
                result.ReleaseReadinessReviewReady,
                result.PostCutoverRollbackReadinessReady,
                result.Gate2OperatorEvidenceReady,
                result.WinFormsLineRealComparisonReady,
                result.Gate8FormalCutoverApprovalEvidenceReady,
                result.ReleaseReadinessHandoffReady,
                result.WinFormsBaselineBuildPassed,
                result.WinUiBuildPassed,
                result.CoreParityHarnessPassed,
                result.ReviewOnlyGuardrailsPassed,
                result.BetaSmokePassed,
                result.SideBySidePilotEvidenceReady,
                result.ProductionCutoverImplementationReviewReady,
                result.RollbackArchiveReady,
                result.UserProductionCutoverAcceptanceReady,
                result.ReviewerSignOffRecorded,
                result.ProductionWritesDisabled,
                result.RealInputDisabled,
                result.ProductionCutoverCommandDisabled,
                result.OperatorMachineEvidenceId,
                result.ReleaseReadinessReviewEvidenceId,
                result.PostCutoverRollbackReadinessEvidenceId,
                result.SideBySidePilotEvidencePath,
                result.SideBySidePilotEvidenceId,
                result.ProductionCutoverImplementationReviewPath,
                result.ProductionCutoverImplementationReviewEvidenceId,
                result.RollbackArchivePath,
                result.RollbackArchiveEvidenceId,
                result.UserAcceptancePath,
                result.UserAcceptanceEvidenceId,
                result.ReviewerName,
                result.ReviewNote,
                result.StopReason);

            // Ordinal comparison, so the stored ID must match character for character, including
            // the lowercase hex digits.
            if (!string.Equals(result.EvidenceId, expectedEvidenceId, StringComparison.Ordinal))
            {
                result = null;
                message = "WinUI 3 final migration audit evidence ID does not match summary contents.";
                stopReason = "winui3-final-migration-audit-evidence-id-mismatch";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares one summary value ordinally; the caller guarantees the key exists. On success
        /// the out values are cleared, so a passing call in the chain leaves no stale message.
        /// </summary>
        private static bool TryRequireSummaryValue(
            IReadOnlyDictionary<string, string> values,
            string key,
            string expectedValue,
            out string message,
            out string stopReason,
            string invalidStopReason)
        {
            if (string.Equals(values[key], expectedValue, StringComparison.Ordinal))
            {
                message = string.Empty;
                stopReason = string.Empty;
                return true;
            }

            message = "WinUI 3 final migration audit summary has an invalid value for " + key + ".";
            stopReason = invalidStopReason;
            return false;
        }

        /// <summary>
        /// Reads the whole summary as UTF-8 and maps every line after the header to a key and
        /// value.
        /// </summary>
        private static SummaryReadResult ReadSummary(string summaryPath)
        {
            var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
            // An empty file and a wrong first line produce the same header failure.
            if (lines.Length == 0 || !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
            {
                return SummaryReadResult.Failure(
                    "WinUI 3 final migration audit summary header is invalid.",
                    "winui3-final-migration-audit-summary-header-invalid");
            }

            // Keys are ordinal, so a line written as product=... does not satisfy the Product
            // requirement.
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            for (var index = 1; index < lines.Length; index += 1)
            {
                var line = lines[index];
                var separatorIndex = line.IndexOf('=');
                // Lines with no '=' or starting with '=' are skipped silently, so blank lines are
                // allowed; TryBuildResult catches any key this leaves missing.
                if (separatorIndex <= 0)
                {
                    continue;
                }

                // Splits at the first '=' only, so values may themselves contain '='. A repeated
                // key keeps its last value, and neither keys nor values are trimmed; for example,
                // "Key=" yields an empty value.
                values[line.Substring(0, separatorIndex)] = line.Substring(separatorIndex + 1);
            }

            return SummaryReadResult.Success(values);
        }

        /// <summary>
        /// Validates the two header lines and checks that every required key appears as the first
        /// column of some row, then returns all following lines as they are.
        /// </summary>
        private static ReviewReadResult ReadReview(string reviewPath)
        {
            var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);
            // Both fixed lines must be present and exact, so a file holding only the header fails.
            if (lines.Length < 2
                || !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal)
                || !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
            {
                return ReviewReadResult.Failure(
                    "WinUI 3 final migration audit review header is invalid.",
                    "winui3-final-migration-audit-review-header-invalid");
            }

            // All remaining lines are kept, including blank, extra or repeated rows. Column counts
            // and Passed values are not checked.
            var rows = lines.Skip(2).ToArray();
            var keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (var row in rows)
            {
                // The first column is taken untrimmed, unlike in HasRequiredReviewRows, so a key
                // with leading spaces counts as missing.
                var columns = row.Split('\t');
                if (columns.Length == 0)
                {
                    continue;
                }

                keys.Add(columns[0]);
            }

            // Reports the first missing key in RequiredReviewKeys order.
            foreach (var key in RequiredReviewKeys)
            {
                if (!keys.Contains(key))
                {
                    return ReviewReadResult.Failure(
                        "WinUI 3 final migration audit review is missing key: " + key + ".",
                        "winui3-final-migration-audit-review-key-missing");
                }
            }

            return ReviewReadResult.Success(rows);
        }

        /// <summary>
        /// Result for every early exit: IsSuccess, CreatedDirectory and all readiness flags are
        /// false, bytes are zero and IDs are empty. The three disabled-state flags are true, and
        /// the cutover command cannot execute and must remain disabled. The runtime-library
        /// booleans keep their policy values, while the runtime-library texts and review rows are
        /// null.
        /// </summary>
        private static WinUiMigrationFinalAuditResult Failure(
            string directoryPath,
            string summaryPath,
            string reviewPath,
            string message,
            string stopReason)
        {
            return new WinUiMigrationFinalAuditResult(
                false,
                false,
                directoryPath,
                summaryPath,
                reviewPath,
                0L,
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
                null,
                true,
                true,
                null,
                null,
                false,
                null,
                null);
        }

        /// <summary>
        /// Both parts must be non-blank, so a path without an ID, or an ID without a path, does not
        /// count. Neither is checked on disk.
        /// </summary>
        private static bool HasEvidenceReference(string path, string evidenceId)
        {
            return !string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(evidenceId);
        }

        /// <summary>
        /// Takes the key of each row, meaning the trimmed text before the first tab or the whole
        /// row if it has no tab, and requires every required key among them. Extra rows, duplicates
        /// and row order make no difference.
        /// </summary>
        private static bool HasRequiredReviewRows(IReadOnlyList<string> reviewRows, IReadOnlyList<string> requiredKeys)
        {
            // An empty row list fails at once, whatever the required keys are.
            if (reviewRows.Count == 0)
            {
                return false;
            }

            var keys = new HashSet<string>(StringComparer.Ordinal);
            foreach (var row in reviewRows)
            {
                // For example, " rollback-command-reviewed \ttrue" yields the key
                // rollback-command-reviewed after Trim.
                var separatorIndex = row.IndexOf('\t');
                var key = separatorIndex >= 0 ? row.Substring(0, separatorIndex) : row;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    keys.Add(key.Trim());
                }
            }

            // Ordinal, so keys are case-sensitive.
            foreach (var requiredKey in requiredKeys)
            {
                if (!keys.Contains(requiredKey))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blank IDs are dropped before joining and each kept ID is sanitized; when every ID is
        /// blank the result is an empty string.
        /// </summary>
        private static string CombineEvidenceIds(params string[] evidenceIds)
        {
            return string.Join("+", evidenceIds.Where(id => !string.IsNullOrWhiteSpace(id)).Select(Sanitize));
        }

        /// <summary>
        /// Joins each value's ToString with '|' (null becomes empty text), hashes the UTF-8 bytes
        /// with SHA-256 and keeps the first 8 digest bytes as hex. Bools contribute True or False,
        /// so changing any value or the argument order changes the ID.
        /// </summary>
        private static string CreateEvidenceId(params object[] values)
        {
            var payload = string.Join("|", values.Select(value => value?.ToString() ?? string.Empty));
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(payload));
                // Keeps 16 of the 64 hex characters, so an ID is the prefix followed by exactly 16
                // lowercase hex digits.
                return EvidenceIdPrefix + ToLowerHexString(bytes).Substring(0, 16);
            }
        }

        /// <summary>
        /// Two zero-padded lowercase hex digits per byte; for example, byte 10 becomes 0a and 255
        /// becomes ff.
        /// </summary>
        private static string ToLowerHexString(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var value in bytes)
            {
                builder.Append(value.ToString("x2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Produces one tab-separated line in ReviewColumns order: key, passed, required, evidence
        /// ID, note. Sanitizing the text fields keeps an embedded tab or newline from adding
        /// columns or lines.
        /// </summary>
        private static string BuildReviewRow(
            string key,
            bool passed,
            bool required,
            string evidenceId,
            string note)
        {
            return string.Join(
                "\t",
                Sanitize(key),
                FormatBoolean(passed),
                FormatBoolean(required),
                Sanitize(evidenceId),
                Sanitize(note));
        }

        /// <summary>
        /// Lowercase, unlike bool.ToString, which gives True and False. Both files use this form,
        /// and the policy checks on load compare against it.
        /// </summary>
        private static string FormatBoolean(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// bool.TryParse ignores case and surrounding whitespace, so True and " true " read as
        /// true. Null, empty or any other text reads as false rather than failing.
        /// </summary>
        private static bool ParseBoolean(string value)
        {
            return bool.TryParse(value, out var result) && result;
        }

        /// <summary>
        /// Maps null to empty, turns each carriage return, line feed and tab into a space, then
        /// trims; for example, " a\tb\r\n" becomes "a b". Applying it again changes nothing, so
        /// values read back from the summary stay the same when sanitized again.
        /// </summary>
        private static string Sanitize(string value)
        {
            return (value ?? string.Empty)
                .Replace('\r', ' ')
                .Replace('\n', ' ')
                .Replace('\t', ' ')
                .Trim();
        }

        /// <summary>
        /// Sums the lengths of the listed files that exist; a missing path adds zero instead of
        /// throwing.
        /// </summary>
        private static long GetTotalBytes(params string[] paths)
        {
            var totalBytes = 0L;
            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    totalBytes += new FileInfo(path).Length;
                }
            }

            return totalBytes;
        }

        /// <summary>
        /// Outcome of ReadSummary. On failure Values is an empty dictionary rather than null.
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

            public static SummaryReadResult Failure(string message, string stopReason)
            {
                return new SummaryReadResult(
                    false,
                    new Dictionary<string, string>(),
                    message,
                    stopReason);
            }
        }

        /// <summary>
        /// Outcome of ReadReview. On failure Rows is an empty array rather than null.
        /// </summary>
        private sealed class ReviewReadResult
        {
            private ReviewReadResult(
                bool isSuccess,
                IReadOnlyList<string> rows,
                string message,
                string stopReason)
            {
                IsSuccess = isSuccess;
                Rows = rows;
                Message = message;
                StopReason = stopReason;
            }

            public bool IsSuccess { get; }

            public IReadOnlyList<string> Rows { get; }

            public string Message { get; }

            public string StopReason { get; }

            public static ReviewReadResult Success(IReadOnlyList<string> rows)
            {
                return new ReviewReadResult(true, rows, string.Empty, string.Empty);
            }

            public static ReviewReadResult Failure(string message, string stopReason)
            {
                return new ReviewReadResult(false, Array.Empty<string>(), message, stopReason);
            }
        }
    }
}

/*
 * Reads a key/value readiness summary, separated by tab or equals sign, and turns it into a
 * WinUiMigrationMainlineReadinessStatus that says whether a formal handoff may be requested.
 * GetDefaultSummaryPath and BuildDefaultStatus find the summary by walking up from the current or
 * base directory to the folder that holds the readiness script, then pass the path to BuildStatus.
 * BuildStatus checks the path, the file and the read in turn. It then parses the lines with
 * ParseSummary, requires a set of boolean keys and compares three boundary texts exactly. Finally
 * it picks one of several blocked outcomes or the ready one. Caught path and read errors, and
 * missing or changed keys, end in a blocked status with a stop reason rather than an exception,
 * and BuildBlockedStatus supplies the all-blocked defaults for those early exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DradeRen.Core.Migration;

/// <summary>
/// Has no instance fields: every member works only from its arguments, the file system and the
/// constants below, so one instance can serve any number of calls.
/// </summary>
public sealed class WinUiMigrationMainlineReadinessStatusService : IWinUiMigrationMainlineReadinessStatusService
{
    /// <summary>
    /// Stop reasons placed in the returned status, one per kind of outcome. The path-missing,
    /// invalid-path, file-missing and read-failed outcomes arise before anything is parsed, so
    /// their statuses carry evidenceLoaded false.
    /// </summary>
    private const string SummaryPathMissingStopReason = "winui3-mainline-readiness-status-summary-path-missing";
    private const string SummaryFileMissingStopReason = "winui3-mainline-readiness-status-summary-file-missing";
    private const string SummaryInvalidStopReason = "winui3-mainline-readiness-status-summary-invalid";
    private const string SummaryReadFailedStopReason = "winui3-mainline-readiness-status-read-failed";
    private const string BoundaryOpenStopReason = "winui3-mainline-readiness-status-boundary-open";
    private const string FormalEvidenceBoundaryInvalidStopReason = "winui3-mainline-readiness-status-formal-evidence-boundary-invalid";
    private const string BlockedStopReason = "winui3-mainline-readiness-status-blocked";
    /// <summary>
    /// Summary keys for the formal evidence boundary. The three text keys must match fixed text
    /// exactly, and the two flag keys must be present and false, for BuildStatus to pass the
    /// boundary check.
    /// </summary>
    private const string FinalAuditRejectedSubstitutesKey = "FinalAuditRejectedSubstitutes";
    private const string FormalBlockerRejectedSubstituteClassesKey = "FormalBlockerRejectedSubstituteClasses";
    private const string RuntimeLibraryEvidenceBoundaryKey = "RuntimeLibraryEvidenceBoundary";
    private const string RuntimeLibraryFilesCreateFormalHandoffKey = "RuntimeLibraryFilesCreateFormalHandoff";
    private const string FormalBlockerReceiptCreatesEvidenceKey = "FormalBlockerReceiptCreatesEvidence";
    /// <summary>
    /// Expected value of the FormalBlockerRejectedSubstituteClasses row. It is compared ordinally
    /// after trimming, so any change in wording, case, punctuation or item order fails the boundary
    /// check.
    /// </summary>
    private const string FormalBlockerRejectedSubstituteClassesText = "Local diagnostics; README-only output or archive folders; preparation packages; review-only bundles; source snapshots; hashes; runtime/library .dll files; WinUI-only captures without WinForms AGT.exe screenshots/captures/timestamps; unsigned notes; parser self-test output; templates; drafts; unapproved tags; -AllowBlocked diagnostic runs; allowblocked evidence ID variants.";
    /// <summary>
    /// Together these give the default summary location
    /// dist/winui3-mainline-readiness/winui3_mainline_readiness_summary.tsv under the repository
    /// root.
    /// </summary>
    private const string ReadinessDirectoryName = "winui3-mainline-readiness";
    private const string ReadinessSummaryFileName = "winui3_mainline_readiness_summary.tsv";
    /// <summary>
    /// A directory counts as the repository root when it directly holds a file of this name;
    /// FindRepositoryRoot stops at the first such directory going upward.
    /// </summary>
    private const string MainlineReadinessScriptFileName = "Invoke-WinUIMainlineReadiness.ps1";

    /// <summary>
    /// Builds the default summary path without checking that it exists. A null or blank argument
    /// falls back to ResolveRepositoryRoot; otherwise the trimmed argument is made absolute, so a
    /// relative root resolves against the current directory. Example: " C:\repo " gives
    /// C:\repo\dist\winui3-mainline-readiness\winui3_mainline_readiness_summary.tsv.
    /// Path.GetFullPath can throw for a malformed root, which BuildDefaultStatus catches.
    /// </summary>
    public string GetDefaultSummaryPath(string? repositoryRootPath = null)
    {
        var repositoryRoot = string.IsNullOrWhiteSpace(repositoryRootPath)
            ? ResolveRepositoryRoot()
            : Path.GetFullPath(repositoryRootPath.Trim());

        return Path.Combine(
            repositoryRoot,
            "dist",
            ReadinessDirectoryName,
            ReadinessSummaryFileName);
    }

    /// <summary>
    /// Resolves the default path, then leaves every further check to BuildStatus. Only
    /// ArgumentException and NotSupportedException from the path step become a blocked status;
    /// other exceptions propagate.
    /// </summary>
    public WinUiMigrationMainlineReadinessStatus BuildDefaultStatus(string? repositoryRootPath = null)
    {
        string summaryPath;
        try
        {
            summaryPath = GetDefaultSummaryPath(repositoryRootPath);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException)
        {
            // No full path could be formed, so the status reports the trimmed text the caller
            // gave, or an empty string for null. evidenceLoaded stays false because nothing was
            // read.
            return BuildBlockedStatus(
                repositoryRootPath?.Trim() ?? string.Empty,
                evidenceLoaded: false,
                SummaryInvalidStopReason,
                "Mainline readiness summary default path is invalid; formal handoff remains blocked.");
        }

        return BuildStatus(summaryPath);
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure returns. The order is: blank path,
    /// malformed path, missing file, read error, missing required booleans, missing boundary flags,
    /// changed boundary, open production boundary, and finally the status's own
    /// CanRequestFormalHandoff. Only the first four report evidenceLoaded false; from the
    /// required-boolean check on, the file has been read.
    /// </summary>
    public WinUiMigrationMainlineReadinessStatus BuildStatus(string? summaryPath = null)
    {
        // Null, empty or whitespace-only paths stop here, with an empty summary path in the
        // status.
        if (string.IsNullOrWhiteSpace(summaryPath))
        {
            return BuildBlockedStatus(
                string.Empty,
                evidenceLoaded: false,
                SummaryPathMissingStopReason,
                "Mainline readiness summary path is missing; formal handoff remains blocked.");
        }

        string fullPath;
        try
        {
            // Trimming before GetFullPath keeps surrounding spaces in a configured path from
            // breaking the lookup; relative paths resolve against the current directory.
            fullPath = Path.GetFullPath(summaryPath.Trim());
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException)
        {
            return BuildBlockedStatus(
                summaryPath.Trim(),
                evidenceLoaded: false,
                SummaryInvalidStopReason,
                "Mainline readiness summary path is invalid; formal handoff remains blocked.");
        }

        // File.Exists also returns false for a directory path or a file the caller cannot access,
        // so both cases end here as file-missing rather than read-failed.
        if (!File.Exists(fullPath))
        {
            return BuildBlockedStatus(
                fullPath,
                evidenceLoaded: false,
                SummaryFileMissingStopReason,
                "Mainline readiness summary file is missing; formal handoff remains blocked.");
        }

        string[] lines;
        try
        {
            // UTF-8 is the fallback encoding; a byte order mark in the file still decides the
            // encoding.
            lines = File.ReadAllLines(fullPath, Encoding.UTF8);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Only these four exception types become a read-failed status; any other exception
            // propagates to the caller.
            return BuildBlockedStatus(
                fullPath,
                evidenceLoaded: false,
                SummaryReadFailedStopReason,
                "Mainline readiness summary could not be read; formal handoff remains blocked.");
        }

        // ParseSummary keys are case-insensitive, so gate2ready and Gate2Ready name the same row.
        var values = ParseSummary(lines);
        // Each of these twelve keys must be present and parse as a boolean. The variable
        // gate8ApprovalReady reads the Gate8FormalCutoverApprovalReady key. The || chain stops at
        // the first failure, so a single missing or unreadable value, such as Gate2Ready=maybe,
        // blocks with the invalid-summary reason.
        if (!TryGetRequiredBoolean(values, "Gate2Ready", out var gate2Ready) ||
            !TryGetRequiredBoolean(values, "Gate2ArchiveReady", out var gate2ArchiveReady) ||
            !TryGetRequiredBoolean(values, "Gate8FormalCutoverReady", out var gate8FormalCutoverReady) ||
            !TryGetRequiredBoolean(values, "Gate8FormalCutoverApprovalReady", out var gate8ApprovalReady) ||
            !TryGetRequiredBoolean(values, "Gate8FinalReviewerSignoffArchived", out var gate8FinalReviewerSignoffArchived) ||
            !TryGetRequiredBoolean(values, "FormalCutoverAllowed", out var formalCutoverAllowed) ||
            !TryGetRequiredBoolean(values, "FinalAuditReady", out var finalAuditReady) ||
            !TryGetRequiredBoolean(values, "GitWorktreeClean", out var gitWorktreeClean) ||
            !TryGetRequiredBoolean(values, "GitHeadTagged", out var gitHeadTagged) ||
            !TryGetRequiredBoolean(values, "MainlineHandoffReady", out var mainlineHandoffReady) ||
            !TryGetRequiredBoolean(values, "FormalHandoffAllowed", out var formalHandoffAllowed) ||
            !TryGetRequiredBoolean(values, "MainlineBlockedUntilStrictReady", out var mainlineBlockedUntilStrictReady))
        {
            // evidenceLoaded is true because the file was read, but every parsed value is dropped
            // in favour of the BuildBlockedStatus defaults, so all gates read false.
            return BuildBlockedStatus(fullPath, evidenceLoaded: true, SummaryInvalidStopReason, "Mainline readiness summary is missing required boolean results; formal handoff remains blocked.");
        }

        // Each boundary text is trimmed and checked with ordinal equality. A missing key becomes
        // an empty string, which never matches, so its Ready flag is false. These mismatches do
        // not return here: they feed formalEvidenceBoundaryReady below, and the raw texts still go
        // into the checklist.
        var runtimeLibraryEvidenceBoundary = values.TryGetValue(RuntimeLibraryEvidenceBoundaryKey, out var boundary) ? boundary.Trim() : string.Empty;
        var runtimeLibraryEvidenceBoundaryReady = string.Equals(
            runtimeLibraryEvidenceBoundary,
            "Runtime/library .dll files are dependency artifacts and cannot satisfy Gate 2 operator evidence, WinForms LINE real comparison evidence, Gate 7 rollback readiness evidence, Gate 8 approval evidence, final audit evidence, release tagging, or formal handoff by themselves.",
            StringComparison.Ordinal);
        var finalAuditRejectedSubstitutes = values.TryGetValue(FinalAuditRejectedSubstitutesKey, out var rejectedSubstitutes) ? rejectedSubstitutes.Trim() : string.Empty;
        // Example: the expected list starts with lower-case "local diagnostics,". A summary that
        // writes "Local diagnostics," or adds a space after a comma fails this match.
        var finalAuditRejectedSubstitutesReady = string.Equals(
            finalAuditRejectedSubstitutes,
            "local diagnostics,README-only archive setup,review-only bundles,source snapshots,source-only archives,hash-only notes,file hashes,checksums,parser self-test output,diagnostic-only output,unapproved tags,tag-only records,runtime/library .dll files,synthetic placeholders,templates,drafts,-AllowBlocked diagnostic runs,allowblocked evidence ID variants",
            StringComparison.Ordinal);
        var formalBlockerRejectedSubstituteClasses = values.TryGetValue(FormalBlockerRejectedSubstituteClassesKey, out var rejectedSubstituteClasses) ? rejectedSubstituteClasses.Trim() : string.Empty;
        var formalBlockerRejectedSubstituteClassesReady = string.Equals(
            formalBlockerRejectedSubstituteClasses,
            FormalBlockerRejectedSubstituteClassesText,
            StringComparison.Ordinal);
        // Unlike the texts, these two flags are required. A missing or non-boolean value blocks at
        // once with the formal-evidence-boundary reason, before any optional key is read.
        if (!TryGetRequiredBoolean(values, RuntimeLibraryFilesCreateFormalHandoffKey, out var runtimeLibraryFilesCreateFormalHandoff) ||
            !TryGetRequiredBoolean(values, FormalBlockerReceiptCreatesEvidenceKey, out var formalBlockerReceiptCreatesEvidence))
        {
            return BuildBlockedStatus(fullPath, evidenceLoaded: true, FormalEvidenceBoundaryInvalidStopReason, "Mainline readiness summary is missing formal evidence boundary results; formal handoff remains blocked.");
        }

        // Optional keys: absent or unparseable values take the given default, so a summary lacking
        // them still loads. The Enabled flags are inverted into RemainDisabled values, so an
        // absent ProductionWritesEnabled or WinUiRealInputEnabled reads as still disabled.
        var finalAuditEvidenceArchived = GetOptionalBoolean(values, "FinalAuditEvidenceArchived", defaultValue: false);
        var productionWritesRemainDisabled = !GetOptionalBoolean(values, "ProductionWritesEnabled", defaultValue: false);
        var winUiRealInputRemainsDisabled = !GetOptionalBoolean(values, "WinUiRealInputEnabled", defaultValue: false);
        var productionCutoverEnabled = GetOptionalBoolean(values, "ProductionCutoverEnabled", defaultValue: false);
        // The command counts as disabled only when ProductionCutoverCommandDisabled is true or
        // absent and ProductionCutoverEnabled is not true. Example:
        // ProductionCutoverCommandDisabled=yes with ProductionCutoverEnabled=1 gives false here,
        // which opens the production boundary below.
        var productionCutoverCommandDisabled = GetOptionalBoolean(values, "ProductionCutoverCommandDisabled", defaultValue: true) &&
                                               !productionCutoverEnabled;
        // The Gate2ReturnPacket values are only passed on into the checklist and the status; no
        // check in this method uses them to choose an outcome. A present but empty SummaryStatus
        // row stays empty, while an absent one reads Missing.
        var gate2ReturnPacketSummaryStatus = GetOptionalString(values, "Gate2ReturnPacketSummaryStatus", "Missing");
        var gate2ReturnPacketReady = GetOptionalBoolean(values, "Gate2ReturnPacketReady", defaultValue: false);
        // A count that is not a whole number within int range falls back to 0.
        var gate2ReturnPacketMissingRequiredFileCount = GetOptionalInt(values, "Gate2ReturnPacketMissingRequiredFileCount", defaultValue: 0);
        var gate2ReturnPacketMissingRequiredFiles = GetOptionalString(values, "Gate2ReturnPacketMissingRequiredFiles", string.Empty);
        var gate2ReturnPacketReadyBlocker = GetOptionalString(values, "Gate2ReturnPacketReadyBlocker", string.Empty);
        var gate2ReturnPacketMissingRequiredFileActions = GetOptionalString(values, "Gate2ReturnPacketMissingRequiredFileActions", string.Empty);
        var gate2ReturnPacketMissingRequiredFileDestinations = GetOptionalString(values, "Gate2ReturnPacketMissingRequiredFileDestinations", string.Empty);
        var gate2ReturnPacketNextHumanAction = GetOptionalString(values, "Gate2ReturnPacketNextHumanAction", string.Empty);
        var gate2ReturnPacketRequiresGate2StrictValidationReceiptReady = GetOptionalBoolean(values, "Gate2ReturnPacketRequiresGate2StrictValidationReceiptReady", defaultValue: true);
        var gate2ReturnPacketCreatesReadyEvidence = GetOptionalBoolean(values, "Gate2ReturnPacketCreatesReadyEvidence", defaultValue: false);
        var gate2ReturnPacketIsEvidence = GetOptionalBoolean(values, "Gate2ReturnPacketIsEvidence", defaultValue: false);
        var gate2ReturnPacketFormalCutoverAllowed = GetOptionalBoolean(values, "Gate2ReturnPacketFormalCutoverAllowed", defaultValue: false);
        var gate2ReturnPacketProductionWritesEnabled = GetOptionalBoolean(values, "Gate2ReturnPacketProductionWritesEnabled", defaultValue: false);
        var gate2ReturnPacketWinUiRealInputEnabled = GetOptionalBoolean(values, "Gate2ReturnPacketWinUiRealInputEnabled", defaultValue: false);
        var gate2ReturnPacketProductionCutoverEnabled = GetOptionalBoolean(values, "Gate2ReturnPacketProductionCutoverEnabled", defaultValue: false);

        // Built once before the branches, so every outcome from here on carries the same lines.
        // The lines show the values parsed from the file, not blocked defaults.
        var checklist = BuildChecklistLines(
            gate2Ready,
            gate2ArchiveReady,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            formalCutoverAllowed,
            finalAuditReady,
            finalAuditEvidenceArchived,
            gitWorktreeClean,
            gitHeadTagged,
            mainlineHandoffReady,
            formalHandoffAllowed,
            mainlineBlockedUntilStrictReady,
            productionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            productionCutoverCommandDisabled,
            gate2ReturnPacketSummaryStatus,
            gate2ReturnPacketReady,
            gate2ReturnPacketMissingRequiredFileCount,
            gate2ReturnPacketMissingRequiredFiles,
            gate2ReturnPacketReadyBlocker,
            gate2ReturnPacketMissingRequiredFileActions,
            gate2ReturnPacketMissingRequiredFileDestinations,
            gate2ReturnPacketNextHumanAction,
            gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
            gate2ReturnPacketCreatesReadyEvidence,
            gate2ReturnPacketIsEvidence,
            gate2ReturnPacketFormalCutoverAllowed,
            gate2ReturnPacketProductionWritesEnabled,
            gate2ReturnPacketWinUiRealInputEnabled,
            gate2ReturnPacketProductionCutoverEnabled,
            finalAuditRejectedSubstitutes,
            finalAuditRejectedSubstitutesReady,
            formalBlockerRejectedSubstituteClasses,
            formalBlockerRejectedSubstituteClassesReady,
            runtimeLibraryEvidenceBoundary,
            runtimeLibraryEvidenceBoundaryReady,
            runtimeLibraryFilesCreateFormalHandoff,
            formalBlockerReceiptCreatesEvidence);

        // All five conditions must hold: the three texts match exactly, and neither flag claims
        // that runtime files or a blocker receipt create handoff or evidence. Example: every text
        // matching but RuntimeLibraryFilesCreateFormalHandoff=true still fails.
        var formalEvidenceBoundaryReady = finalAuditRejectedSubstitutesReady &&
                                          formalBlockerRejectedSubstituteClassesReady &&
                                          runtimeLibraryEvidenceBoundaryReady &&
                                          !runtimeLibraryFilesCreateFormalHandoff &&
                                          !formalBlockerReceiptCreatesEvidence;
        // This check runs before the production boundary check. A summary that both changes a
        // boundary text and enables production writes therefore reports the
        // formal-evidence-boundary reason. The status keeps the parsed gate values, so a reader
        // can see what the summary claimed.
        if (!formalEvidenceBoundaryReady)
        {
            return new WinUiMigrationMainlineReadinessStatus(
                fullPath,
                evidenceLoaded: true,
                gate2Ready,
                gate2ArchiveReady,
                gate8FormalCutoverReady,
                gate8ApprovalReady,
                gate8FinalReviewerSignoffArchived,
                formalCutoverAllowed,
                finalAuditReady,
                finalAuditEvidenceArchived,
                gitWorktreeClean,
                gitHeadTagged,
                mainlineHandoffReady,
                formalHandoffAllowed,
                mainlineBlockedUntilStrictReady,
                productionWritesRemainDisabled,
                winUiRealInputRemainsDisabled,
                productionCutoverCommandDisabled,
                FormalEvidenceBoundaryInvalidStopReason,
                "Mainline readiness summary changed a formal evidence boundary; formal handoff remains blocked.",
                checklist,
                runtimeLibraryEvidenceBoundaryReady,
                runtimeLibraryFilesCreateFormalHandoff,
                formalBlockerReceiptCreatesEvidence,
                finalAuditRejectedSubstitutesReady,
                formalBlockerRejectedSubstituteClassesReady,
                gate2ReturnPacketSummaryStatus,
                gate2ReturnPacketReady,
                gate2ReturnPacketMissingRequiredFileCount,
                gate2ReturnPacketMissingRequiredFiles,
                gate2ReturnPacketReadyBlocker,
                gate2ReturnPacketMissingRequiredFileActions,
                gate2ReturnPacketMissingRequiredFileDestinations,
                gate2ReturnPacketNextHumanAction,
                gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
                gate2ReturnPacketCreatesReadyEvidence,
                gate2ReturnPacketIsEvidence,
                gate2ReturnPacketFormalCutoverAllowed,
                gate2ReturnPacketProductionWritesEnabled,
                gate2ReturnPacketWinUiRealInputEnabled,
                gate2ReturnPacketProductionCutoverEnabled);
        }

        // Any one of the three production controls being open blocks the handoff even when every
        // gate reads true. All three were derived above with disabled as the default.
        if (!productionWritesRemainDisabled ||
            !winUiRealInputRemainsDisabled ||
            !productionCutoverCommandDisabled)
        {
            return new WinUiMigrationMainlineReadinessStatus(
                fullPath,
                evidenceLoaded: true,
                gate2Ready,
                gate2ArchiveReady,
                gate8FormalCutoverReady,
                gate8ApprovalReady,
                gate8FinalReviewerSignoffArchived,
                formalCutoverAllowed,
                finalAuditReady,
                finalAuditEvidenceArchived,
                gitWorktreeClean,
                gitHeadTagged,
                mainlineHandoffReady,
                formalHandoffAllowed,
                mainlineBlockedUntilStrictReady,
                productionWritesRemainDisabled,
                winUiRealInputRemainsDisabled,
                productionCutoverCommandDisabled,
                BoundaryOpenStopReason,
                "Mainline readiness summary opened a production boundary; formal handoff remains blocked.",
                checklist,
                runtimeLibraryEvidenceBoundaryReady,
                runtimeLibraryFilesCreateFormalHandoff,
                formalBlockerReceiptCreatesEvidence,
                finalAuditRejectedSubstitutesReady,
                formalBlockerRejectedSubstituteClassesReady,
                gate2ReturnPacketSummaryStatus,
                gate2ReturnPacketReady,
                gate2ReturnPacketMissingRequiredFileCount,
                gate2ReturnPacketMissingRequiredFiles,
                gate2ReturnPacketReadyBlocker,
                gate2ReturnPacketMissingRequiredFileActions,
                gate2ReturnPacketMissingRequiredFileDestinations,
                gate2ReturnPacketNextHumanAction,
                gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
                gate2ReturnPacketCreatesReadyEvidence,
                gate2ReturnPacketIsEvidence,
                gate2ReturnPacketFormalCutoverAllowed,
                gate2ReturnPacketProductionWritesEnabled,
                gate2ReturnPacketWinUiRealInputEnabled,
                gate2ReturnPacketProductionCutoverEnabled);
        }

        // Candidate ready status with an empty stop reason. Whether it is returned is decided by
        // CanRequestFormalHandoff on the status type, not by a check in this method.
        var status = new WinUiMigrationMainlineReadinessStatus(
            fullPath,
            evidenceLoaded: true,
            gate2Ready,
            gate2ArchiveReady,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            formalCutoverAllowed,
            finalAuditReady,
            finalAuditEvidenceArchived,
            gitWorktreeClean,
            gitHeadTagged,
            mainlineHandoffReady,
            formalHandoffAllowed,
            mainlineBlockedUntilStrictReady,
            productionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            productionCutoverCommandDisabled,
            stopReason: string.Empty,
            message: "Mainline readiness summary is ready for formal handoff review; production controls remain disabled.",
            checklist,
            runtimeLibraryEvidenceBoundaryReady,
            runtimeLibraryFilesCreateFormalHandoff,
            formalBlockerReceiptCreatesEvidence,
            finalAuditRejectedSubstitutesReady,
            formalBlockerRejectedSubstituteClassesReady,
            gate2ReturnPacketSummaryStatus,
            gate2ReturnPacketReady,
            gate2ReturnPacketMissingRequiredFileCount,
            gate2ReturnPacketMissingRequiredFiles,
            gate2ReturnPacketReadyBlocker,
            gate2ReturnPacketMissingRequiredFileActions,
            gate2ReturnPacketMissingRequiredFileDestinations,
            gate2ReturnPacketNextHumanAction,
            gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
            gate2ReturnPacketCreatesReadyEvidence,
            gate2ReturnPacketIsEvidence,
            gate2ReturnPacketFormalCutoverAllowed,
            gate2ReturnPacketProductionWritesEnabled,
            gate2ReturnPacketWinUiRealInputEnabled,
            gate2ReturnPacketProductionCutoverEnabled);

        if (status.CanRequestFormalHandoff)
        {
            return status;
        }

        // Same values as the candidate, with only the stop reason and message changed, so a caller
        // can still see which gates read false.
        return new WinUiMigrationMainlineReadinessStatus(
            fullPath,
            evidenceLoaded: true,
            gate2Ready,
            gate2ArchiveReady,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            formalCutoverAllowed,
            finalAuditReady,
            finalAuditEvidenceArchived,
            gitWorktreeClean,
            gitHeadTagged,
            mainlineHandoffReady,
            formalHandoffAllowed,
            mainlineBlockedUntilStrictReady,
            productionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            productionCutoverCommandDisabled,
            BlockedStopReason,
            "Mainline readiness summary is not ready; formal handoff remains blocked.",
            checklist,
            runtimeLibraryEvidenceBoundaryReady,
            runtimeLibraryFilesCreateFormalHandoff,
            formalBlockerReceiptCreatesEvidence,
            finalAuditRejectedSubstitutesReady,
            formalBlockerRejectedSubstituteClassesReady,
            gate2ReturnPacketSummaryStatus,
            gate2ReturnPacketReady,
            gate2ReturnPacketMissingRequiredFileCount,
            gate2ReturnPacketMissingRequiredFiles,
            gate2ReturnPacketReadyBlocker,
            gate2ReturnPacketMissingRequiredFileActions,
            gate2ReturnPacketMissingRequiredFileDestinations,
            gate2ReturnPacketNextHumanAction,
            gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
            gate2ReturnPacketCreatesReadyEvidence,
            gate2ReturnPacketIsEvidence,
            gate2ReturnPacketFormalCutoverAllowed,
            gate2ReturnPacketProductionWritesEnabled,
            gate2ReturnPacketWinUiRealInputEnabled,
            gate2ReturnPacketProductionCutoverEnabled);
    }

    /// <summary>
    /// Turns summary lines into a case-insensitive key/value map. Each line is trimmed, and blank
    /// lines and lines starting with # are skipped. A tab separates key from value when present,
    /// otherwise the first equals sign does. A line with neither, or with its separator at the
    /// start, is skipped.
    /// </summary>
    private static Dictionary<string, string> ParseSummary(IEnumerable<string> lines)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var rawLine in lines)
        {
            var line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
            {
                continue;
            }

            // A tab wins over an equals sign wherever each sits. Example: "A=b<tab>c" splits at
            // the tab into key A=b and value c, while "Gate2Ready=yes" splits at the equals sign
            // into Gate2Ready and yes.
            var separator = line.IndexOf('\t');
            if (separator < 0)
            {
                separator = line.IndexOf('=');
            }
            // After the trim, a separator at index 0 would mean an empty key, so the line is
            // skipped. Only the first separator splits, so any further tabs or equals signs stay
            // in the value.
            if (separator <= 0)
            {
                continue;
            }

            var key = line.Substring(0, separator).Trim();
            var value = line.Substring(separator + 1).Trim();
            // A Step key is skipped in any letter case and never enters the map.
            if (key.Length == 0 || key.Equals("Step", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Indexer assignment means a later occurrence of a key overwrites an earlier one
            // instead of throwing on the duplicate.
            values[key] = value;
        }

        return values;
    }

    /// <summary>
    /// Returns true only when the key is present and its value parses. Otherwise value is left
    /// false, so callers must test the return value rather than the out value.
    /// </summary>
    private static bool TryGetRequiredBoolean(
        IReadOnlyDictionary<string, string> values,
        string key,
        out bool value)
    {
        value = false;
        return values.TryGetValue(key, out var rawValue) &&
               TryParseBoolean(rawValue, out value);
    }

    /// <summary>
    /// A present but unparseable value is treated like an absent one and yields defaultValue.
    /// Example: with a default of true, "maybe" returns true and "0" returns false.
    /// </summary>
    private static bool GetOptionalBoolean(
        IReadOnlyDictionary<string, string> values,
        string key,
        bool defaultValue)
    {
        return values.TryGetValue(key, out var rawValue) &&
               TryParseBoolean(rawValue, out var parsedValue)
            ? parsedValue
            : defaultValue;
    }

    /// <summary>
    /// A present key returns its trimmed value even when that value is empty; only an absent key
    /// yields defaultValue.
    /// </summary>
    private static string GetOptionalString(
        IReadOnlyDictionary<string, string> values,
        string key,
        string defaultValue)
    {
        return values.TryGetValue(key, out var rawValue)
            ? rawValue.Trim()
            : defaultValue;
    }

    /// <summary>
    /// int.TryParse rejects decimals, words and values outside int range, all of which fall back to
    /// defaultValue. Negative numbers are accepted as written.
    /// </summary>
    private static int GetOptionalInt(
        IReadOnlyDictionary<string, string> values,
        string key,
        int defaultValue)
    {
        return values.TryGetValue(key, out var rawValue) &&
               int.TryParse(rawValue.Trim(), out var parsedValue)
            ? parsedValue
            : defaultValue;
    }

    /// <summary>
    /// Accepts the forms bool.TryParse knows, such as true or False, first. It then accepts 1, yes,
    /// 0 and no in any case. Example: YES gives true, while 2 fails and leaves parsed false.
    /// </summary>
    private static bool TryParseBoolean(string value, out bool parsed)
    {
        if (bool.TryParse(value, out parsed))
        {
            return true;
        }

        switch (value.Trim().ToLowerInvariant())
        {
            case "1":
            case "yes":
                parsed = true;
                return true;
            case "0":
            case "no":
                parsed = false;
                return true;
            default:
                parsed = false;
                return false;
        }
    }

    /// <summary>
    /// Produces the fully blocked status used when the summary cannot be located, read or trusted
    /// for its required keys. Every gate is false, MainlineBlockedUntilStrictReady is true and all
    /// production controls read disabled, whatever the file held. The checklist is built from the
    /// same boolean defaults, so its lines agree with the status flags.
    /// </summary>
    private static WinUiMigrationMainlineReadinessStatus BuildBlockedStatus(
        string summaryPath,
        bool evidenceLoaded,
        string stopReason,
        string message)
    {
        return new WinUiMigrationMainlineReadinessStatus(
            summaryPath,
            evidenceLoaded,
            gate2Ready: false,
            gate2ArchiveReady: false,
            gate8FormalCutoverReady: false,
            gate8ApprovalReady: false,
            gate8FinalReviewerSignoffArchived: false,
            formalCutoverAllowed: false,
            finalAuditReady: false,
            finalAuditEvidenceArchived: false,
            gitWorktreeClean: false,
            gitHeadTagged: false,
            mainlineHandoffReady: false,
            formalHandoffAllowed: false,
            mainlineBlockedUntilStrictReady: true,
            productionWritesRemainDisabled: true,
            winUiRealInputRemainsDisabled: true,
            productionCutoverCommandDisabled: true,
            stopReason,
            message,
            BuildChecklistLines(
                gate2Ready: false,
                gate2ArchiveReady: false,
                gate8FormalCutoverReady: false,
                gate8ApprovalReady: false,
                gate8FinalReviewerSignoffArchived: false,
                formalCutoverAllowed: false,
                finalAuditReady: false,
                finalAuditEvidenceArchived: false,
                gitWorktreeClean: false,
                gitHeadTagged: false,
                mainlineHandoffReady: false,
                formalHandoffAllowed: false,
                mainlineBlockedUntilStrictReady: true,
                productionWritesRemainDisabled: true,
                winUiRealInputRemainsDisabled: true,
                productionCutoverCommandDisabled: true,
                gate2ReturnPacketSummaryStatus: "Missing",
                gate2ReturnPacketReady: false,
                gate2ReturnPacketMissingRequiredFileCount: 0,
                gate2ReturnPacketMissingRequiredFiles: string.Empty,
                gate2ReturnPacketReadyBlocker: string.Empty,
                gate2ReturnPacketMissingRequiredFileActions: string.Empty,
                gate2ReturnPacketMissingRequiredFileDestinations: string.Empty,
                gate2ReturnPacketNextHumanAction: string.Empty,
                gate2ReturnPacketRequiresGate2StrictValidationReceiptReady: true,
                gate2ReturnPacketCreatesReadyEvidence: false,
                gate2ReturnPacketIsEvidence: false,
                gate2ReturnPacketFormalCutoverAllowed: false,
                gate2ReturnPacketProductionWritesEnabled: false,
                gate2ReturnPacketWinUiRealInputEnabled: false,
                gate2ReturnPacketProductionCutoverEnabled: false,
                finalAuditRejectedSubstitutes: string.Empty,
                finalAuditRejectedSubstitutesReady: false,
                formalBlockerRejectedSubstituteClasses: string.Empty,
                formalBlockerRejectedSubstituteClassesReady: false,
                runtimeLibraryEvidenceBoundary: string.Empty,
                runtimeLibraryEvidenceBoundaryReady: false,
                runtimeLibraryFilesCreateFormalHandoff: false,
                formalBlockerReceiptCreatesEvidence: false),
            runtimeLibraryEvidenceBoundaryReady: false,
            runtimeLibraryFilesCreateFormalHandoff: false,
            formalBlockerReceiptCreatesEvidence: false,
            finalAuditRejectedSubstitutesReady: false,
            formalBlockerRejectedSubstituteClassesReady: false,
            gate2ReturnPacketSummaryStatus: string.Empty,
            gate2ReturnPacketReady: false,
            gate2ReturnPacketMissingRequiredFileCount: 0,
            gate2ReturnPacketMissingRequiredFiles: string.Empty,
            gate2ReturnPacketReadyBlocker: string.Empty,
            gate2ReturnPacketMissingRequiredFileActions: string.Empty,
            gate2ReturnPacketMissingRequiredFileDestinations: string.Empty,
            gate2ReturnPacketNextHumanAction: string.Empty,
            gate2ReturnPacketRequiresGate2StrictValidationReceiptReady: true,
            gate2ReturnPacketCreatesReadyEvidence: false,
            gate2ReturnPacketIsEvidence: false,
            gate2ReturnPacketFormalCutoverAllowed: false,
            gate2ReturnPacketProductionWritesEnabled: false,
            gate2ReturnPacketWinUiRealInputEnabled: false,
            gate2ReturnPacketProductionCutoverEnabled: false);
    }

    /// <summary>
    /// Renders each value as Key=Value in a fixed order; booleans print as True or False, for
    /// example Gate2Ready=False. Most keys match the summary's own names. The production controls
    /// appear instead under their RemainDisabled and CommandDisabled names, with the inverted sense
    /// computed in BuildStatus.
    /// </summary>
    private static string[] BuildChecklistLines(
        bool gate2Ready,
        bool gate2ArchiveReady,
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool formalCutoverAllowed,
        bool finalAuditReady,
        bool finalAuditEvidenceArchived,
        bool gitWorktreeClean,
        bool gitHeadTagged,
        bool mainlineHandoffReady,
        bool formalHandoffAllowed,
        bool mainlineBlockedUntilStrictReady,
        bool productionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool productionCutoverCommandDisabled,
        string gate2ReturnPacketSummaryStatus,
        bool gate2ReturnPacketReady,
        int gate2ReturnPacketMissingRequiredFileCount,
        string gate2ReturnPacketMissingRequiredFiles,
        string gate2ReturnPacketReadyBlocker,
        string gate2ReturnPacketMissingRequiredFileActions,
        string gate2ReturnPacketMissingRequiredFileDestinations,
        string gate2ReturnPacketNextHumanAction,
        bool gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
        bool gate2ReturnPacketCreatesReadyEvidence,
        bool gate2ReturnPacketIsEvidence,
        bool gate2ReturnPacketFormalCutoverAllowed,
        bool gate2ReturnPacketProductionWritesEnabled,
        bool gate2ReturnPacketWinUiRealInputEnabled,
        bool gate2ReturnPacketProductionCutoverEnabled,
        string finalAuditRejectedSubstitutes,
        bool finalAuditRejectedSubstitutesReady,
        string formalBlockerRejectedSubstituteClasses,
        bool formalBlockerRejectedSubstituteClassesReady,
        string runtimeLibraryEvidenceBoundary,
        bool runtimeLibraryEvidenceBoundaryReady,
        bool runtimeLibraryFilesCreateFormalHandoff,
        bool formalBlockerReceiptCreatesEvidence)
    {
        return new[]
        {
            "Gate2Ready=" + gate2Ready,
            "Gate2ArchiveReady=" + gate2ArchiveReady,
            "Gate8FormalCutoverReady=" + gate8FormalCutoverReady,
            "Gate8FormalCutoverApprovalReady=" + gate8ApprovalReady,
            "Gate8FinalReviewerSignoffArchived=" + gate8FinalReviewerSignoffArchived,
            "FormalCutoverAllowed=" + formalCutoverAllowed,
            "FinalAuditReady=" + finalAuditReady,
            "FinalAuditEvidenceArchived=" + finalAuditEvidenceArchived,
            "GitWorktreeClean=" + gitWorktreeClean,
            "GitHeadTagged=" + gitHeadTagged,
            "MainlineHandoffReady=" + mainlineHandoffReady,
            "FormalHandoffAllowed=" + formalHandoffAllowed,
            "MainlineBlockedUntilStrictReady=" + mainlineBlockedUntilStrictReady,
            "ProductionWritesRemainDisabled=" + productionWritesRemainDisabled,
            "WinUiRealInputRemainsDisabled=" + winUiRealInputRemainsDisabled,
            "ProductionCutoverCommandDisabled=" + productionCutoverCommandDisabled,
            "Gate2ReturnPacketSummaryStatus=" + gate2ReturnPacketSummaryStatus,
            "Gate2ReturnPacketReady=" + gate2ReturnPacketReady,
            "Gate2ReturnPacketMissingRequiredFileCount=" + gate2ReturnPacketMissingRequiredFileCount,
            "Gate2ReturnPacketMissingRequiredFiles=" + gate2ReturnPacketMissingRequiredFiles,
            "Gate2ReturnPacketReadyBlocker=" + gate2ReturnPacketReadyBlocker,
            "Gate2ReturnPacketMissingRequiredFileActions=" + gate2ReturnPacketMissingRequiredFileActions,
            "Gate2ReturnPacketMissingRequiredFileDestinations=" + gate2ReturnPacketMissingRequiredFileDestinations,
            "Gate2ReturnPacketNextHumanAction=" + gate2ReturnPacketNextHumanAction,
            "Gate2ReturnPacketRequiresGate2StrictValidationReceiptReady=" + gate2ReturnPacketRequiresGate2StrictValidationReceiptReady,
            "Gate2ReturnPacketCreatesReadyEvidence=" + gate2ReturnPacketCreatesReadyEvidence,
            "Gate2ReturnPacketIsEvidence=" + gate2ReturnPacketIsEvidence,
            "Gate2ReturnPacketFormalCutoverAllowed=" + gate2ReturnPacketFormalCutoverAllowed,
            "Gate2ReturnPacketProductionWritesEnabled=" + gate2ReturnPacketProductionWritesEnabled,
            "Gate2ReturnPacketWinUiRealInputEnabled=" + gate2ReturnPacketWinUiRealInputEnabled,
            "Gate2ReturnPacketProductionCutoverEnabled=" + gate2ReturnPacketProductionCutoverEnabled,
            "FinalAuditRejectedSubstitutes=" + finalAuditRejectedSubstitutes,
            "FinalAuditRejectedSubstitutesReady=" + finalAuditRejectedSubstitutesReady,
            "FormalBlockerRejectedSubstituteClasses=" + formalBlockerRejectedSubstituteClasses,
            "FormalBlockerRejectedSubstituteClassesReady=" + formalBlockerRejectedSubstituteClassesReady,
            "RuntimeLibraryEvidenceBoundary=" + runtimeLibraryEvidenceBoundary,
            "RuntimeLibraryEvidenceBoundaryReady=" + runtimeLibraryEvidenceBoundaryReady,
            "RuntimeLibraryFilesCreateFormalHandoff=" + runtimeLibraryFilesCreateFormalHandoff,
            "FormalBlockerReceiptCreatesEvidence=" + formalBlockerReceiptCreatesEvidence
        };
    }

    /// <summary>
    /// Searches upward from the current directory first, then from the application's base
    /// directory. If neither search finds the readiness script, it returns the current directory so
    /// a default path can still be formed; BuildStatus then reports file-missing unless a summary
    /// exists there.
    /// </summary>
    private static string ResolveRepositoryRoot()
    {
        var fromCurrentDirectory = FindRepositoryRoot(Directory.GetCurrentDirectory());
        if (!string.IsNullOrWhiteSpace(fromCurrentDirectory))
        {
            return fromCurrentDirectory;
        }

        var fromBaseDirectory = FindRepositoryRoot(AppContext.BaseDirectory);
        return !string.IsNullOrWhiteSpace(fromBaseDirectory)
            ? fromBaseDirectory
            : Directory.GetCurrentDirectory();
    }

    /// <summary>
    /// Starts at startPath if it is an existing directory, otherwise at its parent directory, and
    /// climbs one level at a time. Example: from C:\repo\bin\Debug, with the script in C:\repo, it
    /// checks Debug, then bin, then repo, and returns C:\repo. Returns null for blank input or when
    /// no level holds the script.
    /// </summary>
    private static string? FindRepositoryRoot(string? startPath)
    {
        if (string.IsNullOrWhiteSpace(startPath))
        {
            return null;
        }

        var path = Directory.Exists(startPath)
            ? Path.GetFullPath(startPath)
            : Path.GetDirectoryName(Path.GetFullPath(startPath));

        while (!string.IsNullOrWhiteSpace(path))
        {
            if (File.Exists(Path.Combine(path, MainlineReadinessScriptFileName)))
            {
                return path;
            }

            // GetParent returns null at a drive or file-system root, which ends the loop.
            path = Directory.GetParent(path)?.FullName;
        }

        return null;
    }
}

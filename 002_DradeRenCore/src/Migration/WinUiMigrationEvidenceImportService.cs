/*
 * Imports migration evidence folders into a migration evidence manifest. The manifest service
 * first turns the caller's rows into a manifest. Each row whose key matches one of five supported
 * evidence kinds is then loaded through that kind's file service, and the rebuilt rows go back to
 * the manifest service for evaluation. Every supported row adds exactly one entry to a shared
 * per-item result list: skipped when it has no path, completed when a load returns, or failed when
 * the load throws. Rows with other keys pass through unchanged and add no entry. Totals over that
 * list decide overall success, the stop reason and the summary message.
 */
using DradeRen.Core.EnvironmentChecks;
using DradeRen.Core.Line;
using DradeRen.Core.Run;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationEvidenceImportService : IWinUiMigrationEvidenceImportService
{
    /// <summary>
    /// Keys of the rows this service can load. Matching in ImportItem is an exact, case-sensitive
    /// string comparison, so any other key is returned untouched and never counted as attempted or
    /// skipped.
    /// </summary>
    private const string EnvironmentSmokeMatrixKey = "environment-smoke-matrix";
    private const string LineCaptureBundleKey = "line-capture-evidence-bundle";
    private const string RunPilotReadinessBundleKey = "run-pilot-readiness-bundle";
    private const string RunPilotComparisonBundleKey = "run-pilot-comparison-bundle";
    private const string RunProductionCutoverReadinessBundleKey = "run-production-cutover-readiness-bundle";

    /// <summary>
    /// Builds the input manifest before import and evaluates the rebuilt rows afterwards; the
    /// remaining fields are one loader per supported evidence kind.
    /// </summary>
    private readonly IWinUiMigrationEvidenceManifestService manifestService;
    private readonly IEnvironmentSmokeMatrixEvidenceFileService environmentFileService;
    private readonly ILineFriendCaptureEvidenceFileService lineCaptureFileService;
    private readonly IRunPilotReadinessEvidenceFileService runPilotReadinessFileService;
    private readonly IRunPilotComparisonEvidenceFileService runPilotComparisonFileService;
    private readonly IRunProductionCutoverReadinessEvidenceFileService runProductionCutoverFileService;

    /// <summary>
    /// Chains through the next constructor, so every dependency is a freshly created default
    /// instance.
    /// </summary>
    public WinUiMigrationEvidenceImportService()
        : this(new WinUiMigrationEvidenceManifestService())
    {
    }

    /// <summary>
    /// Only the manifest service is injectable here; all five file loaders are new default
    /// instances.
    /// </summary>
    public WinUiMigrationEvidenceImportService(
        IWinUiMigrationEvidenceManifestService manifestService)
        : this(
            manifestService,
            new EnvironmentSmokeMatrixEvidenceFileService(),
            new LineFriendCaptureEvidenceFileService(),
            new RunPilotReadinessEvidenceFileService(),
            new RunPilotComparisonEvidenceFileService(),
            new RunProductionCutoverReadinessEvidenceFileService())
    {
    }

    /// <summary>
    /// Null arguments are checked in declaration order, so the exception names the first null
    /// dependency.
    /// </summary>
    public WinUiMigrationEvidenceImportService(
        IWinUiMigrationEvidenceManifestService manifestService,
        IEnvironmentSmokeMatrixEvidenceFileService environmentFileService,
        ILineFriendCaptureEvidenceFileService lineCaptureFileService,
        IRunPilotReadinessEvidenceFileService runPilotReadinessFileService,
        IRunPilotComparisonEvidenceFileService runPilotComparisonFileService,
        IRunProductionCutoverReadinessEvidenceFileService runProductionCutoverFileService)
    {
        this.manifestService = manifestService ?? throw new ArgumentNullException(nameof(manifestService));
        this.environmentFileService = environmentFileService ?? throw new ArgumentNullException(nameof(environmentFileService));
        this.lineCaptureFileService = lineCaptureFileService ?? throw new ArgumentNullException(nameof(lineCaptureFileService));
        this.runPilotReadinessFileService = runPilotReadinessFileService ?? throw new ArgumentNullException(nameof(runPilotReadinessFileService));
        this.runPilotComparisonFileService = runPilotComparisonFileService ?? throw new ArgumentNullException(nameof(runPilotComparisonFileService));
        this.runProductionCutoverFileService = runProductionCutoverFileService ?? throw new ArgumentNullException(nameof(runProductionCutoverFileService));
    }

    /// <summary>
    /// Both flags reach CreateDefaultManifest and Evaluate unchanged. A null evidenceItems is
    /// handed straight to CreateDefaultManifest, so what an empty input yields depends on that
    /// service.
    /// </summary>
    public WinUiMigrationEvidenceImportResult ImportLoadableEvidence(
        IEnumerable<WinUiMigrationEvidenceManifestItem>? evidenceItems,
        bool winUiProductionWritesRemainDisabled = true,
        bool winUiRealInputRemainsDisabled = true)
    {
        WinUiMigrationEvidenceManifest inputManifest = manifestService.CreateDefaultManifest(
            evidenceItems,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled);
        // itemResults is appended to by the helper methods, one entry per supported row.
        // importedItems holds one row per manifest row, in manifest order.
        List<WinUiMigrationEvidenceImportItemResult> itemResults = [];
        List<WinUiMigrationEvidenceManifestItem> importedItems = [];

        // Rows are processed one after another. A load exception is caught inside the per-kind
        // method, so one broken folder does not stop later rows.
        foreach (WinUiMigrationEvidenceManifestItem item in inputManifest.Items)
        {
            importedItems.Add(ImportItem(item, itemResults));
        }

        // Evaluation runs on the rebuilt rows rather than the input manifest, so Satisfied, path,
        // id and note reflect what was actually loaded.
        WinUiMigrationEvidenceManifest evaluatedManifest = manifestService.Evaluate(
            importedItems,
            winUiProductionWritesRemainDisabled,
            winUiRealInputRemainsDisabled);
        // Each result is either attempted or skipped, so attempted plus skipped equals the number
        // of supported rows, and imported plus failed equals attempted. Example: five supported
        // rows, one with a blank path, three ready, one not ready give attempted 4, imported 3,
        // failed 1 and skipped 1.
        int attemptedCount = itemResults.Count(result => result.Attempted);
        int importedCount = itemResults.Count(result => result.Attempted && result.Satisfied);
        int failedCount = itemResults.Count(result => result.Attempted && !result.Satisfied);
        int skippedCount = itemResults.Count(result => !result.Attempted);
        // Success needs at least one attempted row and no failures. If every row was skipped, or
        // no supported rows exist, the result is false even though nothing failed. "Failed"
        // includes loads that returned normally but whose evidence was not ready.
        bool isSuccess = attemptedCount > 0 && failedCount == 0;
        string stopReason = ResolveImportStopReason(attemptedCount, failedCount);
        string message = ResolveImportMessage(attemptedCount, importedCount, failedCount, skippedCount);

        return new WinUiMigrationEvidenceImportResult(
            isSuccess,
            evaluatedManifest,
            attemptedCount,
            importedCount,
            failedCount,
            skippedCount,
            itemResults,
            message,
            stopReason);
    }

    /// <summary>
    /// Routes a row to the loader for its key. The default arm returns the same row without
    /// recording a result.
    /// </summary>
    private WinUiMigrationEvidenceManifestItem ImportItem(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults)
    {
        return item.Key switch
        {
            EnvironmentSmokeMatrixKey => ImportEnvironmentSmokeMatrix(item, itemResults),
            LineCaptureBundleKey => ImportLineCaptureBundle(item, itemResults),
            RunPilotReadinessBundleKey => ImportRunPilotReadinessBundle(item, itemResults),
            RunPilotComparisonBundleKey => ImportRunPilotComparisonBundle(item, itemResults),
            RunProductionCutoverReadinessBundleKey => ImportRunProductionCutoverReadinessBundle(item, itemResults),
            _ => item
        };
    }

    /// <summary>
    /// Same flow as the four loaders below it. A blank path is recorded as skipped and the row is
    /// returned as is. Otherwise the folder is loaded; the row counts as satisfied only if the load
    /// succeeded and the evidence reports ready. Any exception becomes a failed row.
    /// </summary>
    private WinUiMigrationEvidenceManifestItem ImportEnvironmentSmokeMatrix(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults)
    {
        if (!TryGetEvidencePath(item, itemResults, out string evidencePath))
        {
            return item;
        }

        try
        {
            EnvironmentSmokeMatrixEvidenceFileResult result = environmentFileService.Load(evidencePath);
            // A missing Evidence object makes the null-conditional comparison false, so a
            // successful load without evidence is still unsatisfied.
            bool satisfied = result.IsSuccess && result.Evidence?.IsReady == true;
            // Precedence: the load result's stop reason, then the evidence's own, then a
            // kind-specific fallback. The fallback is empty when satisfied, so a satisfied row
            // with no reasons gets an empty stop reason.
            string stopReason = ResolveStopReason(
                result.StopReason,
                result.Evidence?.StopReason,
                satisfied ? string.Empty : "environment-smoke-matrix-evidence-not-ready");

            // The path prefers the directory the loader reports over the path that was passed in.
            // The id prefers the load result's id over the id inside the evidence.
            return CompleteImport(
                item,
                itemResults,
                satisfied,
                ResolvePath(evidencePath, result.DirectoryPath),
                ResolveEvidenceId(result.EvidenceId, result.Evidence?.EvidenceId),
                result.Message,
                stopReason);
        }
        catch (Exception ex)
        {
            // Catches exceptions from Load and from reading its result alike. The row becomes
            // unsatisfied but keeps its previous evidence id.
            return FailImport(item, itemResults, evidencePath, ex);
        }
    }

    /// <summary>
    /// Readiness for this kind comes from CaptureParityGateEvidence rather than an Evidence
    /// property.
    /// </summary>
    private WinUiMigrationEvidenceManifestItem ImportLineCaptureBundle(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults)
    {
        if (!TryGetEvidencePath(item, itemResults, out string evidencePath))
        {
            return item;
        }

        try
        {
            LineFriendCaptureEvidenceFileResult result = lineCaptureFileService.Load(evidencePath);
            bool satisfied = result.IsSuccess && result.CaptureParityGateEvidence?.IsReady == true;
            string stopReason = ResolveStopReason(
                result.StopReason,
                result.CaptureParityGateEvidence?.StopReason,
                satisfied ? string.Empty : "line-capture-evidence-bundle-not-ready");

            return CompleteImport(
                item,
                itemResults,
                satisfied,
                ResolvePath(evidencePath, result.DirectoryPath),
                ResolveEvidenceId(result.EvidenceId, result.CaptureParityGateEvidence?.EvidenceId),
                result.Message,
                stopReason);
        }
        catch (Exception ex)
        {
            return FailImport(item, itemResults, evidencePath, ex);
        }
    }

    /// <summary>
    /// Satisfied only when the loaded evidence reports it can enter pilot review.
    /// </summary>
    private WinUiMigrationEvidenceManifestItem ImportRunPilotReadinessBundle(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults)
    {
        if (!TryGetEvidencePath(item, itemResults, out string evidencePath))
        {
            return item;
        }

        try
        {
            RunPilotReadinessEvidenceFileResult result = runPilotReadinessFileService.Load(evidencePath);
            bool satisfied = result.IsSuccess && result.Evidence?.CanEnterPilotReview == true;
            string stopReason = ResolveStopReason(
                result.StopReason,
                result.Evidence?.StopReason,
                satisfied ? string.Empty : "run-pilot-readiness-evidence-not-ready");

            return CompleteImport(
                item,
                itemResults,
                satisfied,
                ResolvePath(evidencePath, result.DirectoryPath),
                ResolveEvidenceId(result.EvidenceId, result.Evidence?.EvidenceId),
                result.Message,
                stopReason);
        }
        catch (Exception ex)
        {
            return FailImport(item, itemResults, evidencePath, ex);
        }
    }

    /// <summary>
    /// Satisfied only when the loaded evidence reports the pilot comparison can be completed.
    /// </summary>
    private WinUiMigrationEvidenceManifestItem ImportRunPilotComparisonBundle(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults)
    {
        if (!TryGetEvidencePath(item, itemResults, out string evidencePath))
        {
            return item;
        }

        try
        {
            RunPilotComparisonEvidenceFileResult result = runPilotComparisonFileService.Load(evidencePath);
            bool satisfied = result.IsSuccess && result.Evidence?.CanCompletePilotComparison == true;
            string stopReason = ResolveStopReason(
                result.StopReason,
                result.Evidence?.StopReason,
                satisfied ? string.Empty : "run-pilot-comparison-evidence-not-ready");

            return CompleteImport(
                item,
                itemResults,
                satisfied,
                ResolvePath(evidencePath, result.DirectoryPath),
                ResolveEvidenceId(result.EvidenceId, result.Evidence?.EvidenceId),
                result.Message,
                stopReason);
        }
        catch (Exception ex)
        {
            return FailImport(item, itemResults, evidencePath, ex);
        }
    }

    /// <summary>
    /// Satisfied only when the loaded evidence reports a production cutover review can be
    /// requested.
    /// </summary>
    private WinUiMigrationEvidenceManifestItem ImportRunProductionCutoverReadinessBundle(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults)
    {
        if (!TryGetEvidencePath(item, itemResults, out string evidencePath))
        {
            return item;
        }

        try
        {
            RunProductionCutoverReadinessEvidenceFileResult result = runProductionCutoverFileService.Load(evidencePath);
            bool satisfied = result.IsSuccess && result.Evidence?.CanRequestProductionCutoverReview == true;
            string stopReason = ResolveStopReason(
                result.StopReason,
                result.Evidence?.StopReason,
                satisfied ? string.Empty : "run-production-cutover-readiness-evidence-not-ready");

            return CompleteImport(
                item,
                itemResults,
                satisfied,
                ResolvePath(evidencePath, result.DirectoryPath),
                ResolveEvidenceId(result.EvidenceId, result.Evidence?.EvidenceId),
                result.Message,
                stopReason);
        }
        catch (Exception ex)
        {
            return FailImport(item, itemResults, evidencePath, ex);
        }
    }

    /// <summary>
    /// On success, the out value is the trimmed path and nothing is recorded. On failure, a skipped
    /// result is added that keeps the raw, untrimmed path and the row's previous Satisfied flag and
    /// id. Because the caller then returns the row unchanged, a row that was already satisfied
    /// stays satisfied.
    /// </summary>
    private static bool TryGetEvidencePath(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults,
        out string evidencePath)
    {
        // Trimming means a path like "  folder  " is loaded as "folder", and a whitespace-only
        // path is treated as missing.
        evidencePath = item.EvidencePath?.Trim() ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(evidencePath))
        {
            return true;
        }

        itemResults.Add(new WinUiMigrationEvidenceImportItemResult(
            item.Key,
            attempted: false,
            item.Satisfied,
            item.EvidencePath ?? string.Empty,
            item.EvidenceId,
            "Evidence path is empty; import skipped.",
            "winui3-migration-evidence-import-path-missing"));

        return false;
    }

    /// <summary>
    /// Records an attempted result and builds the replacement row, keeping Key and Required from
    /// the input row. The note falls back from message to stop reason to the old note. The result
    /// message instead falls back to a fixed completion text, so the two can differ when both
    /// inputs are blank.
    /// </summary>
    private static WinUiMigrationEvidenceManifestItem CompleteImport(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults,
        bool satisfied,
        string evidencePath,
        string evidenceId,
        string message,
        string stopReason)
    {
        string resolvedNote = ResolveNote(message, stopReason, item.Note);
        itemResults.Add(new WinUiMigrationEvidenceImportItemResult(
            item.Key,
            attempted: true,
            satisfied,
            evidencePath,
            evidenceId,
            ResolveMessage(message, stopReason),
            stopReason));

        return new WinUiMigrationEvidenceManifestItem(
            item.Key,
            item.Required,
            satisfied,
            evidencePath,
            evidenceId,
            resolvedNote);
    }

    /// <summary>
    /// Nothing was loaded here, so the row keeps its previous evidence id. The failure message
    /// replaces the note.
    /// </summary>
    private static WinUiMigrationEvidenceManifestItem FailImport(
        WinUiMigrationEvidenceManifestItem item,
        List<WinUiMigrationEvidenceImportItemResult> itemResults,
        string evidencePath,
        Exception ex)
    {
        string message = "Evidence import failed: " + ex.Message;
        string stopReason = "winui3-migration-evidence-import-load-failed";
        itemResults.Add(new WinUiMigrationEvidenceImportItemResult(
            item.Key,
            attempted: true,
            satisfied: false,
            evidencePath,
            item.EvidenceId,
            message,
            stopReason));

        return new WinUiMigrationEvidenceManifestItem(
            item.Key,
            item.Required,
            satisfied: false,
            evidencePath,
            item.EvidenceId,
            message);
    }

    /// <summary>
    /// An empty or whitespace directory from the loader keeps the path the caller supplied.
    /// </summary>
    private static string ResolvePath(string originalPath, string loadedPath)
    {
        return string.IsNullOrWhiteSpace(loadedPath)
            ? originalPath
            : loadedPath;
    }

    /// <summary>
    /// Example: a blank primary id with a null fallback gives an empty string, never null.
    /// </summary>
    private static string ResolveEvidenceId(
        string primaryEvidenceId,
        string? fallbackEvidenceId)
    {
        return string.IsNullOrWhiteSpace(primaryEvidenceId)
            ? fallbackEvidenceId ?? string.Empty
            : primaryEvidenceId;
    }

    /// <summary>
    /// Only whitespace counts as blank, so any non-blank primary reason wins even when the evidence
    /// has its own.
    /// </summary>
    private static string ResolveStopReason(
        string primaryStopReason,
        string? evidenceStopReason,
        string fallbackStopReason)
    {
        if (!string.IsNullOrWhiteSpace(primaryStopReason))
        {
            return primaryStopReason;
        }

        return string.IsNullOrWhiteSpace(evidenceStopReason)
            ? fallbackStopReason
            : evidenceStopReason;
    }

    /// <summary>
    /// fallbackNote comes from item.Note; the null guard only matters for direct calls.
    /// </summary>
    private static string ResolveNote(
        string message,
        string stopReason,
        string fallbackNote)
    {
        if (!string.IsNullOrWhiteSpace(message))
        {
            return message;
        }

        return string.IsNullOrWhiteSpace(stopReason)
            ? fallbackNote ?? string.Empty
            : stopReason;
    }

    /// <summary>
    /// Used for the per-item result message, not the row note.
    /// </summary>
    private static string ResolveMessage(string message, string stopReason)
    {
        if (!string.IsNullOrWhiteSpace(message))
        {
            return message;
        }

        return string.IsNullOrWhiteSpace(stopReason)
            ? "Evidence import completed."
            : stopReason;
    }

    /// <summary>
    /// A failure outranks the no-paths case. When attempts exist and none failed, the overall stop
    /// reason is empty.
    /// </summary>
    private static string ResolveImportStopReason(int attemptedCount, int failedCount)
    {
        if (failedCount > 0)
        {
            return "winui3-migration-evidence-import-failed";
        }

        return attemptedCount == 0
            ? "winui3-migration-evidence-import-no-paths"
            : string.Empty;
    }

    /// <summary>
    /// The skipped count names supported rows with blank paths only. Example: imported 3, skipped
    /// 1, no failures gives "loaded 3 supported evidence folders; 1 supported rows were skipped."
    /// </summary>
    private static string ResolveImportMessage(
        int attemptedCount,
        int importedCount,
        int failedCount,
        int skippedCount)
    {
        if (attemptedCount == 0)
        {
            return "Migration evidence import found no supported evidence rows with paths.";
        }

        if (failedCount > 0)
        {
            return $"Migration evidence import loaded {importedCount} of {attemptedCount} supported evidence folders; {failedCount} need review.";
        }

        return $"Migration evidence import loaded {importedCount} supported evidence folders; {skippedCount} supported rows were skipped.";
    }
}

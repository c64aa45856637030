/*
 * Turns the Gate 8 formal cutover pipeline summary, a line-based key/value file, into a
 * WinUiMigrationGate8FormalCutoverStatus. BuildDefaultStatus finds the default summary path under
 * the repository's dist folder and passes it to BuildStatus. BuildStatus checks the path, checks
 * that the file exists, reads it, parses it with ParseSummary, requires four boolean results and
 * reads three optional boundary flags. Each failure returns a blocked status with its own stop
 * reason, all gate results false and all boundary flags true. When boundary flags are open, that
 * outcome takes precedence over a ready result.
 */
using System.Text;

namespace DradeRen.Core.Migration;

public sealed class WinUiMigrationGate8FormalCutoverStatusService : IWinUiMigrationGate8FormalCutoverStatusService
{
    /// <summary>
    /// Each stop reason names the step that stopped the check. Only the ready path returns an empty
    /// stop reason.
    /// </summary>
    private const string SummaryPathMissingStopReason = "winui3-gate8-formal-cutover-status-summary-path-missing";
    private const string SummaryFileMissingStopReason = "winui3-gate8-formal-cutover-status-summary-file-missing";
    private const string SummaryInvalidStopReason = "winui3-gate8-formal-cutover-status-summary-invalid";
    private const string SummaryReadFailedStopReason = "winui3-gate8-formal-cutover-status-read-failed";
    private const string BoundaryOpenStopReason = "winui3-gate8-formal-cutover-status-boundary-open";
    private const string BlockedStopReason = "winui3-gate8-formal-cutover-status-blocked";
    private const string PipelineDirectoryName = "winui3-gate8-formal-cutover-pipeline";
    private const string PipelineSummaryFileName = "winui3_gate8_formal_cutover_pipeline_summary.tsv";
    /// <summary>
    /// FindRepositoryRoot treats a directory as the repository root when this script file is
    /// present in it.
    /// </summary>
    private const string FormalCutoverPipelineScriptFileName = "Invoke-WinUIFormalCutoverGate8.ps1";

    /// <summary>
    /// With no root given, the root is searched for. Otherwise the trimmed root is made absolute;
    /// for example, "C:\repo " gives
    /// C:\repo\dist\winui3-gate8-formal-cutover-pipeline\winui3_gate8_formal_cutover_pipeline_summary.tsv.
    /// </summary>
    public string GetDefaultPipelineSummaryPath(string? repositoryRootPath = null)
    {
        var repositoryRoot = string.IsNullOrWhiteSpace(repositoryRootPath)
            ? ResolveRepositoryRoot()
            : Path.GetFullPath(repositoryRootPath.Trim());

        return Path.Combine(repositoryRoot, "dist", PipelineDirectoryName, PipelineSummaryFileName);
    }

    public WinUiMigrationGate8FormalCutoverStatus BuildDefaultStatus(string? repositoryRootPath = null)
    {
        string summaryPath;
        try
        {
            summaryPath = GetDefaultPipelineSummaryPath(repositoryRootPath);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException)
        {
            return BuildBlockedStatus(
                repositoryRootPath?.Trim() ?? string.Empty,
                evidenceLoaded: false,
                stopReason: SummaryInvalidStopReason,
                message: "Gate 8 formal cutover pipeline summary default path is invalid; guarded pilot contract remains blocked.");
        }

        return BuildStatus(summaryPath);
    }

    public WinUiMigrationGate8FormalCutoverStatus BuildStatus(string? pipelineSummaryPath = null)
    {
        // Null, empty or whitespace-only input stops here, and the status records an empty summary
        // path.
        if (string.IsNullOrWhiteSpace(pipelineSummaryPath))
        {
            return BuildBlockedStatus(
                string.Empty,
                evidenceLoaded: false,
                stopReason: SummaryPathMissingStopReason,
                message: "Gate 8 formal cutover pipeline summary path is missing; guarded pilot contract remains blocked.");
        }

        string fullSummaryPath;
        try
        {
            // A relative path is resolved against the current working directory.
            fullSummaryPath = Path.GetFullPath(pipelineSummaryPath.Trim());
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException)
        {
            return BuildBlockedStatus(
                pipelineSummaryPath.Trim(),
                evidenceLoaded: false,
                stopReason: SummaryInvalidStopReason,
                message: "Gate 8 formal cutover pipeline summary path is invalid; guarded pilot contract remains blocked.");
        }

        // File.Exists also returns false when the path cannot be checked, for example without
        // permission, so that case is reported as a missing file rather than a read failure.
        if (!File.Exists(fullSummaryPath))
        {
            return BuildBlockedStatus(
                fullSummaryPath,
                evidenceLoaded: false,
                stopReason: SummaryFileMissingStopReason,
                message: "Gate 8 formal cutover pipeline summary file is missing; guarded pilot contract remains blocked.");
        }

        string[] lines;
        try
        {
            // The listed exceptions become a read-failed status; any other exception reaches the
            // caller.
            lines = File.ReadAllLines(fullSummaryPath, Encoding.UTF8);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return BuildBlockedStatus(
                fullSummaryPath,
                evidenceLoaded: false,
                stopReason: SummaryReadFailedStopReason,
                message: "Gate 8 formal cutover pipeline summary could not be read; guarded pilot contract remains blocked.");
        }

        var values = ParseSummary(lines);
        // All four keys must be present and parse as booleans, and the checks stop at the first
        // failure. Evidence counts as loaded because the file was read. The status still reports
        // all four gates as false, even those that parsed as true.
        if (!TryGetRequiredBoolean(values, "Gate8FormalCutoverReady", out var gate8FormalCutoverReady)
            || !TryGetRequiredBoolean(values, "Gate8FormalCutoverApprovalReady", out var gate8ApprovalReady)
            || !TryGetRequiredBoolean(values, "Gate8FinalReviewerSignoffArchived", out var gate8FinalReviewerSignoffArchived)
            || !TryGetRequiredBoolean(values, "FormalCutoverAllowed", out var formalCutoverAllowed))
        {
            return BuildBlockedStatus(
                fullSummaryPath,
                evidenceLoaded: true,
                stopReason: SummaryInvalidStopReason,
                message: "Gate 8 formal cutover pipeline summary is missing required boolean results; guarded pilot contract remains blocked.");
        }

        // An absent or unparsable key falls back to its default. For example,
        // "ProductionWritesEnabled=maybe" is read as false, so production writes still count as
        // disabled.
        var productionWritesRemainDisabled = !GetOptionalBoolean(values, "ProductionWritesEnabled", defaultValue: false);
        var winUiRealInputRemainsDisabled = !GetOptionalBoolean(values, "WinUiRealInputEnabled", defaultValue: false);
        var productionCutoverEnabled = GetOptionalBoolean(values, "ProductionCutoverEnabled", defaultValue: false);
        // Both keys must agree before the command counts as disabled. For example,
        // ProductionCutoverCommandDisabled=true with ProductionCutoverEnabled=yes gives false,
        // which opens the boundary.
        var productionCutoverCommandDisabled = GetOptionalBoolean(values, "ProductionCutoverCommandDisabled", defaultValue: true) && !productionCutoverEnabled;
        // The checklist reflects the parsed values, so both the boundary-open and the blocked
        // results show which items failed.
        var checklistLines = BuildChecklistLines(
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            formalCutoverAllowed,
            productionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            productionCutoverCommandDisabled);

        // This check runs before the readiness check, so an open boundary returns
        // BoundaryOpenStopReason even when all four gates are true.
        if (!productionWritesRemainDisabled || !winUiRealInputRemainsDisabled || !productionCutoverCommandDisabled)
        {
            return new WinUiMigrationGate8FormalCutoverStatus(
                fullSummaryPath,
                evidenceLoaded: true,
                gate8FormalCutoverReady,
                gate8ApprovalReady,
                gate8FinalReviewerSignoffArchived,
                formalCutoverAllowed,
                productionWritesRemainDisabled,
                winUiRealInputRemainsDisabled,
                productionCutoverCommandDisabled,
                stopReason: BoundaryOpenStopReason,
                message: "Gate 8 formal cutover summary opened a production boundary; WinUI pilot remains blocked.",
                checklistLines: checklistLines);
        }

        // This is the only path with an empty stop reason. Because the boundary check above has
        // passed, CanRequestFormalCutover is true for the status it returns.
        if (gate8FormalCutoverReady && gate8ApprovalReady && gate8FinalReviewerSignoffArchived && formalCutoverAllowed)
        {
            return new WinUiMigrationGate8FormalCutoverStatus(
                fullSummaryPath,
                evidenceLoaded: true,
                gate8FormalCutoverReady,
                gate8ApprovalReady,
                gate8FinalReviewerSignoffArchived,
                formalCutoverAllowed,
                productionWritesRemainDisabled,
                winUiRealInputRemainsDisabled,
                productionCutoverCommandDisabled,
                stopReason: string.Empty,
                message: "Gate 8 formal cutover summary is ready for guarded pilot contract review; production controls remain disabled.",
                checklistLines: checklistLines);
        }

        // Reached when the boundaries are closed but at least one of the four gates is false.
        return new WinUiMigrationGate8FormalCutoverStatus(
            fullSummaryPath,
            evidenceLoaded: true,
            gate8FormalCutoverReady,
            gate8ApprovalReady,
            gate8FinalReviewerSignoffArchived,
            formalCutoverAllowed,
            productionWritesRemainDisabled,
            winUiRealInputRemainsDisabled,
            productionCutoverCommandDisabled,
            stopReason: BlockedStopReason,
            message: "Gate 8 formal cutover summary is not ready; guarded pilot contract remains blocked.",
            checklistLines: checklistLines);
    }

    /// <summary>
    /// Keys are matched without regard to case. Blank lines and lines starting with "#" are
    /// skipped. A tab is used as the separator before "=", so "A=b\tc" splits at the tab into key
    /// "A=b" and value "c". A line with no separator, or with the separator first, is skipped, as
    /// is any "Step" key. A later duplicate key overwrites an earlier one.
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

            var separatorIndex = line.IndexOf('\t');
            if (separatorIndex < 0)
            {
                separatorIndex = line.IndexOf('=');
            }

            if (separatorIndex <= 0)
            {
                continue;
            }

            // Only the first separator splits the line; the value keeps any later tabs or equals
            // signs.
            var key = line[..separatorIndex].Trim();
            var value = line[(separatorIndex + 1)..].Trim();
            if (key.Length == 0 || key.Equals("Step", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            values[key] = value;
        }

        return values;
    }

    private static bool TryGetRequiredBoolean(IReadOnlyDictionary<string, string> values, string key, out bool value)
    {
        // The out value is set first so it is defined when the key is missing and the &&
        // short-circuits.
        value = false;
        return values.TryGetValue(key, out var rawValue) && TryParseBoolean(rawValue, out value);
    }

    private static bool GetOptionalBoolean(IReadOnlyDictionary<string, string> values, string key, bool defaultValue)
    {
        // Both a missing key and an unparsable value give defaultValue, not false.
        return values.TryGetValue(key, out var rawValue) && TryParseBoolean(rawValue, out var parsed)
            ? parsed
            : defaultValue;
    }

    private static bool TryParseBoolean(string value, out bool parsed)
    {
        // bool.TryParse accepts "True" or "false" in any case. After that only 1, yes, 0 and no
        // are accepted, so a value such as "on" fails.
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
    /// Gates are fixed at false and boundary flags at true. A blocked status therefore never claims
    /// readiness and never reports an open boundary, and its checklist shows the same fixed values.
    /// </summary>
    private static WinUiMigrationGate8FormalCutoverStatus BuildBlockedStatus(
        string summaryPath,
        bool evidenceLoaded,
        string stopReason,
        string message)
        => new(
            summaryPath,
            evidenceLoaded,
            gate8FormalCutoverReady: false,
            gate8ApprovalReady: false,
            gate8FinalReviewerSignoffArchived: false,
            formalCutoverAllowed: false,
            productionWritesRemainDisabled: true,
            winUiRealInputRemainsDisabled: true,
            productionCutoverCommandDisabled: true,
            stopReason,
            message,
            checklistLines: BuildChecklistLines(
                gate8FormalCutoverReady: false,
                gate8ApprovalReady: false,
                gate8FinalReviewerSignoffArchived: false,
                formalCutoverAllowed: false,
                productionWritesRemainDisabled: true,
                winUiRealInputRemainsDisabled: true,
                productionCutoverCommandDisabled: true));

    /// <summary>
    /// Lines use key=value with .NET bool text such as "True". The first four keys match the
    /// summary's input keys; the last three are derived names that do not appear in the input.
    /// </summary>
    private static string[] BuildChecklistLines(
        bool gate8FormalCutoverReady,
        bool gate8ApprovalReady,
        bool gate8FinalReviewerSignoffArchived,
        bool formalCutoverAllowed,
        bool productionWritesRemainDisabled,
        bool winUiRealInputRemainsDisabled,
        bool productionCutoverCommandDisabled)
        =>
        [
            $"Gate8FormalCutoverReady={gate8FormalCutoverReady}",
            $"Gate8FormalCutoverApprovalReady={gate8ApprovalReady}",
            $"Gate8FinalReviewerSignoffArchived={gate8FinalReviewerSignoffArchived}",
            $"FormalCutoverAllowed={formalCutoverAllowed}",
            $"ProductionWritesRemainDisabled={productionWritesRemainDisabled}",
            $"WinUiRealInputRemainsDisabled={winUiRealInputRemainsDisabled}",
            $"ProductionCutoverCommandDisabled={productionCutoverCommandDisabled}"
        ];

    /// <summary>
    /// The search starts from the current directory and then from the application base directory.
    /// If neither finds a root, the unchanged current directory is used.
    /// </summary>
    private static string ResolveRepositoryRoot()
    {
        var currentRoot = FindRepositoryRoot(Directory.GetCurrentDirectory());
        if (!string.IsNullOrWhiteSpace(currentRoot))
        {
            return currentRoot;
        }

        var baseRoot = FindRepositoryRoot(AppContext.BaseDirectory);
        if (!string.IsNullOrWhiteSpace(baseRoot))
        {
            return baseRoot;
        }

        return Directory.GetCurrentDirectory();
    }

    /// <summary>
    /// If the start path is not an existing directory, the search starts from its parent. It walks
    /// upward until Directory.GetParent returns null at the filesystem root.
    /// </summary>
    private static string? FindRepositoryRoot(string startPath)
    {
        if (string.IsNullOrWhiteSpace(startPath))
        {
            return null;
        }

        var current = Directory.Exists(startPath)
            ? Path.GetFullPath(startPath)
            : Path.GetDirectoryName(Path.GetFullPath(startPath));

        while (!string.IsNullOrWhiteSpace(current))
        {
            if (File.Exists(Path.Combine(current, FormalCutoverPipelineScriptFileName)))
            {
                return current;
            }

            current = Directory.GetParent(current)?.FullName;
        }

        return null;
    }
}

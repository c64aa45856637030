/*
 * Provides a command-line mode that runs only when the save command, or its alias without leading
 * dashes, appears somewhere among the arguments. It loads any existing environment smoke-matrix
 * evidence from a directory, observes the current machine through a Win32 probe, and prefills the
 * existing cases with that observation. It then evaluates and saves the cases and prints one
 * key=value status line per field. TryRun parses options first, then
 * SaveCurrentMachineEnvironmentSmokeMatrixEvidence runs load, probe, prefill, evaluate and save in
 * that order, and WriteStatus reports whatever stage was reached. The exit code is 0 only when the
 * save succeeded.
 */
using DradeRen.Core.EnvironmentChecks;

namespace DradeRen.WinUI;

internal static class WinUIEnvironmentEvidenceCommand
{
    /// <summary>
    /// Matched case-insensitively at any position in the argument list, not only as the first
    /// argument.
    /// </summary>
    private const string SaveCommand = "--save-current-machine-environment-smoke-matrix-evidence";

    private const string SaveCommandAlias = "save-current-machine-environment-smoke-matrix-evidence";

    public static bool TryRunFromCommandLine(out int exitCode)
    {
        // Environment.GetCommandLineArgs puts the program name first, so it is skipped to leave
        // only the user's arguments.
        return TryRun(Environment.GetCommandLineArgs().Skip(1).ToArray(), out exitCode);
    }

    /// <summary>
    /// The return value means "handled": false lets the caller continue normally and leaves
    /// exitCode at 0, while true means exitCode carries the outcome (0 for success or help, 1 for
    /// bad options or a failed save).
    /// </summary>
    public static bool TryRun(IReadOnlyList<string> arguments, out int exitCode)
    {
        exitCode = 0;
        // The command check comes before the help check, so a bare "--help" without the save
        // command is not handled here.
        if (!IsSaveCommand(arguments))
        {
            return false;
        }

        // Help is looked for anywhere and wins over option errors, e.g.
        // "--save-current-machine-environment-smoke-matrix-evidence --bogus -h" prints usage with
        // exit code 0.
        if (HasArgument(arguments, "--help") || HasArgument(arguments, "-h") || HasArgument(arguments, "/?"))
        {
            WriteUsage();
            return true;
        }

        if (!TryReadOptions(arguments,
                out string? environmentEvidenceDirectory,
                out bool markWinUiRouteSmoke,
                out bool overwriteEnvironmentSmokeMatrixEvidence,
                out string? errorMessage))
        {
            // The error goes to standard error while usage still goes to standard output.
            Console.Error.WriteLine(errorMessage);
            WriteUsage();
            exitCode = 1;
            return true;
        }

        CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult result =
            SaveCurrentMachineEnvironmentSmokeMatrixEvidence(
                environmentEvidenceDirectory,
                markWinUiRouteSmoke,
                overwriteEnvironmentSmokeMatrixEvidence,
                new Win32CurrentMachineEnvironmentProbe());
        WriteStatus(result);
        exitCode = result.IsSuccess ? 0 : 1;
        return true;
    }

    private static bool IsSaveCommand(IReadOnlyList<string> arguments)
    {
        return arguments.Any(argument =>
            string.Equals(argument, SaveCommand, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(argument, SaveCommandAlias, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Overwrite defaults to true, and flags are applied in order, so the last one wins:
    /// "--no-overwrite-environment-smoke-matrix-evidence
    /// --overwrite-environment-smoke-matrix-evidence" yields true. A repeated
    /// --environment-evidence-dir also keeps the last value.
    /// </summary>
    private static bool TryReadOptions(
        IReadOnlyList<string> arguments,
        out string? environmentEvidenceDirectory,
        out bool markWinUiRouteSmoke,
        out bool overwriteEnvironmentSmokeMatrixEvidence,
        out string? errorMessage)
    {
        environmentEvidenceDirectory = null;
        markWinUiRouteSmoke = false;
        overwriteEnvironmentSmokeMatrixEvidence = true;
        errorMessage = null;
        for (int index = 0; index < arguments.Count; index++)
        {
            string argument = arguments[index];
            // The command token is skipped here so it can sit before, between or after the
            // options.
            if (string.Equals(argument, SaveCommand, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(argument, SaveCommandAlias, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (string.Equals(argument, "--mark-winui-route-smoke", StringComparison.OrdinalIgnoreCase))
            {
                markWinUiRouteSmoke = true;
                continue;
            }

            if (string.Equals(argument, "--overwrite-environment-smoke-matrix-evidence", StringComparison.OrdinalIgnoreCase))
            {
                overwriteEnvironmentSmokeMatrixEvidence = true;
                continue;
            }

            if (string.Equals(argument, "--no-overwrite-environment-smoke-matrix-evidence", StringComparison.OrdinalIgnoreCase))
            {
                overwriteEnvironmentSmokeMatrixEvidence = false;
                continue;
            }

            // TryReadOptionValue returns false both when the argument is not this option and when
            // the option has a bad value. Only the second case sets errorMessage, which is why the
            // null check below decides between reporting that error and treating the argument as
            // unknown.
            if (TryReadOptionValue(
                    arguments,
                    "--environment-evidence-dir",
                    ref index,
                    out string? environmentDirectory,
                    out errorMessage))
            {
                environmentEvidenceDirectory = environmentDirectory;
                continue;
            }

            if (errorMessage is not null)
            {
                return false;
            }

            // Any other token stops parsing, including a stray positional value, and the whole run
            // fails with exit code 1.
            errorMessage = "Unknown current-machine environment smoke matrix evidence save argument: " + argument;
            return false;
        }

        return true;
    }

    /// <summary>
    /// On success it advances index onto the consumed value, so the caller's loop increment steps
    /// past it. Example: with ["--save-…", "--environment-evidence-dir", "D:\\ev"] and index 1, the
    /// value is read from position 2, index becomes 2, and the loop moves on to 3 and ends.
    /// </summary>
    private static bool TryReadOptionValue(
        IReadOnlyList<string> arguments,
        string optionName,
        ref int index,
        out string? value,
        out string? errorMessage)
    {
        value = null;
        errorMessage = null;
        string argument = arguments[index];
        if (!string.Equals(argument, optionName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The option was the last argument, so there is no value to take.
        if (index + 1 >= arguments.Count)
        {
            errorMessage = "Missing value for argument: " + optionName;
            return false;
        }

        // The next token is taken as the value whatever it looks like, including one starting with
        // dashes.
        value = arguments[index + 1];
        if (string.IsNullOrWhiteSpace(value))
        {
            errorMessage = "Empty value for argument: " + optionName;
            return false;
        }

        index++;
        return true;
    }

    private static bool HasArgument(IReadOnlyList<string> arguments, string value)
    {
        return arguments.Any(argument => string.Equals(argument, value, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds a result at whichever stage stops. Load failures carry only the load result, probe
    /// failures add nothing beyond it, save failures keep the observation and evaluated evidence,
    /// and success carries everything.
    /// </summary>
    private static CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult
        SaveCurrentMachineEnvironmentSmokeMatrixEvidence(
            string? environmentEvidenceDirectory,
            bool markWinUiRouteSmoke,
            bool overwriteEnvironmentSmokeMatrixEvidence,
            ICurrentMachineEnvironmentProbe probe)
    {
        if (probe is null)
        {
            return CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult.Failure(
                environmentEvidenceDirectory ?? string.Empty,
                "current-machine-environment-probe-missing",
                "No current-machine environment probe was available.");
        }

        var matrixService = new EnvironmentSmokeMatrixEvidenceService();
        var fileService = new EnvironmentSmokeMatrixEvidenceFileService(matrixService);
        // A blank or missing directory falls back to the file service's default, requested with a
        // null argument. Otherwise surrounding whitespace is trimmed before the path is used.
        string resolvedDirectory = string.IsNullOrWhiteSpace(environmentEvidenceDirectory)
            ? fileService.GetDefaultEvidenceDirectory(null)
            : environmentEvidenceDirectory.Trim();
        EnvironmentSmokeMatrixEvidenceFileResult loadResult = fileService.Load(resolvedDirectory);
        bool existingEvidenceLoaded = false;
        IReadOnlyList<EnvironmentSmokeMatrixCase> existingCases =
            Array.Empty<EnvironmentSmokeMatrixCase>();
        // Existing cases are reused only when the load both succeeded and returned evidence.
        // Otherwise the run continues with no cases only if the failure means nothing has been
        // saved yet.
        if (loadResult.IsSuccess && loadResult.Evidence is not null)
        {
            existingEvidenceLoaded = true;
            existingCases = loadResult.Evidence.Cases;
        }
        else if (!CanUseEmptyExistingEnvironmentSmokeMatrixEvidence(loadResult, resolvedDirectory))
        {
            // Prefers the directory the load reported, if it is non-blank, so the status shows the
            // path the file service actually tried.
            return new CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult(
                false,
                string.IsNullOrWhiteSpace(loadResult.DirectoryPath)
                    ? resolvedDirectory
                    : loadResult.DirectoryPath,
                false,
                loadResult,
                null,
                null,
                null,
                loadResult.StopReason,
                loadResult.Message);
        }

        CurrentMachineEnvironmentObservation observation;
        try
        {
            observation = probe.Observe();
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or
            IOException or
            UnauthorizedAccessException or
            NotSupportedException)
        {
            return new CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult(
                false,
                resolvedDirectory,
                existingEvidenceLoaded,
                loadResult,
                null,
                null,
                null,
                "current-machine-environment-probe-failed",
                exception.Message);
        }

        var prefillService = new EnvironmentSmokeMatrixCurrentMachinePrefillService();
        // Existing cases are combined with the new observation, so previously saved cases become
        // the input for this run rather than being discarded.
        IReadOnlyList<EnvironmentSmokeMatrixCase> prefilledCases = prefillService.Prefill(
            existingCases,
            observation,
            markWinUiRouteSmoke);
        // Evaluated with neither the capture gate nor the input gate requested.
        EnvironmentSmokeMatrixEvidence evidence = matrixService.Evaluate(
            prefilledCases,
            captureGateRequested: false,
            inputGateRequested: false);
        // When overwriting is turned off, the file service decides what happens if evidence
        // already exists, and a refusal comes back as a failed save result.
        EnvironmentSmokeMatrixEvidenceFileResult saveResult = fileService.Save(
            evidence,
            resolvedDirectory,
            overwriteEnvironmentSmokeMatrixEvidence);
        if (!saveResult.IsSuccess)
        {
            return new CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult(
                false,
                resolvedDirectory,
                existingEvidenceLoaded,
                loadResult,
                observation,
                evidence,
                saveResult,
                saveResult.StopReason,
                saveResult.Message);
        }

        // The directory comes from the save result, and the evidence the save returned is
        // preferred, falling back to the evaluated evidence if it is null. An empty stop reason
        // marks success.
        return new CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult(
            true,
            saveResult.DirectoryPath,
            existingEvidenceLoaded,
            loadResult,
            observation,
            saveResult.Evidence ?? evidence,
            saveResult,
            string.Empty,
            saveResult.Message);
    }

    /// <summary>
    /// Treats a load failure as "no evidence yet" in two cases: the directory does not exist, or
    /// the matrix file is reported missing and neither the matrix nor the summary file is on disk.
    /// Example: a summary file left without its matrix file returns false, so the run stops instead
    /// of saving over it. Any other stop reason also returns false.
    /// </summary>
    private static bool CanUseEmptyExistingEnvironmentSmokeMatrixEvidence(
        EnvironmentSmokeMatrixEvidenceFileResult loadResult,
        string environmentEvidenceDirectory)
    {
        if (loadResult.StopReason == "environment-smoke-matrix-evidence-directory-not-found")
        {
            return true;
        }

        if (loadResult.StopReason != "environment-smoke-matrix-evidence-matrix-file-missing")
        {
            return false;
        }

        try
        {
            // A relative directory resolves against the process's current directory. Path errors
            // and file-system errors land in the catch below and count as "not usable".
            string fullDirectory = Path.GetFullPath(environmentEvidenceDirectory.Trim());
            string matrixPath = Path.Combine(
                fullDirectory,
                "environment_smoke_matrix.tsv");
            string summaryPath = Path.Combine(
                fullDirectory,
                "environment_smoke_matrix_summary.txt");
            return !File.Exists(matrixPath) && !File.Exists(summaryPath);
        }
        catch (Exception exception) when (
            exception is ArgumentException or
            IOException or
            UnauthorizedAccessException or
            NotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Prints every key in a fixed order whether or not each stage ran. A missing part shows as an
    /// empty string, 0 or "False"; CaptureInputGateMustRemainClosed instead defaults to "True" when
    /// there is no evidence. Booleans print as "True"/"False".
    /// </summary>
    private static void WriteStatus(
        CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult result)
    {
        Console.WriteLine("AGT WinUI current-machine environment smoke matrix evidence save");
        Console.WriteLine("EnvironmentEvidenceDirectory=" + SanitizeOutputValue(result.EnvironmentEvidenceDirectory));
        Console.WriteLine("ExistingEvidenceLoaded=" + result.ExistingEvidenceLoaded);
        Console.WriteLine("ExistingEvidenceStopReason=" + SanitizeOutputValue(result.ExistingLoadResult?.StopReason));
        Console.WriteLine("ExistingEvidenceMessage=" + SanitizeOutputValue(result.ExistingLoadResult?.Message));
        // The "O" round-trip format keeps the full date, time and offset in one token.
        Console.WriteLine("ObservedAt=" + SanitizeOutputValue(result.Observation?.ObservedAt.ToString("O")));
        Console.WriteLine("ObservedDpiPercent=" + (result.Observation?.DpiPercent ?? 0));
        Console.WriteLine("ObservedDpiX=" + (result.Observation?.DpiX ?? 0));
        Console.WriteLine("ObservedMonitorCount=" + (result.Observation?.MonitorCount ?? 0));
        // This stays empty rather than "False" when there is no observation, so "not observed" and
        // "not administrator" can be told apart.
        Console.WriteLine("ObservedIsAdministrator=" + (result.Observation?.IsAdministrator.ToString() ?? string.Empty));
        Console.WriteLine("ObservedPermissionKnown=" + (result.Observation?.PermissionKnown.ToString() ?? string.Empty));
        Console.WriteLine("ObservedSource=" + SanitizeOutputValue(result.Observation?.Source));
        EnvironmentSmokeMatrixEvidence? evidence = result.Evidence;
        Console.WriteLine("Ready=" + (evidence?.IsReady.ToString() ?? "False"));
        Console.WriteLine("MatrixComplete=" + (evidence?.MatrixComplete.ToString() ?? "False"));
        Console.WriteLine("DpiMatrixComplete=" + (evidence?.DpiMatrixComplete.ToString() ?? "False"));
        Console.WriteLine("MonitorMatrixComplete=" + (evidence?.MonitorMatrixComplete.ToString() ?? "False"));
        Console.WriteLine("PermissionMatrixComplete=" + (evidence?.PermissionMatrixComplete.ToString() ?? "False"));
        Console.WriteLine("RouteSmokeComplete=" + (evidence?.RouteSmokeComplete.ToString() ?? "False"));
        Console.WriteLine("CaptureInputGateMustRemainClosed=" + (evidence?.CaptureInputGateMustRemainClosed.ToString() ?? "True"));
        Console.WriteLine("RequiredCaseCount=" + (evidence?.RequiredCaseCount ?? 0));
        Console.WriteLine("PassedRequiredCaseCount=" + (evidence?.PassedRequiredCaseCount ?? 0));
        Console.WriteLine("FailedRequiredCaseCount=" + (evidence?.FailedRequiredCaseCount ?? 0));
        Console.WriteLine("SkippedRequiredCaseCount=" + (evidence?.SkippedRequiredCaseCount ?? 0));
        Console.WriteLine("MissingRequiredCaseCount=" + (evidence?.MissingRequiredCaseCount ?? 0));
        // Case keys are joined with commas and then sanitized like the other values, so an empty
        // list prints as an empty value.
        Console.WriteLine("MissingRequiredCaseKeys=" + SanitizeOutputValue(evidence is null ? string.Empty : string.Join(",", evidence.MissingRequiredCaseKeys)));
        Console.WriteLine("FailedRequiredCaseKeys=" + SanitizeOutputValue(evidence is null ? string.Empty : string.Join(",", evidence.FailedRequiredCaseKeys)));
        Console.WriteLine("SkippedRequiredCaseKeys=" + SanitizeOutputValue(evidence is null ? string.Empty : string.Join(",", evidence.SkippedRequiredCaseKeys)));
        Console.WriteLine("EvidenceId=" + SanitizeOutputValue(evidence?.EvidenceId));
        Console.WriteLine("EvidenceStopReason=" + SanitizeOutputValue(evidence?.StopReason));
        Console.WriteLine("EvidenceMessage=" + SanitizeOutputValue(evidence?.Message));
        EnvironmentSmokeMatrixEvidenceFileResult? saveResult = result.SaveResult;
        Console.WriteLine("EnvironmentSmokeMatrixEvidenceSaved=" + (saveResult?.IsSuccess.ToString() ?? "False"));
        Console.WriteLine("EnvironmentSmokeMatrixEvidenceMatrixPath=" + SanitizeOutputValue(saveResult?.MatrixPath));
        Console.WriteLine("EnvironmentSmokeMatrixEvidenceSummaryPath=" + SanitizeOutputValue(saveResult?.SummaryPath));
        Console.WriteLine("EnvironmentSmokeMatrixEvidenceBytesWritten=" + (saveResult?.BytesWritten ?? 0));
        Console.WriteLine("EnvironmentSmokeMatrixEvidenceStopReason=" + SanitizeOutputValue(saveResult?.StopReason));
        Console.WriteLine("EnvironmentSmokeMatrixEvidenceMessage=" + SanitizeOutputValue(saveResult?.Message));
        Console.WriteLine("StopReason=" + SanitizeOutputValue(result.StopReason));
        Console.WriteLine("Message=" + SanitizeOutputValue(result.Message));
    }

    private static void WriteUsage()
    {
        Console.WriteLine("Usage:");
        Console.WriteLine("  DradeRen.WinUI.exe " + SaveCommand + " [--environment-evidence-dir <path>] [--mark-winui-route-smoke] [--overwrite-environment-smoke-matrix-evidence|--no-overwrite-environment-smoke-matrix-evidence]");
    }

    /// <summary>
    /// Keeps each value on its own output line: blank input becomes empty, and after trimming, CR,
    /// LF and tab become spaces, e.g. " a\r\nb " becomes "a  b".
    /// </summary>
    private static string SanitizeOutputValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        return value.Trim().Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
    }

    /// <summary>
    /// Immutable outcome of one save attempt. Null strings are stored as empty strings so that
    /// status printing never has to handle a null stop reason, message or directory.
    /// </summary>
    private sealed class CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult
    {
        public CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult(
            bool isSuccess,
            string environmentEvidenceDirectory,
            bool existingEvidenceLoaded,
            EnvironmentSmokeMatrixEvidenceFileResult? existingLoadResult,
            CurrentMachineEnvironmentObservation? observation,
            EnvironmentSmokeMatrixEvidence? evidence,
            EnvironmentSmokeMatrixEvidenceFileResult? saveResult,
            string stopReason,
            string message)
        {
            IsSuccess = isSuccess;
            EnvironmentEvidenceDirectory = environmentEvidenceDirectory ?? string.Empty;
            ExistingEvidenceLoaded = existingEvidenceLoaded;
            ExistingLoadResult = existingLoadResult;
            Observation = observation;
            Evidence = evidence;
            SaveResult = saveResult;
            StopReason = stopReason ?? string.Empty;
            Message = message ?? string.Empty;
        }

        public bool IsSuccess { get; }

        public string EnvironmentEvidenceDirectory { get; }

        public bool ExistingEvidenceLoaded { get; }

        public EnvironmentSmokeMatrixEvidenceFileResult? ExistingLoadResult { get; }

        public CurrentMachineEnvironmentObservation? Observation { get; }

        public EnvironmentSmokeMatrixEvidence? Evidence { get; }

        public EnvironmentSmokeMatrixEvidenceFileResult? SaveResult { get; }

        public string StopReason { get; }

        public string Message { get; }

        /// <summary>
        /// Used only for failures before anything is loaded, so the loaded flag is false and every
        /// nested result is null.
        /// </summary>
        public static CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult Failure(
            string environmentEvidenceDirectory,
            string stopReason,
            string message)
        {
            return new CurrentMachineEnvironmentSmokeMatrixEvidenceSaveResult(
                false,
                environmentEvidenceDirectory,
                false,
                null,
                null,
                null,
                null,
                stopReason,
                message);
        }
    }
}

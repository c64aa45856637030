/*
 * Runs the WinUI shell in a command-line smoke test mode and records the outcome in a text file.
 * Launch arguments become options that hold an absolute result path. The main window then runs a
 * shell surface check, followed by a navigation pass over the route table. The outcome is written
 * as key=value lines, and the exit code is 0 or 1. Checkpoint lines are appended to the same file,
 * but WriteResult overwrites the whole file, so earlier checkpoints survive only when no final
 * result follows.
 */
using DradeRen.WinUI.Pages;
using System.Globalization;
using System.IO;
using System.Text;

namespace DradeRen.WinUI;

/// <summary>
/// Holds the result for one route: the navigation outcome plus the surface check of the page that
/// was reached.
/// </summary>
internal sealed record WinUINavigationSmokeStep(
    string Tag,
    string ExpectedPage,
    string ActualPage,
    bool Passed,
    string Failure,
    int SurfaceCheckCount,
    bool SurfacePassed,
    string SurfaceFailure,
    IReadOnlyList<string> SurfaceEvidenceTags);

internal sealed record WinUISmokeSurfaceResult(
    bool Passed,
    int CheckCount,
    string Failure,
    IReadOnlyList<string> EvidenceTags)
{
    /// <summary>
    /// Supplies an empty evidence list so that WriteResult can read SurfaceEvidenceTags.Count
    /// without a null check.
    /// </summary>
    public WinUISmokeSurfaceResult(bool passed, int checkCount, string failure)
        : this(passed, checkCount, failure, Array.Empty<string>()) { }
}

internal sealed record WinUISmokeTestOptions(string ResultPath);

internal static class WinUISmokeTest
{
    /// <summary>
    /// Splits a raw launch string with SplitArguments and then applies the same rules as the list
    /// overload.
    /// </summary>
    public static bool TryParse(string launchArguments, out WinUISmokeTestOptions options)
    {
        return TryParse(SplitArguments(launchArguments), out options);
    }

    public static bool TryParseCommandLine(out WinUISmokeTestOptions options)
    {
        // Skip(1) drops the executable path, which GetCommandLineArgs returns as its first
        // element.
        return TryParse(Environment.GetCommandLineArgs().Skip(1).ToArray(), out options);
    }

    public static bool TryParse(IReadOnlyList<string> arguments, out WinUISmokeTestOptions options)
    {
        // The out parameter must be assigned before the early return, so callers should use
        // options only when the method returns true.
        options = new WinUISmokeTestOptions(string.Empty);
        // Smoke mode is on only if the flag appears somewhere in the list, compared
        // case-insensitively.
        if (!arguments.Any(argument => argument.Equals("--smoke-test", StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        string? resultPath = null;
        // The loop does not stop at the first match, so the last result path wins. For example,
        // "--smoke-result=a.txt --smoke-result b.txt" yields b.txt.
        for (int i = 0; i < arguments.Count; i++)
        {
            string argument = arguments[i];
            if (argument.StartsWith("--smoke-result=", StringComparison.OrdinalIgnoreCase))
            {
                // "--smoke-result=" with nothing after it yields an empty string, which falls
                // through to the default path below.
                resultPath = argument["--smoke-result=".Length..];
                continue;
            }
            // A trailing "--smoke-result" with no following argument is ignored. The value taken
            // here is visited again on the next pass, but it matches neither form unless it starts
            // with the prefix.
            if (argument.Equals("--smoke-result", StringComparison.OrdinalIgnoreCase) && i + 1 < arguments.Count)
            {
                resultPath = arguments[i + 1];
            }
        }

        if (string.IsNullOrWhiteSpace(resultPath))
        {
            // With no usable path, the file defaults to the application's base directory.
            resultPath = Path.Combine(AppContext.BaseDirectory, "DradeRen.WinUI.smoke_result.txt");
        }

        // GetFullPath resolves a relative path against the current working directory.
        options = new WinUISmokeTestOptions(Path.GetFullPath(resultPath));
        return true;
    }

    public static void WriteCheckpoint(WinUISmokeTestOptions options, string checkpoint)
    {
        // Without options or a path, no checkpoint is recorded and nothing signals that.
        if (options is null || string.IsNullOrWhiteSpace(options.ResultPath))
        {
            return;
        }

        try
        {
            string? directory = Path.GetDirectoryName(options.ResultPath);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Appending keeps successive checkpoints in call order as "Checkpoint=" lines.
            File.AppendAllLines(options.ResultPath, new[] { "Checkpoint=" + checkpoint }, Encoding.UTF8);
        }
        catch
        {
            // The checkpoint file is diagnostic only.
        }
    }

    /// <summary>
    /// Reports a failure before the shell check ran: zero checks, no route lines, the exception
    /// details, and exit code 1 every time.
    /// </summary>
    public static int WriteFailure(WinUISmokeTestOptions options, Exception exception)
    {
        WriteResult(
            options.ResultPath,
            false,
            new WinUISmokeSurfaceResult(false, 0, "Application failed before shell smoke check."),
            Array.Empty<WinUINavigationSmokeStep>(),
            exception);
        return 1;
    }

    public static int Run(MainWindow window, WinUISmokeTestOptions options)
    {
        try
        {
            // The shell check runs before navigation, and both results go into a single write.
            WinUISmokeSurfaceResult shell = window.RunShellSmokeCheck();
            IReadOnlyList<WinUINavigationSmokeStep> steps = window.RunNavigationSmokeTest();
            // The step count must equal the route table size, so a skipped route fails the run
            // even if every reported step passed.
            bool passed = shell.Passed &&
                steps.Count == ShellPageRoutes.All.Count &&
                steps.All(step => step.Passed);
            // If this write throws, the catch below rewrites the file as a failure. If that second
            // write also throws, the exception escapes Run.
            WriteResult(options.ResultPath, passed, shell, steps, null);
            return passed ? 0 : 1;
        }
        catch (Exception ex)
        {
            WriteResult(
                options.ResultPath,
                false,
                new WinUISmokeSurfaceResult(false, 0, "Shell smoke check did not complete."),
                Array.Empty<WinUINavigationSmokeStep>(),
                ex);
            return 1;
        }
    }

    /// <summary>
    /// Unlike WriteCheckpoint, file errors here are not swallowed. The file is replaced on each
    /// call.
    /// </summary>
    private static void WriteResult(
        string resultPath,
        bool passed,
        WinUISmokeSurfaceResult shell,
        IReadOnlyList<WinUINavigationSmokeStep> steps,
        Exception? exception)
    {
        string? directory = Path.GetDirectoryName(resultPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Reading All[0] requires the route table to have at least one entry, or it throws.
        List<string> lines = new()
        {
            "Product=DradeRen.WinUI",
            "DisplayProduct=AGT",
            "ProductIdentifierBoundary=Product=DradeRen.WinUI remains an internal package/project identifier; DisplayProduct=AGT is the formal product name.",
            "TestOnlyPathBoundary=DREdit test-only WinUI rehearsal paths such as %TEMP%\\DradeRen.WinUI\\DREditTestOnlyRehearsal remain internal diagnostic paths; they are not formal product labels and must not replace AGT display naming.",
            "WindowTitle=AGT Operator Console",
            "SmokeTest=NavigationAndSurface",
            "Status=" + (passed ? "Passed" : "Failed"),
            "ShellSurface=" + (shell.Passed ? "Passed" : "Failed"),
            "ShellSurfaceChecks=" + shell.CheckCount.ToString(CultureInfo.InvariantCulture),
            "ShellMode=Review-only beta",
            "ShellProductionBoundary=Production locked",
            "ShellBaselineBoundary=WinForms baseline retained",
            "OperatorShell=LightOperatorConsole",
            "DefaultRoute=run",
            "DefaultPage=" + typeof(RunPage).Name,
            "FirstRoute=" + ShellPageRoutes.All[0].Tag,
            "FirstRouteDisplayName=" + ShellPageRoutes.All[0].DisplayName,
            "OperatorEntrySurface=RunPage",
            "OperatorEntryReviewControl=DryRunEnabled;StartDisabled;StopDisabled;InfoBarOpen",
            "OperatorEntryGuardedPilotBoundary=RuntimeSwitchRequired;StartDisabledByDefault;ProductionCutoverDisabled",
            "OperatorEntryProductionBoundary=StartStopLocked;RealInputDisabled;ProductionWritesDisabled",
            "OperatorEntryBaselineBoundary=WinForms AGT.exe retained",
            "RouteCount=" + steps.Count.ToString(CultureInfo.InvariantCulture),
            "ExpectedRouteCount=" + ShellPageRoutes.All.Count.ToString(CultureInfo.InvariantCulture),
            "Routes=" + string.Join(",", ShellPageRoutes.All.Select(route => route.Tag))
        };
        // Evidence tags from the "run" step are repeated in the header under an operator-entry
        // key.
        WinUINavigationSmokeStep? runStep = steps.FirstOrDefault(step => string.Equals(step.Tag, "run", StringComparison.Ordinal));
        if (runStep is not null && runStep.SurfaceEvidenceTags.Count > 0)
        {
            lines.Add("OperatorEntrySurfaceEvidenceTags=" + string.Join(",", runStep.SurfaceEvidenceTags));
        }
        // Free text is sanitized so that a multi-line message cannot break the one-key-per-line
        // format.
        if (!string.IsNullOrWhiteSpace(shell.Failure))
        {
            lines.Add("ShellFailure=" + Sanitize(shell.Failure));
        }

        foreach (WinUINavigationSmokeStep step in steps)
        {
            // Produces lines such as
            // "Route.run=Passed;Expected=RunPage;Actual=RunPage;SurfaceChecks=3;Surface=Passed".
            string line = "Route." + step.Tag +
                "=" + (step.Passed ? "Passed" : "Failed") +
                ";Expected=" + step.ExpectedPage +
                ";Actual=" + step.ActualPage +
                ";SurfaceChecks=" + step.SurfaceCheckCount.ToString(CultureInfo.InvariantCulture) +
                ";Surface=" + (step.SurfacePassed ? "Passed" : "Failed");
            if (step.SurfaceEvidenceTags.Count > 0)
            {
                line += ";SurfaceEvidenceTags=" + string.Join(",", step.SurfaceEvidenceTags);
            }
            if (!string.IsNullOrWhiteSpace(step.Failure))
            {
                line += ";Failure=" + Sanitize(step.Failure);
            }
            // The surface failure is omitted when it repeats Failure word for word, which avoids
            // duplicate text.
            if (!string.IsNullOrWhiteSpace(step.SurfaceFailure) &&
                !string.Equals(step.SurfaceFailure, step.Failure, StringComparison.Ordinal))
            {
                line += ";SurfaceFailure=" + Sanitize(step.SurfaceFailure);
            }
            lines.Add(line);
        }

        if (exception is not null)
        {
            lines.Add("ExceptionType=" + exception.GetType().FullName);
            // The HResult is printed as eight hex digits, so -2147467259 becomes 0x80004005.
            lines.Add("ExceptionHResult=0x" + exception.HResult.ToString("X8", CultureInfo.InvariantCulture));
            lines.Add("ExceptionMessage=" + Sanitize(exception.Message));
            // ToString includes the stack trace, which is flattened onto one line.
            lines.Add("ExceptionDetail=" + Sanitize(exception.ToString()));
        }

        File.WriteAllLines(resultPath, lines, Encoding.UTF8);
    }

    /// <summary>
    /// Splits a string the way a simple command line is split: each double quote toggles quoting
    /// and is dropped, and whitespace outside quotes separates tokens. Backslash escapes are not
    /// handled. For example, a "b c" d gives a, b c, d, and an empty "" adds no token.
    /// </summary>
    private static IReadOnlyList<string> SplitArguments(string? arguments)
    {
        if (string.IsNullOrWhiteSpace(arguments))
        {
            return Array.Empty<string>();
        }

        var result = new List<string>();
        var current = new StringBuilder();
        bool inQuotes = false;
        foreach (char ch in arguments)
        {
            if (ch == '"')
            {
                inQuotes = !inQuotes;
                continue;
            }
            if (char.IsWhiteSpace(ch) && !inQuotes)
            {
                Flush();
                continue;
            }
            current.Append(ch);
        }
        Flush();
        return result;

        // Empty buffers are skipped, so runs of spaces never produce empty arguments.
        void Flush()
        {
            if (current.Length == 0)
            {
                return;
            }
            result.Add(current.ToString());
            current.Clear();
        }
    }

    /// <summary>
    /// Carriage returns and line feeds each become a space before trimming, so "a\r\nb" becomes "a
    /// b" with two spaces.
    /// </summary>
    private static string Sanitize(string value)
    {
        return value
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Trim();
    }
}

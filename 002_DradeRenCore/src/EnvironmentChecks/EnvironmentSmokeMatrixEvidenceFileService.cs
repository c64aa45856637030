/*
 * Saves and loads environment smoke matrix evidence as two tab-separated text files in one
 * directory: a matrix file with one row per case, and a summary file of name/value lines. Save
 * cleans every text field of each case, runs the cases back through the evidence service, and
 * writes both files from that result. Load reads the rows back, evaluates them again using the two
 * gate flags stored in the summary, and accepts the pack only when the recomputed evidence id
 * equals the stored one. I/O, access, argument and not-supported exceptions in either operation
 * become failed results that carry a stop-reason code.
 */
using System.Globalization;
using System.Text;

namespace DradeRen.Core.EnvironmentChecks;

/// <summary>
/// Persists environment smoke matrix evidence as a small text evidence pack.
/// </summary>
public sealed class EnvironmentSmokeMatrixEvidenceFileService : IEnvironmentSmokeMatrixEvidenceFileService
{
    /// <summary>
    /// These two folder names are appended under whichever root GetDefaultEvidenceDirectory picks.
    /// The file names are fixed, so one directory holds at most one evidence pack.
    /// </summary>
    private const string DefaultAppFolderName = "DradeRen";
    private const string DefaultEvidenceFolderName = "EnvironmentSmokeMatrixEvidence";
    private const string MatrixFileName = "environment_smoke_matrix.tsv";
    private const string SummaryFileName = "environment_smoke_matrix_summary.txt";
    /// <summary>
    /// Each file must start with its header line. Load trims the first line and compares it
    /// ordinally, so a different case or an extra character makes it reject the file.
    /// </summary>
    private const string MatrixHeader = "#AGT_ENVIRONMENT_SMOKE_MATRIX_V1";
    private const string SummaryHeader = "#AGT_ENVIRONMENT_SMOKE_MATRIX_SUMMARY_V1";

    /// <summary>
    /// Evaluates a case list and gate flags into full evidence, including the id and the derived
    /// counts. Its RequiredCaseKeys list also sets the row order in the matrix file.
    /// </summary>
    private readonly IEnvironmentSmokeMatrixEvidenceService evidenceService;

    /// <summary>
    /// Creates the default environment smoke matrix evidence file service.
    /// </summary>
    public EnvironmentSmokeMatrixEvidenceFileService()
        : this(new EnvironmentSmokeMatrixEvidenceService())
    {
    }

    /// <summary>
    /// Creates an environment smoke matrix evidence file service with an explicit evidence service.
    /// </summary>
    /// <param name="evidenceService">The environment smoke matrix evidence service.</param>
    public EnvironmentSmokeMatrixEvidenceFileService(IEnvironmentSmokeMatrixEvidenceService evidenceService)
    {
        // Both Save and Load depend on this service, so a null one is rejected when the object is
        // built.
        this.evidenceService = evidenceService
            ?? throw new ArgumentNullException(nameof(evidenceService));
    }

    /// <inheritdoc />
    public string GetDefaultEvidenceDirectory(string? baseDirectory = null)
    {
        // Chooses a root in three steps: a non-blank base directory, trimmed; then local
        // application data; then the temp path. For example, a base of "  /srv/x  " gives
        // "/srv/x/DradeRen/EnvironmentSmokeMatrixEvidence" on Unix.
        string root = string.Empty;
        if (!string.IsNullOrWhiteSpace(baseDirectory))
        {
            root = baseDirectory.Trim();
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            // GetFolderPath returns an empty string when the special folder is not available on
            // the platform, which is why the temp path follows as a last fallback.
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            root = Path.GetTempPath();
        }

        return Path.Combine(root, DefaultAppFolderName, DefaultEvidenceFolderName);
    }

    /// <inheritdoc />
    public EnvironmentSmokeMatrixEvidenceFileResult Save(
        EnvironmentSmokeMatrixEvidence evidence,
        string directoryPath,
        bool overwrite = true)
    {
        // With no evidence there is no id to report, so the failure carries only the given path.
        if (evidence is null)
        {
            return Failure(
                "environment-smoke-matrix-evidence-missing",
                "No environment smoke matrix evidence was available.",
                directoryPath);
        }

        // A blank path fails before anything touches the disk. The evidence is still passed back
        // so the caller keeps it.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                "environment-smoke-matrix-evidence-directory-missing",
                "No environment smoke matrix evidence directory was provided.",
                directoryPath,
                evidenceId: evidence.EvidenceId,
                evidence: evidence);
        }

        try
        {
            // The path is trimmed first, and a relative path is resolved against the process's
            // current directory.
            string fullDirectory = Path.GetFullPath(directoryPath.Trim());
            // This is read before CreateDirectory, which does nothing when the directory already
            // exists. The flag therefore records whether this call made the directory.
            bool directoryCreated = !Directory.Exists(fullDirectory);
            Directory.CreateDirectory(fullDirectory);

            string matrixPath = Path.Combine(fullDirectory, MatrixFileName);
            string summaryPath = Path.Combine(fullDirectory, SummaryFileName);
            // When overwriting is off and either file exists, nothing is written and the byte
            // count is zero. The directory may still have been created just above, and
            // directoryCreated reports that.
            if (!overwrite && (File.Exists(matrixPath) || File.Exists(summaryPath)))
            {
                return new EnvironmentSmokeMatrixEvidenceFileResult(
                    false,
                    fullDirectory,
                    matrixPath,
                    summaryPath,
                    "One or more environment smoke matrix evidence files already exist.",
                    "environment-smoke-matrix-evidence-file-exists",
                    evidence.EvidenceId,
                    0L,
                    directoryCreated,
                    evidence);
            }

            // The cases are rebuilt with cleaned text and evaluated again. The summary and the
            // returned evidence then describe exactly what goes into the matrix file, not the
            // caller's raw fields or any derived values they arrived with.
            EnvironmentSmokeMatrixEvidence normalizedEvidence = evidenceService.Evaluate(
                evidence.Cases
                    .Select(item => new EnvironmentSmokeMatrixCase(
                        SanitizeField(item.Key),
                        SanitizeField(item.DisplayName),
                        SanitizeField(item.Category),
                        item.IsRequired,
                        item.Passed,
                        item.Skipped,
                        SanitizeField(item.Note)))
                    .ToList(),
                evidence.CaptureGateRequested,
                evidence.InputGateRequested);

            // The matrix file is written before the summary, and each call replaces an existing
            // file. If the summary write throws, a new matrix file may already be on disk while
            // the result reports failure.
            File.WriteAllLines(matrixPath, BuildMatrixLines(normalizedEvidence), Encoding.UTF8);
            File.WriteAllLines(summaryPath, BuildSummaryLines(normalizedEvidence), Encoding.UTF8);

            // The byte count is read back from the files as they stand after writing, both files
            // added together.
            long totalBytes = GetTotalBytes(matrixPath, summaryPath);

            // A successful save returns the re-evaluated evidence, not the object passed in, so
            // its id matches the one written to the summary.
            return new EnvironmentSmokeMatrixEvidenceFileResult(
                true,
                fullDirectory,
                matrixPath,
                summaryPath,
                $"Environment smoke matrix evidence saved to {fullDirectory}.",
                string.Empty,
                normalizedEvidence.EvidenceId,
                totalBytes,
                directoryCreated,
                normalizedEvidence);
        }
        catch (Exception exception) when (
            exception is IOException
            or UnauthorizedAccessException
            or ArgumentException
            or NotSupportedException)
        {
            // Failure results here carry the path as the caller gave it, not the resolved full
            // path.
            return Failure(
                "environment-smoke-matrix-evidence-save-failed",
                exception.Message,
                directoryPath,
                evidenceId: evidence.EvidenceId,
                evidence: evidence);
        }
    }

    /// <inheritdoc />
    public EnvironmentSmokeMatrixEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                "environment-smoke-matrix-evidence-directory-missing",
                "No environment smoke matrix evidence directory was provided.",
                directoryPath);
        }

        try
        {
            string fullDirectory = Path.GetFullPath(directoryPath.Trim());
            // A missing directory is reported with its resolved full path.
            if (!Directory.Exists(fullDirectory))
            {
                return Failure(
                    "environment-smoke-matrix-evidence-directory-not-found",
                    $"Environment smoke matrix evidence directory was not found: {fullDirectory}.",
                    fullDirectory);
            }

            string matrixPath = Path.Combine(fullDirectory, MatrixFileName);
            string summaryPath = Path.Combine(fullDirectory, SummaryFileName);

            // Both files are required. The matrix file is checked first, so when both are missing
            // only its absence is reported.
            if (!File.Exists(matrixPath))
            {
                return Failure(
                    "environment-smoke-matrix-evidence-matrix-file-missing",
                    $"Environment smoke matrix file was not found: {matrixPath}.",
                    fullDirectory,
                    matrixPath,
                    summaryPath);
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    "environment-smoke-matrix-evidence-summary-file-missing",
                    $"Environment smoke matrix summary file was not found: {summaryPath}.",
                    fullDirectory,
                    matrixPath,
                    summaryPath);
            }

            // The matrix is parsed before the summary, and the first parse failure ends the load
            // with that reader's stop reason and message.
            MatrixCaseReadResult caseResult = ReadMatrixCases(matrixPath);
            if (!caseResult.IsSuccess)
            {
                return Failure(caseResult.StopReason, caseResult.Message, fullDirectory, matrixPath, summaryPath);
            }

            SummaryReadResult summaryResult = ReadSummary(summaryPath);
            if (!summaryResult.IsSuccess)
            {
                return Failure(summaryResult.StopReason, summaryResult.Message, fullDirectory, matrixPath, summaryPath);
            }

            // A gate flag that is missing or cannot be parsed reads as false.
            bool captureGateRequested = ParseBoolean(summaryResult.Values, nameof(EnvironmentSmokeMatrixEvidence.CaptureGateRequested));
            bool inputGateRequested = ParseBoolean(summaryResult.Values, nameof(EnvironmentSmokeMatrixEvidence.InputGateRequested));
            // Only the gate flags and EvidenceId are taken from the summary. Readiness, counts and
            // key lists are recomputed from the rows, so an edited summary value other than these
            // has no effect.
            EnvironmentSmokeMatrixEvidence evaluatedEvidence = evidenceService.Evaluate(
                caseResult.Cases,
                captureGateRequested,
                inputGateRequested);

            // A missing EvidenceId line yields an empty expected id. The comparison is ordinal and
            // case-sensitive.
            string expectedEvidenceId = GetValue(summaryResult.Values, nameof(EnvironmentSmokeMatrixEvidence.EvidenceId));
            if (!string.Equals(expectedEvidenceId, evaluatedEvidence.EvidenceId, StringComparison.Ordinal))
            {
                // On a mismatch the result is a failure, but it still carries the evaluated
                // evidence and the file sizes, so the caller can inspect what the rows produce.
                return new EnvironmentSmokeMatrixEvidenceFileResult(
                    false,
                    fullDirectory,
                    matrixPath,
                    summaryPath,
                    "Environment smoke matrix summary did not match the matrix evidence.",
                    "environment-smoke-matrix-evidence-id-mismatch",
                    evaluatedEvidence.EvidenceId,
                    GetTotalBytes(matrixPath, summaryPath),
                    false,
                    evaluatedEvidence);
            }

            // Loading never creates a directory, so directoryCreated is always false here.
            return new EnvironmentSmokeMatrixEvidenceFileResult(
                true,
                fullDirectory,
                matrixPath,
                summaryPath,
                $"Environment smoke matrix evidence loaded from {fullDirectory}.",
                string.Empty,
                evaluatedEvidence.EvidenceId,
                GetTotalBytes(matrixPath, summaryPath),
                false,
                evaluatedEvidence);
        }
        catch (Exception exception) when (
            exception is IOException
            or UnauthorizedAccessException
            or ArgumentException
            or NotSupportedException)
        {
            // Exceptions during load report the caller's original path.
            return Failure(
                "environment-smoke-matrix-evidence-load-failed",
                exception.Message,
                directoryPath);
        }
    }

    /// <summary>
    /// Writes a header, a column line, and then one row per case, with the seven columns in the
    /// same order ReadMatrixCases expects. Cleaning the fields again leaves values that are already
    /// clean unchanged.
    /// </summary>
    private IReadOnlyList<string> BuildMatrixLines(EnvironmentSmokeMatrixEvidence evidence)
    {
        List<string> lines = new()
        {
            MatrixHeader,
            "Key\tDisplayName\tCategory\tIsRequired\tPassed\tSkipped\tNote"
        };

        foreach (EnvironmentSmokeMatrixCase item in OrderCases(evidence.Cases))
        {
            lines.Add(string.Join("\t", new[]
            {
                SanitizeField(item.Key),
                SanitizeField(item.DisplayName),
                SanitizeField(item.Category),
                FormatBoolean(item.IsRequired),
                FormatBoolean(item.Passed),
                FormatBoolean(item.Skipped),
                SanitizeField(item.Note)
            }));
        }

        return lines;
    }

    /// <summary>
    /// Lines are written as name, tab, value. Load looks names up without regard to case and reads
    /// only EvidenceId and the two gate flags. The three key lists are joined with commas.
    /// </summary>
    private static IReadOnlyList<string> BuildSummaryLines(EnvironmentSmokeMatrixEvidence evidence)
    {
        return new[]
        {
            SummaryHeader,
            $"EvidenceId\t{SanitizeField(evidence.EvidenceId)}",
            $"IsReady\t{FormatBoolean(evidence.IsReady)}",
            $"MatrixComplete\t{FormatBoolean(evidence.MatrixComplete)}",
            $"DpiMatrixComplete\t{FormatBoolean(evidence.DpiMatrixComplete)}",
            $"MonitorMatrixComplete\t{FormatBoolean(evidence.MonitorMatrixComplete)}",
            $"PermissionMatrixComplete\t{FormatBoolean(evidence.PermissionMatrixComplete)}",
            $"RouteSmokeComplete\t{FormatBoolean(evidence.RouteSmokeComplete)}",
            $"CaptureGateRequested\t{FormatBoolean(evidence.CaptureGateRequested)}",
            $"InputGateRequested\t{FormatBoolean(evidence.InputGateRequested)}",
            $"CaptureInputGateMustRemainClosed\t{FormatBoolean(evidence.CaptureInputGateMustRemainClosed)}",
            $"RequiredCaseCount\t{evidence.RequiredCaseCount.ToString(CultureInfo.InvariantCulture)}",
            $"PassedRequiredCaseCount\t{evidence.PassedRequiredCaseCount.ToString(CultureInfo.InvariantCulture)}",
            $"FailedRequiredCaseCount\t{evidence.FailedRequiredCaseCount.ToString(CultureInfo.InvariantCulture)}",
            $"SkippedRequiredCaseCount\t{evidence.SkippedRequiredCaseCount.ToString(CultureInfo.InvariantCulture)}",
            $"MissingRequiredCaseCount\t{evidence.MissingRequiredCaseCount.ToString(CultureInfo.InvariantCulture)}",
            $"MissingRequiredCaseKeys\t{SanitizeField(string.Join(",", evidence.MissingRequiredCaseKeys))}",
            $"FailedRequiredCaseKeys\t{SanitizeField(string.Join(",", evidence.FailedRequiredCaseKeys))}",
            $"SkippedRequiredCaseKeys\t{SanitizeField(string.Join(",", evidence.SkippedRequiredCaseKeys))}",
            $"StopReason\t{SanitizeField(evidence.StopReason)}",
            $"Message\t{SanitizeField(evidence.Message)}"
        };
    }

    /// <summary>
    /// Cases whose key is in the required list come first, in that list's order. All other cases
    /// follow, sorted by key without regard to case. For example, with required keys [A, B], cases
    /// z, B, a are written as a, B, z, because "a" matches "A" at position 0.
    /// </summary>
    private IEnumerable<EnvironmentSmokeMatrixCase> OrderCases(IReadOnlyList<EnvironmentSmokeMatrixCase> cases)
    {
        return cases
            .OrderBy(item => GetRequiredCaseOrder(item.Key))
            .ThenBy(item => item.Key, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Linear search ignoring case. If the required list holds the same key twice, the first
    /// position wins. Any key not in the list returns Count, so it sorts after every required key.
    /// </summary>
    private int GetRequiredCaseOrder(string key)
    {
        for (int index = 0; index < evidenceService.RequiredCaseKeys.Count; index++)
        {
            if (string.Equals(evidenceService.RequiredCaseKeys[index], key, StringComparison.OrdinalIgnoreCase))
            {
                return index;
            }
        }

        return evidenceService.RequiredCaseKeys.Count;
    }

    /// <summary>
    /// Reads the whole file into memory. Blank lines are skipped, and so is any line starting with
    /// "Key" and a tab, which is treated as the column line.
    /// </summary>
    private static MatrixCaseReadResult ReadMatrixCases(string matrixPath)
    {
        string[] lines = File.ReadAllLines(matrixPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0].Trim(), MatrixHeader, StringComparison.Ordinal))
        {
            return MatrixCaseReadResult.Failure(
                "environment-smoke-matrix-evidence-matrix-header-invalid",
                "Environment smoke matrix file header was invalid.");
        }

        List<EnvironmentSmokeMatrixCase> cases = new();
        for (int index = 1; index < lines.Length; index++)
        {
            string line = lines[index];
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith("Key\t", StringComparison.Ordinal))
            {
                continue;
            }

            string[] parts = line.Split('\t');
            if (parts.Length < 7)
            {
                return MatrixCaseReadResult.Failure(
                    "environment-smoke-matrix-evidence-case-line-invalid",
                    $"Environment smoke matrix case line {index + 1} was invalid.");
            }

            // Text fields are taken exactly as stored, with no trimming. Any flag text that does
            // not parse as true becomes false.
            cases.Add(new EnvironmentSmokeMatrixCase(
                parts[0],
                parts[1],
                parts[2],
                ParseBoolean(parts[3]),
                ParseBoolean(parts[4]),
                ParseBoolean(parts[5]),
                parts[6]));
        }

        return MatrixCaseReadResult.Success(cases);
    }

    /// <summary>
    /// Builds a name-to-value map from the summary lines, ignoring case in the names. When a name
    /// appears twice, the later line wins.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        string[] lines = File.ReadAllLines(summaryPath, Encoding.UTF8);
        if (lines.Length == 0 || !string.Equals(lines[0].Trim(), SummaryHeader, StringComparison.Ordinal))
        {
            return SummaryReadResult.Failure(
                "environment-smoke-matrix-evidence-summary-header-invalid",
                "Environment smoke matrix summary file header was invalid.");
        }

        Dictionary<string, string> values = new(StringComparer.OrdinalIgnoreCase);
        for (int index = 1; index < lines.Length; index++)
        {
            string line = lines[index];
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Splitting only at the first tab keeps the rest of the line together as the value. A
            // line with no tab, or with a blank name, fails the load.
            string[] parts = line.Split(new[] { '\t' }, 2);
            if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]))
            {
                return SummaryReadResult.Failure(
                    "environment-smoke-matrix-evidence-summary-line-invalid",
                    $"Environment smoke matrix summary line {index + 1} was invalid.");
            }

            values[parts[0].Trim()] = parts[1].Trim();
        }

        return SummaryReadResult.Success(values);
    }

    /// <summary>
    /// Looks the value up by name and parses it. A name that is missing counts as false.
    /// </summary>
    private static bool ParseBoolean(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value) && ParseBoolean(value);
    }

    /// <summary>
    /// bool.TryParse accepts "True" or "False" in any letter case, with the surrounding whitespace
    /// trimmed here. Null or anything else gives false.
    /// </summary>
    private static bool ParseBoolean(string? value)
    {
        return bool.TryParse(value?.Trim(), out bool parsed) && parsed;
    }

    /// <summary>
    /// Returns an empty string when the name is missing, so callers never get null.
    /// </summary>
    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out string? value) ? value : string.Empty;
    }

    /// <summary>
    /// Line breaks and tabs would split a row or shift columns in the tab-separated files, so they
    /// become spaces. Leading and trailing spaces are trimmed. Save evaluates the sanitized cases, so
    /// the id it writes is the one Load recomputes.
    /// </summary>
    private static string SanitizeField(string? value)
    {
        return (value ?? string.Empty)
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Replace("\t", " ", StringComparison.Ordinal)
            .Trim();
    }

    /// <summary>
    /// Uses fixed text instead of culture-dependent formatting, so bool.TryParse can always read
    /// the value back.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? "True" : "False";
    }

    /// <summary>
    /// Adds up the sizes of the files that exist. A missing file counts as zero bytes.
    /// </summary>
    private static long GetTotalBytes(params string[] filePaths)
    {
        long totalBytes = 0;
        for (int index = 0; index < filePaths.Length; index++)
        {
            if (File.Exists(filePaths[index]))
            {
                totalBytes += new FileInfo(filePaths[index]).Length;
            }
        }

        return totalBytes;
    }

    /// <summary>
    /// Builds every failed result. A blank message falls back to the stop-reason code, and a null
    /// path becomes empty. The byte count is zero and directoryCreated is false.
    /// </summary>
    private static EnvironmentSmokeMatrixEvidenceFileResult Failure(
        string stopReason,
        string message,
        string directoryPath,
        string matrixPath = "",
        string summaryPath = "",
        string evidenceId = "",
        EnvironmentSmokeMatrixEvidence? evidence = null)
    {
        return new EnvironmentSmokeMatrixEvidenceFileResult(
            false,
            directoryPath ?? string.Empty,
            matrixPath,
            summaryPath,
            string.IsNullOrWhiteSpace(message) ? stopReason : message,
            stopReason,
            evidenceId,
            0L,
            false,
            evidence);
    }

    /// <summary>
    /// Holds the outcome of parsing the matrix file for Load. A failure carries an empty case list
    /// together with the stop reason and message that Load forwards.
    /// </summary>
    private sealed class MatrixCaseReadResult
    {
        private MatrixCaseReadResult(
            bool isSuccess,
            IReadOnlyList<EnvironmentSmokeMatrixCase> cases,
            string stopReason,
            string message)
        {
            IsSuccess = isSuccess;
            Cases = cases;
            StopReason = stopReason;
            Message = message;
        }

        public bool IsSuccess { get; }

        public IReadOnlyList<EnvironmentSmokeMatrixCase> Cases { get; }

        public string StopReason { get; }

        public string Message { get; }

        public static MatrixCaseReadResult Success(IReadOnlyList<EnvironmentSmokeMatrixCase> cases)
        {
            return new MatrixCaseReadResult(true, cases, string.Empty, string.Empty);
        }

        public static MatrixCaseReadResult Failure(string stopReason, string message)
        {
            return new MatrixCaseReadResult(false, Array.Empty<EnvironmentSmokeMatrixCase>(), stopReason, message);
        }
    }

    /// <summary>
    /// Holds the outcome of parsing the summary file for Load. A failure carries an empty map, and
    /// Load stops before reading any values from it.
    /// </summary>
    private sealed class SummaryReadResult
    {
        private SummaryReadResult(
            bool isSuccess,
            IReadOnlyDictionary<string, string> values,
            string stopReason,
            string message)
        {
            IsSuccess = isSuccess;
            Values = values;
            StopReason = stopReason;
            Message = message;
        }

        public bool IsSuccess { get; }

        public IReadOnlyDictionary<string, string> Values { get; }

        public string StopReason { get; }

        public string Message { get; }

        public static SummaryReadResult Success(IReadOnlyDictionary<string, string> values)
        {
            return new SummaryReadResult(true, values, string.Empty, string.Empty);
        }

        public static SummaryReadResult Failure(string stopReason, string message)
        {
            return new SummaryReadResult(false, new Dictionary<string, string>(), stopReason, message);
        }
    }
}

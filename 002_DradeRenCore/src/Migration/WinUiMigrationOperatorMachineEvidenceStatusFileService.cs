/*
 * Saves an operator-machine evidence status as two UTF-8 text files in one directory and loads it
 * back with cross-checks. The first file is a key=value summary and the second is a tab-separated
 * review table. Save hashes every status flag and item field into an evidence ID, then writes the
 * summary before the review. Load validates each file's header, shape and keys, and rebuilds the
 * status from the two review rows plus the summary Message. It then requires the stored booleans,
 * counts, item evidence IDs, stop reason and ID to agree with that rebuilt status. Save and Load
 * return failures, including caught file exceptions, as result objects built by Failure rather
 * than throwing.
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
/// Holds no instance fields and every helper is static, so one instance can serve any number of
/// directories.
/// </summary>
public sealed class WinUiMigrationOperatorMachineEvidenceStatusFileService :
    IWinUiMigrationOperatorMachineEvidenceStatusFileService
{
    /// <summary>
    /// Both files use fixed names, so a directory holds at most one saved status; Save and Load
    /// combine these names with the directory path.
    /// </summary>
    public const string SummaryFileName =
        "winui3_operator_machine_evidence_status_summary.txt";

    public const string ReviewFileName =
        "winui3_operator_machine_evidence_status_review.tsv";

    /// <summary>
    /// Must be the exact first line of the summary, because ReadSummary compares it ordinally;
    /// changing it makes previously saved summaries unreadable.
    /// </summary>
    private const string SummaryHeader =
        "#AGT_WINUI3_OPERATOR_MACHINE_EVIDENCE_STATUS_SUMMARY_V1";

    private const string ReviewHeader =
        "#AGT_WINUI3_OPERATOR_MACHINE_EVIDENCE_STATUS_REVIEW_V1";

    /// <summary>
    /// This is the exact second line of the review file. Its nine tab-separated names match the
    /// nine fields each row must split into and the order BuildReviewLines writes them.
    /// </summary>
    private const string ReviewColumns =
        "Key\tLabel\tDirectoryPath\tLoaded\tReady\tEvidenceId\tStopReason\tMessage\tDetail";

    /// <summary>
    /// Starts both the text hashed by BuildEvidenceId and the returned ID, so every ID built here
    /// begins with it.
    /// </summary>
    private const string EvidenceIdPrefix =
        "winui3-operator-machine-evidence-status-";

    /// <summary>
    /// This and the next key are the only two review rows Load accepts; BuildStatus picks each row
    /// by exact ordinal match on them.
    /// </summary>
    private const string EnvironmentSmokeMatrixKey =
        "environment-smoke-matrix";

    private const string LineCaptureBundleKey =
        "line-capture-evidence-bundle";

    /// <summary>
    /// Placed in every Failure result, so callers that display the notice still get text when no
    /// status was saved or loaded.
    /// </summary>
    private const string FailureRuntimeLibraryEvidenceNotice =
        "Runtime/library .dll files are dependency artifacts and cannot satisfy Gate 2 operator evidence, WinForms LINE real comparison evidence, Gate 7 rollback readiness evidence, Gate 8 approval evidence, final audit evidence, release tagging, or formal handoff by themselves.";

    /// <summary>
    /// ReadSummary insists on these keys, which lets TryBuildResult read them with the indexer
    /// without a lookup failing. Other keys the summary writes, such as the per-section Loaded or
    /// Detail lines, are parsed into the dictionary but are neither required nor compared.
    /// </summary>
    private static readonly string[] RequiredSummaryKeys =
    [
        "EvidenceId",
        "AllRequiredEvidenceReady",
        "RequiresRealOperatorMachineEvidence",
        "ProductionWritesRemainDisabled",
        "WinUiRealInputRemainsDisabled",
        "ProductionCutoverCommandDisabled",
        "RuntimeLibraryFilesCreateReadyEvidence",
        "RuntimeLibraryEvidenceNotice",
        "EnvironmentSmokeMatrixEvidenceId",
        "LineCaptureBundleEvidenceId",
        "ItemCount",
        "ReadyItemCount",
        "Message",
        "StopReason"
    ];

    public string GetDefaultEvidenceDirectory(
        string? localAppDataPath = null)
    {
        // A null, empty or whitespace override falls back to the user's local application data
        // folder. For example, an override of C:\Data yields
        // C:\Data\DradeRen\WinUiMigrationOperatorMachineEvidenceStatus.
        var localAppData = string.IsNullOrWhiteSpace(localAppDataPath)
            ? Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData)
            : localAppDataPath;

        return Path.Combine(
            localAppData,
            "DradeRen",
            "WinUiMigrationOperatorMachineEvidenceStatus");
    }

    /// <summary>
    /// Writes both files and returns a result carrying the status, the hashed evidence ID and the
    /// stop reason written into the summary. With overwrite false it refuses before writing
    /// anything if either file exists; with overwrite true both files are replaced.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatusFileResult Save(
        WinUiMigrationOperatorMachineEvidenceStatus status,
        string directoryPath,
        bool overwrite = false)
    {
        if (status is null)
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 operator-machine evidence status is required.",
                "winui3-operator-machine-evidence-status-missing");
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 operator-machine evidence status directory is required.",
                "winui3-operator-machine-evidence-status-directory-missing");
        }

        try
        {
            // Captured before CreateDirectory, which also succeeds on an existing directory, so
            // the result can report whether this call created it.
            var createdDirectory = !Directory.Exists(directoryPath);
            _ = Directory.CreateDirectory(directoryPath);

            var summaryPath = Path.Combine(directoryPath, SummaryFileName);
            var reviewPath = Path.Combine(directoryPath, ReviewFileName);

            // Either file alone blocks the save, so an existing lone summary or review is never
            // paired with a freshly written partner.
            if (!overwrite &&
                (File.Exists(summaryPath) || File.Exists(reviewPath)))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 operator-machine evidence status files already exist.",
                    "winui3-operator-machine-evidence-status-file-exists");
            }

            // The ID and stop reason are computed once and reused for both the summary text and
            // the returned result, so the two always agree.
            var evidenceId = BuildEvidenceId(status);
            var stopReason = GetStatusStopReason(status);

            // The summary is written before the review, so if the review write throws, the catch
            // returns a failure while the new summary stays on disk. Encoding.UTF8 writes a byte
            // order mark, which ReadAllLines with the same encoding strips before the header
            // comparison.
            File.WriteAllLines(
                summaryPath,
                BuildSummaryLines(status, evidenceId, stopReason),
                Encoding.UTF8);

            File.WriteAllLines(
                reviewPath,
                BuildReviewLines(status),
                Encoding.UTF8);

            // Sizes are read back from disk after writing, so the total includes byte order marks
            // and line terminators.
            var bytesWritten = GetTotalBytes(summaryPath, reviewPath);

            return Success(
                createdDirectory,
                directoryPath,
                summaryPath,
                reviewPath,
                bytesWritten,
                status,
                evidenceId,
                "WinUI 3 operator-machine evidence status files were saved.",
                stopReason);
        }
        catch (Exception exception)
        {
            // Paths are rebuilt here because the locals from the try block are out of scope; the
            // exception message is appended for the caller.
            return Failure(
                directoryPath,
                Path.Combine(directoryPath, SummaryFileName),
                Path.Combine(directoryPath, ReviewFileName),
                "WinUI 3 operator-machine evidence status files could not be saved: " +
                    exception.Message,
                "winui3-operator-machine-evidence-status-save-failed");
        }
    }

    /// <summary>
    /// Checks the directory and each file separately so the stop reason names the missing piece. It
    /// then validates the summary, then the review, then their agreement, and returns the first
    /// failing step's message and stop reason.
    /// </summary>
    public WinUiMigrationOperatorMachineEvidenceStatusFileResult Load(
        string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure(
                string.Empty,
                string.Empty,
                string.Empty,
                "WinUI 3 operator-machine evidence status directory is required.",
                "winui3-operator-machine-evidence-status-directory-missing");
        }

        var summaryPath = Path.Combine(directoryPath, SummaryFileName);
        var reviewPath = Path.Combine(directoryPath, ReviewFileName);

        try
        {
            // A missing directory gets its own stop reason, distinct from a missing summary or
            // review file.
            if (!Directory.Exists(directoryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 operator-machine evidence status directory was not found.",
                    "winui3-operator-machine-evidence-status-directory-not-found");
            }

            if (!File.Exists(summaryPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 operator-machine evidence status summary file was not found.",
                    "winui3-operator-machine-evidence-status-summary-file-missing");
            }

            if (!File.Exists(reviewPath))
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    "WinUI 3 operator-machine evidence status review file was not found.",
                    "winui3-operator-machine-evidence-status-review-file-missing");
            }

            // The summary is parsed first, so a review file problem is only reported once the
            // summary is well formed.
            var summaryResult = ReadSummary(summaryPath);

            if (!summaryResult.IsSuccess)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    summaryResult.Message,
                    summaryResult.StopReason);
            }

            var reviewResult = ReadReview(reviewPath);

            if (!reviewResult.IsSuccess)
            {
                return Failure(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    reviewResult.Message,
                    reviewResult.StopReason);
            }

            // result is also checked for null because the out parameter is nullable;
            // TryBuildResult assigns a value only when it returns true.
            if (!TryBuildResult(
                    directoryPath,
                    summaryPath,
                    reviewPath,
                    summaryResult.Values,
                    reviewResult.Items,
                    out var result,
                    out var message,
                    out var stopReason) ||
                result is null)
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
        catch (Exception exception)
        {
            return Failure(
                directoryPath,
                summaryPath,
                reviewPath,
                "WinUI 3 operator-machine evidence status files could not be loaded: " +
                    exception.Message,
                "winui3-operator-machine-evidence-status-load-failed");
        }
    }

    /// <summary>
    /// Yields the header, then one key=value line per field. Text values go through EscapeField so
    /// no value can split across lines, and booleans are written as True or False, which
    /// bool.TryParse reads back.
    /// </summary>
    private static IEnumerable<string> BuildSummaryLines(
        WinUiMigrationOperatorMachineEvidenceStatus status,
        string evidenceId,
        string stopReason)
    {
        yield return SummaryHeader;
        yield return "EvidenceId=" + EscapeField(evidenceId);
        yield return "AllRequiredEvidenceReady=" + FormatBoolean(status.AllRequiredEvidenceReady);
        yield return "RequiresRealOperatorMachineEvidence=" + FormatBoolean(status.RequiresRealOperatorMachineEvidence);
        yield return "ProductionWritesRemainDisabled=" + FormatBoolean(status.ProductionWritesRemainDisabled);
        yield return "WinUiRealInputRemainsDisabled=" + FormatBoolean(status.WinUiRealInputRemainsDisabled);
        yield return "ProductionCutoverCommandDisabled=" + FormatBoolean(status.ProductionCutoverCommandDisabled);
        yield return "RuntimeLibraryFilesCreateReadyEvidence=" + FormatBoolean(status.RuntimeLibraryFilesCreateReadyEvidence);
        yield return "RuntimeLibraryEvidenceNotice=" + EscapeField(status.RuntimeLibraryEvidenceNotice);

        yield return "EnvironmentSmokeMatrixEvidenceId=" + EscapeField(status.EnvironmentSmokeMatrix.EvidenceId);
        yield return "EnvironmentSmokeMatrixLoaded=" + FormatBoolean(status.EnvironmentSmokeMatrix.Loaded);
        yield return "EnvironmentSmokeMatrixReady=" + FormatBoolean(status.EnvironmentSmokeMatrix.Ready);
        yield return "EnvironmentSmokeMatrixStopReason=" + EscapeField(status.EnvironmentSmokeMatrix.StopReason);
        yield return "EnvironmentSmokeMatrixMessage=" + EscapeField(status.EnvironmentSmokeMatrix.Message);
        yield return "EnvironmentSmokeMatrixDetail=" + EscapeField(status.EnvironmentSmokeMatrix.Detail);

        yield return "LineCaptureBundleEvidenceId=" + EscapeField(status.LineCaptureBundle.EvidenceId);
        yield return "LineCaptureBundleLoaded=" + FormatBoolean(status.LineCaptureBundle.Loaded);
        yield return "LineCaptureBundleReady=" + FormatBoolean(status.LineCaptureBundle.Ready);
        yield return "LineCaptureBundleStopReason=" + EscapeField(status.LineCaptureBundle.StopReason);
        yield return "LineCaptureBundleMessage=" + EscapeField(status.LineCaptureBundle.Message);
        yield return "LineCaptureBundleDetail=" + EscapeField(status.LineCaptureBundle.Detail);

        // Counts use the invariant culture so TryReadInt32 parses them on any machine; Load
        // compares both against the rebuilt items.
        yield return "ItemCount=" + status.Items.Count.ToString(CultureInfo.InvariantCulture);
        yield return "ReadyItemCount=" + status.Items.Count(item => item.Ready).ToString(CultureInfo.InvariantCulture);
        yield return "Message=" + EscapeField(status.Message);
        // The stop reason comes from GetStatusStopReason; Load recomputes it from the rows and
        // requires an exact match.
        yield return "StopReason=" + EscapeField(stopReason);
    }

    /// <summary>
    /// Writes one row per item with nine escaped fields in ReviewColumns order. Because EscapeField
    /// removes raw tabs and line breaks, each item occupies exactly one line that splits back into
    /// nine fields.
    /// </summary>
    private static IEnumerable<string> BuildReviewLines(
        WinUiMigrationOperatorMachineEvidenceStatus status)
    {
        yield return ReviewHeader;
        yield return ReviewColumns;

        foreach (var item in status.Items)
        {
            yield return string.Join(
                "\t",
                EscapeField(item.Key),
                EscapeField(item.Label),
                EscapeField(item.DirectoryPath),
                FormatBoolean(item.Loaded),
                FormatBoolean(item.Ready),
                EscapeField(item.EvidenceId),
                EscapeField(item.StopReason),
                EscapeField(item.Message),
                EscapeField(item.Detail));
        }
    }

    /// <summary>
    /// Returns the unescaped values keyed by the text before the first '='. On failure the
    /// dictionary filled so far is still returned, though Load uses only the message and stop
    /// reason.
    /// </summary>
    private static SummaryReadResult ReadSummary(string summaryPath)
    {
        var lines = File.ReadAllLines(summaryPath, Encoding.UTF8);

        // An empty file fails here, just like a wrong first line.
        if (lines.Length == 0 ||
            !string.Equals(lines[0], SummaryHeader, StringComparison.Ordinal))
        {
            return new SummaryReadResult(
                false,
                new Dictionary<string, string>(StringComparer.Ordinal),
                "WinUI 3 operator-machine evidence status summary header is invalid.",
                "winui3-operator-machine-evidence-status-summary-header-invalid");
        }

        var values = new Dictionary<string, string>(StringComparer.Ordinal);

        // Starts after the header; blank or whitespace-only lines are skipped anywhere in the
        // file.
        for (var index = 1; index < lines.Length; index++)
        {
            var line = lines[index];

            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Only the first '=' separates key from value, so values may contain '='; for example,
            // A=b=c yields key A and value b=c. An index of 0 (empty key) or -1 (no '=') is
            // rejected.
            var separatorIndex = line.IndexOf('=');

            if (separatorIndex <= 0)
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 operator-machine evidence status summary is malformed.",
                    "winui3-operator-machine-evidence-status-summary-invalid");
            }

            var key = line[..separatorIndex];
            var value = line[(separatorIndex + 1)..];

            // A repeated key fails the whole read instead of the later value winning.
            if (values.ContainsKey(key))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 operator-machine evidence status summary has duplicate keys.",
                    "winui3-operator-machine-evidence-status-summary-invalid");
            }

            values.Add(key, UnescapeField(value));
        }

        // Required keys are checked only after every line has parsed, so a malformed or duplicate
        // line is reported ahead of a missing key.
        foreach (var requiredKey in RequiredSummaryKeys)
        {
            if (!values.ContainsKey(requiredKey))
            {
                return new SummaryReadResult(
                    false,
                    values,
                    "WinUI 3 operator-machine evidence status summary is missing required keys.",
                    "winui3-operator-machine-evidence-status-summary-invalid");
            }
        }

        return new SummaryReadResult(
            true,
            values,
            string.Empty,
            string.Empty);
    }

    /// <summary>
    /// Requires the header, the exact column line and then data rows. Blank lines are skipped, and
    /// each row must split into exactly nine fields with a non-blank first field.
    /// </summary>
    private static ReviewReadResult ReadReview(string reviewPath)
    {
        var lines = File.ReadAllLines(reviewPath, Encoding.UTF8);

        if (lines.Length == 0 ||
            !string.Equals(lines[0], ReviewHeader, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                [],
                "WinUI 3 operator-machine evidence status review header is invalid.",
                "winui3-operator-machine-evidence-status-review-header-invalid");
        }

        if (lines.Length < 2 ||
            !string.Equals(lines[1], ReviewColumns, StringComparison.Ordinal))
        {
            return new ReviewReadResult(
                false,
                [],
                "WinUI 3 operator-machine evidence status review columns are invalid.",
                "winui3-operator-machine-evidence-status-review-invalid");
        }

        // keys tracks unescaped row keys for the uniqueness check and the required-row check at
        // the end.
        var items = new List<WinUiMigrationOperatorMachineEvidenceStatusItem>();
        var keys = new HashSet<string>(StringComparer.Ordinal);

        for (var index = 2; index < lines.Length; index++)
        {
            var line = lines[index];

            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // Splitting on raw tabs is reliable because EscapeField wrote any tab inside a value
            // as a backslash followed by t.
            var fields = line.Split('\t');

            if (fields.Length != 9 || string.IsNullOrWhiteSpace(fields[0]))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 operator-machine evidence status review row is malformed.",
                    "winui3-operator-machine-evidence-status-review-row-invalid");
            }

            // Uniqueness is checked on the unescaped key, the same form BuildStatus matches on.
            var key = UnescapeField(fields[0]);

            if (!keys.Add(key))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 operator-machine evidence status review row keys must be unique.",
                    "winui3-operator-machine-evidence-status-review-invalid");
            }

            // Both Loaded and Ready must parse; a single bad value rejects the row and the file.
            if (!TryReadBoolean(fields[3], out var loaded) ||
                !TryReadBoolean(fields[4], out var ready))
            {
                return new ReviewReadResult(
                    false,
                    items,
                    "WinUI 3 operator-machine evidence status review boolean values are invalid.",
                    "winui3-operator-machine-evidence-status-review-boolean-invalid");
            }

            items.Add(
                new WinUiMigrationOperatorMachineEvidenceStatusItem(
                    key,
                    UnescapeField(fields[1]),
                    UnescapeField(fields[2]),
                    loaded,
                    ready,
                    UnescapeField(fields[5]),
                    UnescapeField(fields[6]),
                    UnescapeField(fields[7]),
                    UnescapeField(fields[8])));
        }

        // Exactly two rows are required and both known keys must be present; with unique keys this
        // means one row of each, which the Single calls in BuildStatus depend on.
        if (items.Count != 2 ||
            !keys.Contains(EnvironmentSmokeMatrixKey) ||
            !keys.Contains(LineCaptureBundleKey))
        {
            return new ReviewReadResult(
                false,
                items,
                "WinUI 3 operator-machine evidence status review is missing required rows.",
                "winui3-operator-machine-evidence-status-review-missing-row");
        }

        return new ReviewReadResult(
            true,
            items,
            string.Empty,
            string.Empty);
    }

    /// <summary>
    /// Rebuilds the status from the review rows and the summary Message, then checks the summary
    /// against it in a fixed order. The order is parsing, safety locks, runtime/library boundary,
    /// evidence ID, then remaining state. The first failing check sets message and stopReason and
    /// returns false, leaving result null.
    /// </summary>
    private static bool TryBuildResult(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        IReadOnlyDictionary<string, string> values,
        IReadOnlyList<WinUiMigrationOperatorMachineEvidenceStatusItem> items,
        out WinUiMigrationOperatorMachineEvidenceStatusFileResult? result,
        out string message,
        out string stopReason)
    {
        // The outs are assigned up front so every false return leaves them defined.
        result = null;
        message = string.Empty;
        stopReason = string.Empty;

        // The indexer cannot miss here because ReadSummary required these keys; any unparsable
        // boolean or count fails as summary-invalid.
        if (!TryReadBoolean(values["AllRequiredEvidenceReady"], out var allRequiredEvidenceReady) ||
            !TryReadBoolean(values["RequiresRealOperatorMachineEvidence"], out var requiresRealOperatorMachineEvidence) ||
            !TryReadBoolean(values["ProductionWritesRemainDisabled"], out var productionWritesRemainDisabled) ||
            !TryReadBoolean(values["WinUiRealInputRemainsDisabled"], out var winUiRealInputRemainsDisabled) ||
            !TryReadBoolean(values["ProductionCutoverCommandDisabled"], out var productionCutoverCommandDisabled) ||
            !TryReadBoolean(values["RuntimeLibraryFilesCreateReadyEvidence"], out var runtimeLibraryFilesCreateReadyEvidence) ||
            !TryReadInt32(values["ItemCount"], out var expectedItemCount) ||
            !TryReadInt32(values["ReadyItemCount"], out var expectedReadyItemCount))
        {
            message = "WinUI 3 operator-machine evidence status summary values are invalid.";
            stopReason = "winui3-operator-machine-evidence-status-summary-invalid";
            return false;
        }

        // All three lock flags must read True; a summary with any of them False is rejected
        // whatever the rows say.
        if (!productionWritesRemainDisabled ||
            !winUiRealInputRemainsDisabled ||
            !productionCutoverCommandDisabled)
        {
            message = "WinUI 3 operator-machine evidence status safety locks are invalid.";
            stopReason = "winui3-operator-machine-evidence-status-safety-lock-invalid";
            return false;
        }

        // Only the rows and the Message line feed the rebuilt status; every other summary value is
        // compared against what the status type exposes for them.
        var status = BuildStatus(items, values["Message"]);

        if (runtimeLibraryFilesCreateReadyEvidence != status.RuntimeLibraryFilesCreateReadyEvidence ||
            !string.Equals(
                values["RuntimeLibraryEvidenceNotice"],
                status.RuntimeLibraryEvidenceNotice,
                StringComparison.Ordinal))
        {
            message = "WinUI 3 operator-machine evidence status runtime/library evidence boundary is invalid.";
            stopReason = "winui3-operator-machine-evidence-status-runtime-library-boundary-invalid";
            return false;
        }

        var evidenceId = values["EvidenceId"];
        // Recomputing the hash means any edit to a row field or to Message without a matching ID
        // change fails here.
        var expectedEvidenceId = BuildEvidenceId(status);

        // Equality with a freshly built ID already implies the prefix, so both kinds of mismatch
        // share the id-mismatch stop reason.
        if (!evidenceId.StartsWith(
                EvidenceIdPrefix,
                StringComparison.Ordinal) ||
            !string.Equals(
                evidenceId,
                expectedEvidenceId,
                StringComparison.Ordinal))
        {
            message = "WinUI 3 operator-machine evidence status evidence ID does not match review rows.";
            stopReason = "winui3-operator-machine-evidence-status-id-mismatch";
            return false;
        }

        var itemCount = status.Items.Count;
        var readyItemCount = status.Items.Count(item => item.Ready);
        // The stored flags, counts and both item evidence IDs must equal the rebuilt values. The
        // stored StopReason must also equal what GetStatusStopReason derives from the rows now.
        if (allRequiredEvidenceReady != status.AllRequiredEvidenceReady ||
            requiresRealOperatorMachineEvidence != status.RequiresRealOperatorMachineEvidence ||
            expectedItemCount != itemCount ||
            expectedReadyItemCount != readyItemCount ||
            !string.Equals(
                values["EnvironmentSmokeMatrixEvidenceId"],
                status.EnvironmentSmokeMatrix.EvidenceId,
                StringComparison.Ordinal) ||
            !string.Equals(
                values["LineCaptureBundleEvidenceId"],
                status.LineCaptureBundle.EvidenceId,
                StringComparison.Ordinal) ||
            !string.Equals(
                values["StopReason"],
                GetStatusStopReason(status),
                StringComparison.Ordinal))
        {
            message = "WinUI 3 operator-machine evidence status summary does not match review rows.";
            stopReason = "winui3-operator-machine-evidence-status-state-mismatch";
            return false;
        }

        // createdDirectory is false on load. The stored StopReason is returned, which the previous
        // check proved equal to the recomputed one.
        result = Success(
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            GetTotalBytes(summaryPath, reviewPath),
            status,
            evidenceId,
            "WinUI 3 operator-machine evidence status files were loaded.",
            values["StopReason"]);

        return true;
    }

    /// <summary>
    /// Single finds exactly one match per key because ReadReview accepted only one row of each; the
    /// status type receives the two rows and the message.
    /// </summary>
    private static WinUiMigrationOperatorMachineEvidenceStatus BuildStatus(
        IReadOnlyList<WinUiMigrationOperatorMachineEvidenceStatusItem> items,
        string message)
    {
        var environmentSmokeMatrix = items.Single(item =>
            string.Equals(
                item.Key,
                EnvironmentSmokeMatrixKey,
                StringComparison.Ordinal));
        var lineCaptureBundle = items.Single(item =>
            string.Equals(
                item.Key,
                LineCaptureBundleKey,
                StringComparison.Ordinal));

        return new WinUiMigrationOperatorMachineEvidenceStatus(
            environmentSmokeMatrix,
            lineCaptureBundle,
            message);
    }

    /// <summary>
    /// Hashes each status flag, the notice, the message and nine lines per item with SHA-256,
    /// keeping the first 8 bytes as 16 lowercase hex digits after the prefix. Items are sorted by
    /// key so item order does not change the ID. Raw values are hashed rather than escaped ones, so
    /// Load, which unescapes, reproduces the ID.
    /// </summary>
    private static string BuildEvidenceId(
        WinUiMigrationOperatorMachineEvidenceStatus status)
    {
        var builder = new StringBuilder();

        // Each value is followed by a line break so adjacent values do not run together in the
        // hashed text.
        _ = builder.AppendLine(EvidenceIdPrefix);
        _ = builder.AppendLine(FormatBoolean(status.AllRequiredEvidenceReady));
        _ = builder.AppendLine(FormatBoolean(status.RequiresRealOperatorMachineEvidence));
        _ = builder.AppendLine(FormatBoolean(status.ProductionWritesRemainDisabled));
        _ = builder.AppendLine(FormatBoolean(status.WinUiRealInputRemainsDisabled));
        _ = builder.AppendLine(FormatBoolean(status.ProductionCutoverCommandDisabled));
        _ = builder.AppendLine(FormatBoolean(status.RuntimeLibraryFilesCreateReadyEvidence));
        _ = builder.AppendLine(status.RuntimeLibraryEvidenceNotice);
        _ = builder.AppendLine(status.Message);

        // Ordinal ordering hashes environment-smoke-matrix before line-capture-evidence-bundle
        // regardless of culture.
        foreach (var item in status.Items.OrderBy(
            value => value.Key,
            StringComparer.Ordinal))
        {
            _ = builder.AppendLine(item.Key);
            _ = builder.AppendLine(item.Label);
            _ = builder.AppendLine(item.DirectoryPath);
            _ = builder.AppendLine(FormatBoolean(item.Loaded));
            _ = builder.AppendLine(FormatBoolean(item.Ready));
            _ = builder.AppendLine(item.EvidenceId);
            _ = builder.AppendLine(item.StopReason);
            _ = builder.AppendLine(item.Message);
            _ = builder.AppendLine(item.Detail);
        }

        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
        var hashText = new StringBuilder(16);

        // x2 pads each byte to two digits, so bytes 0x0a and 0xff become 0a and ff, and eight
        // bytes always give 16 characters.
        for (var index = 0; index < 8; index++)
        {
            _ = hashText.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return EvidenceIdPrefix + hashText;
    }

    /// <summary>
    /// Returns empty when all required evidence is ready. Otherwise it returns the first non-blank
    /// item stop reason in Items order, or operator-machine-evidence-required when every item's is
    /// blank; for example, stop reasons of empty and X give X.
    /// </summary>
    private static string GetStatusStopReason(
        WinUiMigrationOperatorMachineEvidenceStatus status)
    {
        if (status.AllRequiredEvidenceReady)
        {
            return string.Empty;
        }

        return status.Items
                .Select(item => item.StopReason)
                .FirstOrDefault(stopReason => !string.IsNullOrWhiteSpace(stopReason)) ??
            "operator-machine-evidence-required";
    }

    /// <summary>
    /// Copies the status flags, counts and both item evidence IDs into the result so callers can
    /// read them without the status; the ready count is recounted from Items.
    /// </summary>
    private static WinUiMigrationOperatorMachineEvidenceStatusFileResult Success(
        bool createdDirectory,
        string directoryPath,
        string summaryPath,
        string reviewPath,
        long bytesWritten,
        WinUiMigrationOperatorMachineEvidenceStatus status,
        string evidenceId,
        string message,
        string stopReason)
    {
        return new WinUiMigrationOperatorMachineEvidenceStatusFileResult(
            true,
            createdDirectory,
            directoryPath,
            summaryPath,
            reviewPath,
            bytesWritten,
            status,
            status.AllRequiredEvidenceReady,
            status.RequiresRealOperatorMachineEvidence,
            status.ProductionWritesRemainDisabled,
            status.WinUiRealInputRemainsDisabled,
            status.ProductionCutoverCommandDisabled,
            status.RuntimeLibraryFilesCreateReadyEvidence,
            status.RuntimeLibraryEvidenceNotice,
            status.EnvironmentSmokeMatrix.EvidenceId,
            status.LineCaptureBundle.EvidenceId,
            status.Items.Count,
            status.Items.Count(item => item.Ready),
            evidenceId,
            message,
            stopReason);
    }

    /// <summary>
    /// Returns no status, zero bytes, zero counts and empty IDs with fixed defaults. The defaults
    /// are: not ready, real evidence still required, all three locks reported disabled,
    /// runtime/library files not creating ready evidence, and the failure notice.
    /// </summary>
    private static WinUiMigrationOperatorMachineEvidenceStatusFileResult Failure(
        string directoryPath,
        string summaryPath,
        string reviewPath,
        string message,
        string stopReason)
    {
        return new WinUiMigrationOperatorMachineEvidenceStatusFileResult(
            false,
            false,
            directoryPath,
            summaryPath,
            reviewPath,
            0,
            null,
            false,
            true,
            true,
            true,
            true,
            false,
            FailureRuntimeLibraryEvidenceNotice,
            string.Empty,
            string.Empty,
            0,
            0,
            string.Empty,
            message,
            stopReason);
    }

    /// <summary>
    /// bool.TryParse accepts True or False in any letter case; values such as 1 or yes fail.
    /// </summary>
    private static bool TryReadBoolean(string value, out bool result)
    {
        return bool.TryParse(value, out result);
    }

    /// <summary>
    /// Invariant culture with NumberStyles.Integer allows a sign and surrounding whitespace but no
    /// group separators, matching how counts are written.
    /// </summary>
    private static bool TryReadInt32(string value, out int result)
    {
        return int.TryParse(
            value,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out result);
    }

    /// <summary>
    /// TrueString and FalseString are True and False whatever the culture, which keeps the files
    /// and the hashed text identical across machines.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? bool.TrueString : bool.FalseString;
    }

    /// <summary>
    /// Backslash is doubled first, because otherwise the backslashes inserted for tabs and line
    /// breaks would be doubled too. For example, a\b becomes a\\b, and a tab becomes a backslash
    /// followed by t. Null becomes empty.
    /// </summary>
    private static string EscapeField(string? value)
    {
        return (value ?? string.Empty)
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace("\t", "\\t", StringComparison.Ordinal)
            .Replace("\r", "\\r", StringComparison.Ordinal)
            .Replace("\n", "\\n", StringComparison.Ordinal);
    }

    /// <summary>
    /// Reverses EscapeField by reading a backslash together with the next character; a doubled
    /// backslash, t, r and n map back. Any other escaped character is kept without its backslash.
    /// Null yields empty.
    /// </summary>
    private static string UnescapeField(string? value)
    {
        var builder = new StringBuilder(value?.Length ?? 0);
        var text = value ?? string.Empty;

        for (var index = 0; index < text.Length; index++)
        {
            var current = text[index];

            // The second condition keeps a final lone backslash literally instead of reading past
            // the end.
            if (current != '\\' || index == text.Length - 1)
            {
                builder.Append(current);
                continue;
            }

            index++;

            _ = builder.Append(text[index] switch
            {
                '\\' => '\\',
                't' => '\t',
                'r' => '\r',
                'n' => '\n',
                _ => text[index]
            });
        }

        return builder.ToString();
    }

    /// <summary>
    /// Sums the lengths of the paths that exist; missing files count as zero, so the total is 0
    /// when neither file exists.
    /// </summary>
    private static long GetTotalBytes(params string[] paths)
    {
        return paths
            .Where(File.Exists)
            .Select(path => new FileInfo(path).Length)
            .Sum();
    }

    /// <summary>
    /// Outcome of ReadSummary; Values holds what was parsed even when IsSuccess is false.
    /// </summary>
    private sealed class SummaryReadResult
    {
        public SummaryReadResult(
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
    }

    /// <summary>
    /// Outcome of ReadReview; Items holds the rows accepted before any failure.
    /// </summary>
    private sealed class ReviewReadResult
    {
        public ReviewReadResult(
            bool isSuccess,
            IReadOnlyList<WinUiMigrationOperatorMachineEvidenceStatusItem> items,
            string message,
            string stopReason)
        {
            IsSuccess = isSuccess;
            Items = items;
            Message = message;
            StopReason = stopReason;
        }

        public bool IsSuccess { get; }

        public IReadOnlyList<WinUiMigrationOperatorMachineEvidenceStatusItem> Items { get; }

        public string Message { get; }

        public string StopReason { get; }
    }
}

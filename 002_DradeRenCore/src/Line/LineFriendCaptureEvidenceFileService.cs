/*
 * Saves and reloads a three-file LINE capture evidence bundle: a friend list, a scan status table
 * and a parity gate summary, all kept in one directory. Save first checks that the caller's three
 * evidence objects succeeded and refer to each other. It then rebuilds the friend list and scan
 * status against the bundle's own file names, runs the parity gate again on that rebuilt pair, and
 * writes the three files only if the gate passes. Load requires all three files, parses the friend
 * list and then the scan status against it, and recomputes the gate instead of reading the stored
 * summary. Both methods return a result object rather than throwing for the I/O, access, argument
 * and not-supported exceptions they catch.
 */
using System.Globalization;

namespace DradeRen.Core.Line;

public sealed class LineFriendCaptureEvidenceFileService : ILineFriendCaptureEvidenceFileService
{
    /// <summary>
    /// Folder names that GetDefaultEvidenceDirectory appends under whichever root it picks.
    /// </summary>
    private const string DefaultAppFolderName = "DradeRen";
    private const string DefaultEvidenceFolderName = "LineCaptureEvidence";
    /// <summary>
    /// Fixed file names. Save and Load both build their paths from these, so a bundle is found only
    /// through its directory, and the written scan status stores these bare names as its list and
    /// status paths.
    /// </summary>
    private const string FriendListFileName = "line_friends.txt";
    private const string ScanStatusFileName = "line_friends_capture_status.txt";
    private const string ParityGateFileName = "line_capture_parity_gate.txt";
    /// <summary>
    /// First line of the parity gate summary file. The scan status file gets its own separate
    /// header in BuildScanStatusLines.
    /// </summary>
    private const string ParityGateHeader = "#AGT_LINE_CAPTURE_PARITY_GATE_V1";

    /// <summary>
    /// Parsers and the gate evaluator. All parsing and gate decisions in Save and Load go through
    /// these, so a substitute passed to the second constructor changes both operations.
    /// </summary>
    private readonly ILineFriendListEvidenceService friendListEvidenceService;
    private readonly ILineFriendScanStatusEvidenceService scanStatusEvidenceService;
    private readonly ILineFriendCaptureParityGateEvidenceService captureParityGateEvidenceService;

    /// <summary>
    /// Wires in the concrete list, status and gate services.
    /// </summary>
    public LineFriendCaptureEvidenceFileService()
        : this(new LineFriendListEvidenceService(), new LineFriendScanStatusEvidenceService(), new LineFriendCaptureParityGateEvidenceService())
    {
    }

    /// <summary>
    /// Stores the services without checking them. A null service fails only when Save or Load first
    /// calls it, and the resulting exception is not one of the types their catch filters turn into
    /// a result.
    /// </summary>
    public LineFriendCaptureEvidenceFileService(
        ILineFriendListEvidenceService friendListEvidenceService,
        ILineFriendScanStatusEvidenceService scanStatusEvidenceService,
        ILineFriendCaptureParityGateEvidenceService captureParityGateEvidenceService)
    {
        this.friendListEvidenceService = friendListEvidenceService;
        this.scanStatusEvidenceService = scanStatusEvidenceService;
        this.captureParityGateEvidenceService = captureParityGateEvidenceService;
    }

    /// <summary>
    /// Picks the root in three steps: the trimmed baseDirectory when it has non-blank text, else
    /// the local application data folder, else the temp path. For example, a base of "  evidence "
    /// yields evidence, DradeRen and LineCaptureEvidence combined into one relative path. The
    /// folder is not created here; Save creates it.
    /// </summary>
    public string GetDefaultEvidenceDirectory(string? baseDirectory = null)
    {
        var root = string.Empty;
        if (!string.IsNullOrWhiteSpace(baseDirectory))
        {
            root = baseDirectory!.Trim();
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            // GetFolderPath returns an empty string when the special folder is unavailable, which
            // is why the temp path fallback follows.
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        if (string.IsNullOrWhiteSpace(root))
        {
            root = Path.GetTempPath();
        }

        return Path.Combine(root, DefaultAppFolderName, DefaultEvidenceFolderName);
    }

    /// <summary>
    /// Writes the bundle into directoryPath. With overwrite false, an existing copy of any one of
    /// the three files stops the save before anything is written. The returned result carries the
    /// rebuilt evidence and its IDs, not the objects passed in, so callers should read IDs from the
    /// result.
    /// </summary>
    public LineFriendCaptureEvidenceFileResult Save(
        LineFriendListEvidence friendListEvidence,
        LineFriendScanStatusEvidence scanStatusEvidence,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        string directoryPath,
        bool overwrite = true)
    {
        // Returns a stop-reason code, or an empty string when every check passes. The
        // null-conditional IDs below are needed because the failing check may be a null argument.
        var validationFailure = ValidateSaveInput(friendListEvidence, scanStatusEvidence, captureParityGateEvidence, directoryPath);
        if (!string.IsNullOrWhiteSpace(validationFailure))
        {
            return Failure(
                validationFailure,
                "LINE capture evidence bundle was not saved: " + validationFailure + ".",
                directoryPath,
                evidenceId: captureParityGateEvidence?.EvidenceId ?? string.Empty,
                friendListEvidenceId: friendListEvidence?.EvidenceId ?? string.Empty,
                scanStatusEvidenceId: scanStatusEvidence?.EvidenceId ?? string.Empty);
        }

        try
        {
            // Trimming before GetFullPath keeps leading and trailing spaces out of the folder
            // name. A relative path resolves against the process's current directory.
            var fullDirectory = Path.GetFullPath(directoryPath.Trim());
            // Recorded before CreateDirectory so the result can report whether this call made the
            // folder. CreateDirectory does nothing for a folder that already exists.
            var createdDirectory = !Directory.Exists(fullDirectory);
            Directory.CreateDirectory(fullDirectory);

            var friendListPath = Path.Combine(fullDirectory, FriendListFileName);
            var scanStatusPath = Path.Combine(fullDirectory, ScanStatusFileName);
            var parityGatePath = Path.Combine(fullDirectory, ParityGateFileName);
            // All three names are checked, so even a partial earlier bundle is protected. The
            // refusal result still lists the intended paths and the caller's own evidence.
            if (!overwrite && (File.Exists(friendListPath) || File.Exists(scanStatusPath) || File.Exists(parityGatePath)))
            {
                return new LineFriendCaptureEvidenceFileResult(
                    isSuccess: false,
                    directoryPath: fullDirectory,
                    friendListPath: friendListPath,
                    scanStatusPath: scanStatusPath,
                    captureParityGatePath: parityGatePath,
                    message: "One or more LINE capture evidence bundle files already exist.",
                    stopReason: "line-capture-evidence-file-exists",
                    evidenceId: captureParityGateEvidence.EvidenceId,
                    friendListEvidenceId: friendListEvidence.EvidenceId,
                    scanStatusEvidenceId: scanStatusEvidence.EvidenceId,
                    totalBytes: 0,
                    createdDirectory: createdDirectory,
                    friendListEvidence: friendListEvidence,
                    scanStatusEvidence: scanStatusEvidence,
                    captureParityGateEvidence: captureParityGateEvidence);
            }

            // Re-parses the friend list from its own SaveLines with the target path. The saved
            // evidence then describes the file about to be written, not the place the lines came
            // from.
            var bundleFriendListEvidence = friendListEvidenceService.BuildEvidenceFromLines(friendListEvidence.SaveLines, friendListPath);
            // Rebuilt after the list because it takes its friend and duplicate counts from the
            // rebuilt list.
            var bundleScanStatusEvidence = BuildBundleScanStatusEvidence(scanStatusEvidence, bundleFriendListEvidence);
            // The gate is evaluated again on the rebuilt pair. The caller's gate only had to pass
            // validation and is never written.
            var bundleParityGateEvidence = captureParityGateEvidenceService.Evaluate(bundleFriendListEvidence, bundleScanStatusEvidence);
            // A blocked gate returns before any file is written, although the directory may
            // already have been created above.
            if (!bundleParityGateEvidence.IsReady)
            {
                return new LineFriendCaptureEvidenceFileResult(
                    isSuccess: false,
                    directoryPath: fullDirectory,
                    friendListPath: friendListPath,
                    scanStatusPath: scanStatusPath,
                    captureParityGatePath: parityGatePath,
                    message: bundleParityGateEvidence.Message,
                    stopReason: bundleParityGateEvidence.StopReason,
                    evidenceId: bundleParityGateEvidence.EvidenceId,
                    friendListEvidenceId: bundleFriendListEvidence.EvidenceId,
                    scanStatusEvidenceId: bundleScanStatusEvidence.EvidenceId,
                    totalBytes: 0,
                    createdDirectory: createdDirectory,
                    friendListEvidence: bundleFriendListEvidence,
                    scanStatusEvidence: bundleScanStatusEvidence,
                    captureParityGateEvidence: bundleParityGateEvidence);
            }

            // Files are written in list, status, gate order. If a later write throws, the earlier
            // files stay on disk and the catch returns a failure. Encoding.UTF8 writes a byte
            // order mark, which totalBytes includes.
            File.WriteAllLines(friendListPath, bundleFriendListEvidence.SaveLines, System.Text.Encoding.UTF8);
            File.WriteAllLines(scanStatusPath, BuildScanStatusLines(bundleScanStatusEvidence), System.Text.Encoding.UTF8);
            File.WriteAllLines(parityGatePath, BuildParityGateLines(bundleParityGateEvidence), System.Text.Encoding.UTF8);
            // Sizes are read back from disk after writing, so the total reflects line endings and
            // the preamble exactly as stored.
            var totalBytes = new FileInfo(friendListPath).Length + new FileInfo(scanStatusPath).Length + new FileInfo(parityGatePath).Length;
            // Success carries an empty stop reason and the rebuilt gate's ID rather than the ID of
            // the gate the caller passed in.
            return new LineFriendCaptureEvidenceFileResult(
                isSuccess: true,
                directoryPath: fullDirectory,
                friendListPath: friendListPath,
                scanStatusPath: scanStatusPath,
                captureParityGatePath: parityGatePath,
                message: "LINE capture evidence bundle saved to " + fullDirectory + ".",
                stopReason: string.Empty,
                evidenceId: bundleParityGateEvidence.EvidenceId,
                friendListEvidenceId: bundleFriendListEvidence.EvidenceId,
                scanStatusEvidenceId: bundleScanStatusEvidence.EvidenceId,
                totalBytes: totalBytes,
                createdDirectory: createdDirectory,
                friendListEvidence: bundleFriendListEvidence,
                scanStatusEvidence: bundleScanStatusEvidence,
                captureParityGateEvidence: bundleParityGateEvidence);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            // Only the four exception types in the filter become a failure result; any other
            // exception propagates. The raw directoryPath is reported because the full path may
            // never have been computed.
            return Failure(
                "line-capture-evidence-save-failed",
                ex.Message,
                directoryPath,
                evidenceId: captureParityGateEvidence?.EvidenceId ?? string.Empty,
                friendListEvidenceId: friendListEvidence?.EvidenceId ?? string.Empty,
                scanStatusEvidenceId: scanStatusEvidence?.EvidenceId ?? string.Empty);
        }
    }

    /// <summary>
    /// Reads a bundle back and judges it again. The three files are checked in list, status, gate
    /// order, so the stop reason names the first missing one. The stored gate file is only checked
    /// for existence and counted in totalBytes; readiness comes from a fresh Evaluate.
    /// </summary>
    public LineFriendCaptureEvidenceFileResult Load(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return Failure("line-capture-evidence-directory-missing", "No LINE capture evidence directory was provided.", directoryPath);
        }

        try
        {
            // Resolved the same way as in Save, so the same input string finds the folder that
            // Save wrote.
            var fullDirectory = Path.GetFullPath(directoryPath.Trim());
            if (!Directory.Exists(fullDirectory))
            {
                return Failure("line-capture-evidence-directory-not-found", "LINE capture evidence directory was not found: " + fullDirectory + ".", fullDirectory);
            }

            var friendListPath = Path.Combine(fullDirectory, FriendListFileName);
            var scanStatusPath = Path.Combine(fullDirectory, ScanStatusFileName);
            var parityGatePath = Path.Combine(fullDirectory, ParityGateFileName);
            if (!File.Exists(friendListPath))
            {
                return Failure("line-capture-evidence-friend-list-file-missing", "LINE friend list evidence file was not found: " + friendListPath + ".", fullDirectory, friendListPath, scanStatusPath, parityGatePath);
            }

            if (!File.Exists(scanStatusPath))
            {
                return Failure("line-capture-evidence-scan-status-file-missing", "LINE scan status evidence file was not found: " + scanStatusPath + ".", fullDirectory, friendListPath, scanStatusPath, parityGatePath);
            }

            if (!File.Exists(parityGatePath))
            {
                return Failure("line-capture-evidence-parity-gate-file-missing", "LINE capture parity gate summary file was not found: " + parityGatePath + ".", fullDirectory, friendListPath, scanStatusPath, parityGatePath);
            }

            var friendListEvidence = friendListEvidenceService.LoadEvidence(friendListPath);
            // The status loader takes the parsed list as input, so the list must be loaded first.
            var scanStatusEvidence = scanStatusEvidenceService.LoadEvidence(scanStatusPath, friendListEvidence);
            var parityGateEvidence = captureParityGateEvidenceService.Evaluate(friendListEvidence, scanStatusEvidence);
            // A blocked gate still returns all three parsed objects and the file sizes, so a
            // caller can show why the bundle failed.
            if (!parityGateEvidence.IsReady)
            {
                return new LineFriendCaptureEvidenceFileResult(
                    isSuccess: false,
                    directoryPath: fullDirectory,
                    friendListPath: friendListPath,
                    scanStatusPath: scanStatusPath,
                    captureParityGatePath: parityGatePath,
                    message: parityGateEvidence.Message,
                    stopReason: parityGateEvidence.StopReason,
                    evidenceId: parityGateEvidence.EvidenceId,
                    friendListEvidenceId: friendListEvidence.EvidenceId,
                    scanStatusEvidenceId: scanStatusEvidence.EvidenceId,
                    totalBytes: GetTotalBytes(friendListPath, scanStatusPath, parityGatePath),
                    createdDirectory: false,
                    friendListEvidence: friendListEvidence,
                    scanStatusEvidence: scanStatusEvidence,
                    captureParityGateEvidence: parityGateEvidence);
            }

            return new LineFriendCaptureEvidenceFileResult(
                isSuccess: true,
                directoryPath: fullDirectory,
                friendListPath: friendListPath,
                scanStatusPath: scanStatusPath,
                captureParityGatePath: parityGatePath,
                message: "LINE capture evidence bundle loaded from " + fullDirectory + ".",
                stopReason: string.Empty,
                evidenceId: parityGateEvidence.EvidenceId,
                friendListEvidenceId: friendListEvidence.EvidenceId,
                scanStatusEvidenceId: scanStatusEvidence.EvidenceId,
                totalBytes: GetTotalBytes(friendListPath, scanStatusPath, parityGatePath),
                createdDirectory: false,
                friendListEvidence: friendListEvidence,
                scanStatusEvidence: scanStatusEvidence,
                captureParityGateEvidence: parityGateEvidence);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            // Failures caught here carry no parsed evidence, only the reason code, the exception
            // message and the raw directory string.
            return Failure("line-capture-evidence-load-failed", ex.Message, directoryPath);
        }
    }

    /// <summary>
    /// Checks the inputs in a fixed order and returns the first failing reason, or an empty string.
    /// When list or status evidence reports failure, its own StopReason is passed through, with a
    /// generic code used only if that reason is blank. The directory is checked last, so a blank
    /// path together with bad evidence reports the evidence problem.
    /// </summary>
    private static string ValidateSaveInput(
        LineFriendListEvidence friendListEvidence,
        LineFriendScanStatusEvidence scanStatusEvidence,
        LineFriendCaptureParityGateEvidence captureParityGateEvidence,
        string directoryPath)
    {
        if (friendListEvidence == null)
        {
            return "line-capture-evidence-friend-list-missing";
        }

        if (!friendListEvidence.IsSuccess)
        {
            return string.IsNullOrWhiteSpace(friendListEvidence.StopReason) ? "line-capture-evidence-friend-list-unavailable" : friendListEvidence.StopReason;
        }

        if (friendListEvidence.SaveLines.Count == 0)
        {
            return "line-capture-evidence-friend-list-lines-missing";
        }

        if (scanStatusEvidence == null)
        {
            return "line-capture-evidence-scan-status-missing";
        }

        if (!scanStatusEvidence.IsSuccess)
        {
            return string.IsNullOrWhiteSpace(scanStatusEvidence.StopReason) ? "line-capture-evidence-scan-status-unavailable" : scanStatusEvidence.StopReason;
        }

        if (captureParityGateEvidence == null)
        {
            return "line-capture-evidence-parity-gate-missing";
        }

        if (!captureParityGateEvidence.IsReady)
        {
            return string.IsNullOrWhiteSpace(captureParityGateEvidence.StopReason) ? "line-capture-evidence-parity-gate-blocked" : captureParityGateEvidence.StopReason;
        }

        // The gate must have been computed from exactly these two evidence objects. The comparison
        // is ordinal, so IDs that differ only in letter case do not match.
        if (!string.Equals(captureParityGateEvidence.FriendListEvidenceId, friendListEvidence.EvidenceId, StringComparison.Ordinal)
            || !string.Equals(captureParityGateEvidence.ScanStatusEvidenceId, scanStatusEvidence.EvidenceId, StringComparison.Ordinal))
        {
            return "line-capture-evidence-parity-gate-mismatch";
        }

        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return "line-capture-evidence-directory-missing";
        }

        return string.Empty;
    }

    /// <summary>
    /// Builds the scan status that goes into the bundle from a case-insensitive copy of the
    /// original values. The list and status paths are replaced with the bare bundle file names, and
    /// the friend and duplicate counts are replaced with the rebuilt list's counts. For example, a
    /// status that recorded 120 friends, paired with a rebuilt list of 118, is rendered with
    /// TotalFriends 118. The lines are then parsed back through the status service, using the
    /// bundle's file name as the path.
    /// </summary>
    private LineFriendScanStatusEvidence BuildBundleScanStatusEvidence(
        LineFriendScanStatusEvidence evidence,
        LineFriendListEvidence bundleFriendListEvidence)
    {
        var values = CopyScanStatusValues(evidence);
        values["ListPath"] = FriendListFileName;
        values["StatusPath"] = ScanStatusFileName;
        values["TotalFriends"] = bundleFriendListEvidence.TotalCount.ToString(CultureInfo.InvariantCulture);
        values["DuplicateFriends"] = bundleFriendListEvidence.DuplicateLineCount.ToString(CultureInfo.InvariantCulture);
        return scanStatusEvidenceService.BuildEvidenceFromLines(BuildScanStatusLines(values), ScanStatusFileName, bundleFriendListEvidence);
    }

    /// <summary>
    /// Renders a status evidence object as file lines, and raw Values take priority. EnsureValue
    /// fills a key from the typed property only when no entry with that key, in any letter case,
    /// already exists. Numbers are formatted culture-invariantly so the file reads the same on
    /// every machine.
    /// </summary>
    private static IReadOnlyList<string> BuildScanStatusLines(LineFriendScanStatusEvidence evidence)
    {
        var values = CopyScanStatusValues(evidence);
        EnsureValue(values, "CreatedAt", evidence.CreatedAt);
        EnsureValue(values, "ListPath", evidence.ListPath);
        EnsureValue(values, "StatusPath", evidence.StatusPath);
        EnsureValue(values, "Adopted", FormatBoolean(evidence.Adopted));
        EnsureValue(values, "ScannedCategories", evidence.ScannedCategories.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "CompletedCategories", evidence.CompletedCategories.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "TotalFriends", evidence.TotalFriends.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "DuplicateFriends", evidence.DuplicateFriends.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "SwitchFailed", evidence.SwitchFailed.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "StoppedBeforeEnd", evidence.StoppedBeforeEnd.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "CurrentListFallback", evidence.CurrentListFallback.ToString(CultureInfo.InvariantCulture));
        EnsureValue(values, "Note", evidence.Note);
        return BuildScanStatusLines(values);
    }

    /// <summary>
    /// The OrdinalIgnoreCase comparer makes keys that differ only in case share one slot, and the
    /// one enumerated later keeps its value.
    /// </summary>
    private static Dictionary<string, string> CopyScanStatusValues(LineFriendScanStatusEvidence evidence)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in evidence.Values)
        {
            values[pair.Key] = pair.Value;
        }

        return values;
    }

    /// <summary>
    /// Emits the fixed header, then one key, tab, value line per entry, sorted case-insensitively
    /// by key, so equal values always give identical file text. SanitizeField keeps each entry on
    /// one line with a single tab separator.
    /// </summary>
    private static IReadOnlyList<string> BuildScanStatusLines(IReadOnlyDictionary<string, string> values)
    {
        List<string> lines = new List<string> { "#AGT_LINE_FRIENDS_CAPTURE_STATUS_V1" };
        foreach (var pair in values.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase))
        {
            lines.Add(SanitizeField(pair.Key) + "\t" + SanitizeField(pair.Value));
        }

        return lines;
    }

    /// <summary>
    /// Lays out the gate in a fixed order, one tab-separated field per line. Only the string fields
    /// need sanitizing, because booleans and integers cannot contain tabs or line breaks.
    /// </summary>
    private static IReadOnlyList<string> BuildParityGateLines(LineFriendCaptureParityGateEvidence evidence)
    {
        return new[]
        {
            ParityGateHeader,
            "EvidenceId\t" + SanitizeField(evidence.EvidenceId),
            "FriendListEvidenceId\t" + SanitizeField(evidence.FriendListEvidenceId),
            "ScanStatusEvidenceId\t" + SanitizeField(evidence.ScanStatusEvidenceId),
            "IsReady\t" + FormatBoolean(evidence.IsReady),
            "WinUiRealInputMustRemainDisabled\t" + FormatBoolean(evidence.WinUiRealInputMustRemainDisabled),
            "FriendListReady\t" + FormatBoolean(evidence.FriendListReady),
            "ScanStatusReady\t" + FormatBoolean(evidence.ScanStatusReady),
            "StatusAdopted\t" + FormatBoolean(evidence.StatusAdopted),
            "CategoryCompletionComplete\t" + FormatBoolean(evidence.CategoryCompletionComplete),
            "CompletionNotePresent\t" + FormatBoolean(evidence.CompletionNotePresent),
            "FriendCountMatches\t" + FormatBoolean(evidence.FriendCountMatches),
            "DuplicateCountMatches\t" + FormatBoolean(evidence.DuplicateCountMatches),
            "NoSwitchFailures\t" + FormatBoolean(evidence.NoSwitchFailures),
            "NoEarlyStop\t" + FormatBoolean(evidence.NoEarlyStop),
            "NoCurrentListFallback\t" + FormatBoolean(evidence.NoCurrentListFallback),
            "VerifiedFullCapture\t" + FormatBoolean(evidence.VerifiedFullCapture),
            "FriendListCount\t" + evidence.FriendListCount.ToString(CultureInfo.InvariantCulture),
            "ScanStatusFriendCount\t" + evidence.ScanStatusFriendCount.ToString(CultureInfo.InvariantCulture),
            "FriendListDuplicateCount\t" + evidence.FriendListDuplicateCount.ToString(CultureInfo.InvariantCulture),
            "ScanStatusDuplicateCount\t" + evidence.ScanStatusDuplicateCount.ToString(CultureInfo.InvariantCulture),
            "ScannedCategories\t" + evidence.ScannedCategories.ToString(CultureInfo.InvariantCulture),
            "CompletedCategories\t" + evidence.CompletedCategories.ToString(CultureInfo.InvariantCulture),
            "StopReason\t" + SanitizeField(evidence.StopReason),
            "Message\t" + SanitizeField(evidence.Message)
        };
    }

    /// <summary>
    /// Adds the key only when it is absent, so an existing value is never replaced, even an empty
    /// one. A null value is stored as an empty string.
    /// </summary>
    private static void EnsureValue(IDictionary<string, string> values, string key, string value)
    {
        if (values.ContainsKey(key))
        {
            return;
        }

        values[key] = value ?? string.Empty;
    }

    /// <summary>
    /// Replaces carriage returns, line feeds and tabs with spaces, then trims. A value such as "a",
    /// tab, "b", line feed becomes "a b" and so cannot split a record or add a column. Null becomes
    /// an empty string.
    /// </summary>
    private static string SanitizeField(string? value)
    {
        return (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ").Trim();
    }

    /// <summary>
    /// Fixed spellings for every boolean written to the bundle files.
    /// </summary>
    private static string FormatBoolean(bool value)
    {
        return value ? "True" : "False";
    }

    /// <summary>
    /// Sums the sizes of the files that exist and skips missing ones, so a file removed between
    /// Load's existence checks and this call counts as zero bytes.
    /// </summary>
    private static long GetTotalBytes(params string[] filePaths)
    {
        long total = 0;
        for (int i = 0; i < filePaths.Length; i++)
        {
            if (File.Exists(filePaths[i]))
            {
                total += new FileInfo(filePaths[i]).Length;
            }
        }

        return total;
    }

    /// <summary>
    /// Builds a failed result with no evidence objects, zero bytes and createdDirectory false. A
    /// blank message falls back to the stop reason, a null directory becomes empty, and paths and
    /// IDs default to empty when not supplied.
    /// </summary>
    private static LineFriendCaptureEvidenceFileResult Failure(
        string stopReason,
        string message,
        string? directoryPath,
        string friendListPath = "",
        string scanStatusPath = "",
        string parityGatePath = "",
        string evidenceId = "",
        string friendListEvidenceId = "",
        string scanStatusEvidenceId = "")
    {
        return new LineFriendCaptureEvidenceFileResult(
            isSuccess: false,
            directoryPath: directoryPath ?? string.Empty,
            friendListPath: friendListPath,
            scanStatusPath: scanStatusPath,
            captureParityGatePath: parityGatePath,
            message: string.IsNullOrWhiteSpace(message) ? stopReason : message,
            stopReason: stopReason,
            evidenceId: evidenceId,
            friendListEvidenceId: friendListEvidenceId,
            scanStatusEvidenceId: scanStatusEvidenceId,
            totalBytes: 0,
            createdDirectory: false,
            friendListEvidence: null,
            scanStatusEvidence: null,
            captureParityGateEvidence: null);
    }
}

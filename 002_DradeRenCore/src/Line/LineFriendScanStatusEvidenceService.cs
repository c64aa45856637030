/*
 * Turns a scan status file into LineFriendScanStatusEvidence without throwing for expected
 * problems. LoadDefaultEvidence picks the first existing candidate path and passes it to
 * LoadEvidence. LoadEvidence reads the file as UTF-8 lines and passes them to
 * BuildEvidenceFromLines. Each earlier exit returns a CreateFailure result instead.
 * BuildEvidenceFromLines parses the tab-separated values, and ReadCount and ReadBoolean collect
 * bad keys into one shared list. It then picks at most one stop reason and hashes the typed values
 * into the evidence id. The service keeps no state between calls.
 */
using System.Globalization;
using System.IO;
using System.Text;
using DradeRen.Core.Run;

namespace DradeRen.Core.Line;

/// <summary>
/// Reads the scan status file the friend scan writes beside the friend list: a header line, then
/// one "Key\tValue" line per value. The evidence is bound to the friend list it was loaded with.
/// </summary>
public sealed class LineFriendScanStatusEvidenceService : ILineFriendScanStatusEvidenceService
{
    /// <summary>
    /// The first line is matched against this after trimming and ignoring case. The header is also
    /// the first line hashed into every evidence id, so changing it changes all ids.
    /// </summary>
    public const string FileHeader = "#AGT_LINE_FRIENDS_CAPTURE_STATUS_V1";

    private const string FileName = "line_friends_capture_status.txt";
    private const string LineFriendsFolderName = "LineFriends";

    /// <summary>
    /// Looks beside the loaded friend list first, then in the settings root's friend list folder.
    /// </summary>
    public LineFriendScanStatusEvidence LoadDefaultEvidence(string settingsRootPath, LineFriendListEvidence friendListEvidence)
    {
        // Candidates keep insertion order, so the folder of the loaded friend list is checked
        // before settingsRoot/LineFriends. AddCandidate drops a second path that equals the first
        // when case is ignored.
        var candidates = new List<string>();
        var listPath = friendListEvidence.SourcePath;
        if (!string.IsNullOrWhiteSpace(listPath))
        {
            // A list path with no directory part yields an empty directory, and the candidate
            // becomes the bare file name, resolved against the current directory.
            AddCandidate(candidates, Path.Combine(Path.GetDirectoryName(listPath) ?? string.Empty, FileName));
        }

        if (!string.IsNullOrWhiteSpace(settingsRootPath))
        {
            AddCandidate(candidates, Path.Combine(settingsRootPath, LineFriendsFolderName, FileName));
        }

        for (var index = 0; index < candidates.Count; index++)
        {
            if (File.Exists(candidates[index]))
            {
                return LoadEvidence(candidates[index], friendListEvidence);
            }
        }

        // The failure carries the first candidate as its source path, or an empty string when
        // neither input produced a path.
        var message = candidates.Count == 0
            ? "No LINE scan status path could be resolved."
            : $"LINE scan status was not found. Checked {candidates.Count} path(s).";
        return CreateFailure(message, candidates.Count > 0 ? candidates[0] : string.Empty, "line-friend-scan-status-not-found", friendListEvidence);
    }

    public LineFriendScanStatusEvidence LoadEvidence(string filePath, LineFriendListEvidence friendListEvidence)
    {
        var sourcePath = filePath ?? string.Empty;
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return CreateFailure("No LINE scan status path was provided.", sourcePath, "line-friend-scan-status-path-empty", friendListEvidence);
        }

        if (!File.Exists(sourcePath))
        {
            return CreateFailure("LINE scan status was not found: " + sourcePath, sourcePath, "line-friend-scan-status-not-found", friendListEvidence);
        }

        // Only IOException and UnauthorizedAccessException become a read-failed result, and any
        // other exception propagates. A file deleted between File.Exists and the read throws
        // FileNotFoundException, an IOException, so it lands here too.
        try
        {
            return BuildEvidenceFromLines(File.ReadAllLines(sourcePath, Encoding.UTF8), sourcePath, friendListEvidence);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return CreateFailure("Unable to read LINE scan status: " + ex.Message, sourcePath, "line-friend-scan-status-read-failed", friendListEvidence);
        }
    }

    /// <summary>
    /// A readable status is a success; one that shows an incomplete scan keeps a stop reason, so it
    /// is not a verified full capture. The id hashes the typed values and the bound friend list id,
    /// not the path, so a saved and reloaded status keeps its id.
    /// </summary>
    public LineFriendScanStatusEvidence BuildEvidenceFromLines(IEnumerable<string> lines, string sourcePath, LineFriendListEvidence friendListEvidence)
    {
        // The lines are materialised once because they are indexed below. Null input becomes an
        // empty array and gets the "empty" stop reason.
        var sourceLines = lines?.ToArray() ?? Array.Empty<string>();
        var isStatusFormat = sourceLines.Length > 0
            && string.Equals((sourceLines[0] ?? string.Empty).Trim(), FileHeader, StringComparison.OrdinalIgnoreCase);
        if (!isStatusFormat)
        {
            return CreateFailure(
                sourceLines.Length == 0 ? "LINE scan status is empty." : "LINE scan status does not start with " + FileHeader + ".",
                sourcePath,
                sourceLines.Length == 0 ? "line-friend-scan-status-empty" : "line-friend-scan-status-format-unknown",
                friendListEvidence);
        }

        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Index 0 is the header and is skipped. A line with no tab, or with a tab in first
        // position, is ignored. Keys match case-insensitively, and a repeated key keeps its last
        // value. Only the first tab splits a line, so values may contain further tabs.
        for (var index = 1; index < sourceLines.Length; index++)
        {
            var line = sourceLines[index] ?? string.Empty;
            var tabIndex = line.IndexOf('\t');
            if (tabIndex <= 0)
            {
                continue;
            }

            values[line.Substring(0, tabIndex).Trim()] = line.Substring(tabIndex + 1).Trim();
        }

        // ReadCount and ReadBoolean append a key here only when it is present but unparsable, so
        // the message lists bad keys in read order.
        var invalidKeys = new List<string>();
        var adopted = ReadBoolean(values, "Adopted", invalidKeys);
        var scannedCategories = ReadCount(values, "ScannedCategories", invalidKeys);
        var completedCategories = ReadCount(values, "CompletedCategories", invalidKeys);
        var totalFriends = ReadCount(values, "TotalFriends", invalidKeys);
        var duplicateFriends = ReadCount(values, "DuplicateFriends", invalidKeys);
        var switchFailed = ReadCount(values, "SwitchFailed", invalidKeys);
        var stoppedBeforeEnd = ReadCount(values, "StoppedBeforeEnd", invalidKeys);
        var currentListFallback = ReadCount(values, "CurrentListFallback", invalidKeys);
        var note = GetValue(values, "Note");
        var listPath = GetValue(values, "ListPath");
        var statusPath = GetValue(values, "StatusPath");
        var createdAt = GetValue(values, "CreatedAt");
        // friendListEvidence must not be null, since its EvidenceId is read here and in
        // CreateFailure.
        var friendListEvidenceId = friendListEvidence.EvidenceId;

        string stopReason;
        string message;
        // Invalid values outrank every scan check: isSuccess becomes false and no completeness
        // stop reason is chosen.
        if (invalidKeys.Count > 0)
        {
            stopReason = "line-friend-scan-status-value-invalid";
            message = "LINE scan status has invalid value(s): " + string.Join(", ", invalidKeys) + ".";
        }
        else
        {
            // The first matching test wins. Adopted True with ScannedCategories 3,
            // CompletedCategories 3, SwitchFailed 1 and StoppedBeforeEnd 2 gives only
            // "switch-failed". ScannedCategories 0 counts as incomplete even when
            // CompletedCategories is also 0.
            stopReason = !adopted ? "line-friend-scan-status-not-adopted"
                : scannedCategories == 0 || completedCategories != scannedCategories ? "line-friend-scan-status-category-incomplete"
                : switchFailed > 0 ? "line-friend-scan-status-switch-failed"
                : stoppedBeforeEnd > 0 ? "line-friend-scan-status-stopped-before-end"
                : currentListFallback > 0 ? "line-friend-scan-status-current-list-fallback"
                : string.Empty;
            // A stop reason is only appended to the message; isSuccess stays true, so callers must
            // check StopReason to tell a full capture from a partial one.
            message = $"LINE scan status evidence is ready: categories {completedCategories}/{scannedCategories}, {totalFriends} friend(s), {duplicateFriends} duplicate(s)."
                + (stopReason.Length == 0 ? string.Empty : " The scan was not a full capture (" + stopReason + ").");
        }

        // Only typed values are hashed, not raw lines. "true" and "TRUE" both hash as "True", and
        // "+7" and "7" both hash as 7. Unknown keys and line order do not affect the id. Invalid
        // values hash as their fallbacks, 0 or False. Including the friend list id means the same
        // file bound to another list gets a different id.
        var evidenceId = CreateEvidenceId(new[]
        {
            FileHeader,
            "Adopted\t" + adopted,
            "ScannedCategories\t" + scannedCategories.ToString(CultureInfo.InvariantCulture),
            "CompletedCategories\t" + completedCategories.ToString(CultureInfo.InvariantCulture),
            "TotalFriends\t" + totalFriends.ToString(CultureInfo.InvariantCulture),
            "DuplicateFriends\t" + duplicateFriends.ToString(CultureInfo.InvariantCulture),
            "SwitchFailed\t" + switchFailed.ToString(CultureInfo.InvariantCulture),
            "StoppedBeforeEnd\t" + stoppedBeforeEnd.ToString(CultureInfo.InvariantCulture),
            "CurrentListFallback\t" + currentListFallback.ToString(CultureInfo.InvariantCulture),
            "Note\t" + note,
            "ListPath\t" + listPath,
            "StatusPath\t" + statusPath,
            "CreatedAt\t" + createdAt,
            "FriendListEvidenceId\t" + friendListEvidenceId
        });

        return new LineFriendScanStatusEvidence(
            isSuccess: invalidKeys.Count == 0,
            message: message,
            values: values,
            isStatusFormat: true,
            sourceLineCount: sourceLines.Length - 1,
            adopted: adopted,
            scannedCategories: scannedCategories,
            completedCategories: completedCategories,
            totalFriends: totalFriends,
            duplicateFriends: duplicateFriends,
            switchFailed: switchFailed,
            stoppedBeforeEnd: stoppedBeforeEnd,
            currentListFallback: currentListFallback,
            note: note,
            listPath: listPath,
            statusPath: statusPath,
            createdAt: createdAt,
            evidenceId: evidenceId,
            sourcePath: sourcePath,
            stopReason: stopReason,
            friendListEvidenceId: friendListEvidenceId);
    }

    /// <summary>
    /// A failure id hashes only the header and the stop reason, so two failures with the same
    /// reason share an id whatever their path or message.
    /// </summary>
    private static LineFriendScanStatusEvidence CreateFailure(string message, string sourcePath, string stopReason, LineFriendListEvidence friendListEvidence)
    {
        return new LineFriendScanStatusEvidence(
            isSuccess: false,
            message: message,
            values: new Dictionary<string, string>(),
            isStatusFormat: false,
            sourceLineCount: 0,
            adopted: false,
            scannedCategories: 0,
            completedCategories: 0,
            totalFriends: 0,
            duplicateFriends: 0,
            switchFailed: 0,
            stoppedBeforeEnd: 0,
            currentListFallback: 0,
            note: string.Empty,
            evidenceId: CreateEvidenceId(new[] { FileHeader, "StopReason\t" + stopReason }),
            sourcePath: sourcePath,
            stopReason: stopReason,
            friendListEvidenceId: friendListEvidence.EvidenceId);
    }

    private static void AddCandidate(ICollection<string> candidates, string path)
    {
        if (!candidates.Any(candidate => string.Equals(candidate, path, StringComparison.OrdinalIgnoreCase)))
        {
            candidates.Add(path);
        }
    }

    private static string GetValue(IReadOnlyDictionary<string, string> values, string key)
    {
        return values.TryGetValue(key, out var value) ? value : string.Empty;
    }

    /// <summary>
    /// A missing count reads as zero; a count that is present but not a whole number is invalid.
    /// </summary>
    private static int ReadCount(IReadOnlyDictionary<string, string> values, string key, ICollection<string> invalidKeys)
    {
        var value = GetValue(values, key);
        if (value.Length == 0)
        {
            return 0;
        }

        // NumberStyles.Integer allows surrounding whitespace and a sign, so "+5" reads as 5. "-1"
        // parses but is rejected, and "3.0" does not parse at all.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) && parsed >= 0)
        {
            return parsed;
        }

        // The key is recorded, and 0 is returned so the rest of the parse can go on.
        invalidKeys.Add(key);
        return 0;
    }

    private static bool ReadBoolean(IReadOnlyDictionary<string, string> values, string key, ICollection<string> invalidKeys)
    {
        var value = GetValue(values, key);
        if (value.Length == 0)
        {
            return false;
        }

        // bool.TryParse accepts "True" or "false" in any case, with surrounding whitespace, but
        // rejects "1" or "yes". A missing Adopted reads as false, which leads to the not-adopted
        // stop reason.
        if (bool.TryParse(value, out var parsed))
        {
            return parsed;
        }

        invalidKeys.Add(key);
        return false;
    }

    /// <summary>
    /// SHA-256 of the LF-joined lines as UTF-8, first 8 bytes as hex, like the friend list id.
    /// </summary>
    private static string CreateEvidenceId(IReadOnlyList<string> lines)
    {
        return RunEvidenceIdHash.Create("line-friend-scan-status-", string.Join("\n", lines), 16);
    }
}

/*
 * Reads a saved LINE friend list from disk and turns it into an immutable evidence record with
 * normalized entries, categories, counters and a content hash. LoadDefaultEvidence asks
 * GetDefaultListPathCandidates for paths and passes the first existing one to LoadEvidence.
 * LoadEvidence reads the file and hands its lines to BuildEvidenceFromLines. That method parses
 * either the tab-separated V2 format or a plain one-name-per-line list. Every line passes through
 * AddEntry, which normalizes it, filters it and removes duplicates. The accepted entries are then
 * rendered back into save and export lines, and the save lines are hashed into the evidence id.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.Line;

/// <summary>
/// Snapshot of one load attempt. Failures carry empty lists and zero counts, and a stop reason says
/// why the load stopped.
/// </summary>
public sealed class LineFriendListEvidence
{
    public LineFriendListEvidence(
        bool isSuccess,
        string message,
        IReadOnlyList<LineFriendListEntry> entries,
        IReadOnlyList<string> categories,
        IReadOnlyList<string> saveLines,
        IReadOnlyList<string> exportLines,
        int sourceLineCount,
        int acceptedLineCount,
        int duplicateLineCount,
        int invalidLineCount,
        bool isV2,
        string evidenceId = "",
        string sourcePath = "",
        string stopReason = "")
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        // ToArray copies each incoming list, so later changes to the caller's list do not reach
        // this record, and a null list becomes an empty one.
        Entries = entries?.ToArray() ?? Array.Empty<LineFriendListEntry>();
        Categories = categories?.ToArray() ?? Array.Empty<string>();
        SaveLines = saveLines?.ToArray() ?? Array.Empty<string>();
        ExportLines = exportLines?.ToArray() ?? Array.Empty<string>();
        // Negative counts are clamped to zero, so every counter here is at least 0.
        SourceLineCount = Math.Max(0, sourceLineCount);
        AcceptedLineCount = Math.Max(0, acceptedLineCount);
        DuplicateLineCount = Math.Max(0, duplicateLineCount);
        InvalidLineCount = Math.Max(0, invalidLineCount);
        IsV2 = isV2;
        EvidenceId = evidenceId ?? string.Empty;
        SourcePath = sourcePath ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
    }

    public bool IsSuccess { get; }
    public string Message { get; }
    public IReadOnlyList<LineFriendListEntry> Entries { get; }
    public IReadOnlyList<string> Categories { get; }
    public IReadOnlyList<string> SaveLines { get; }
    public IReadOnlyList<string> ExportLines { get; }
    public int SourceLineCount { get; }
    public int AcceptedLineCount { get; }
    public int DuplicateLineCount { get; }
    public int InvalidLineCount { get; }
    public bool IsV2 { get; }
    public string EvidenceId { get; }
    public string SourcePath { get; }
    public string StopReason { get; }
    public int TotalCount => Entries.Count;
    public int CategoryCount => Categories.Count;
}

/// <summary>
/// Stateless: all parsing state lives in locals passed by ref into the static helpers, so one
/// instance can serve any number of loads.
/// </summary>
public sealed class LineFriendListEvidenceService : ILineFriendListEvidenceService
{
    /// <summary>
    /// Used for V2 lines without a tab, for blank categories, and for every line of the legacy
    /// format. Because it is always a known category, a name equal to it is rejected.
    /// </summary>
    public const string DefaultCategory = "全部";
    /// <summary>
    /// When this is the trimmed first line, compared case-insensitively, the file takes the V2
    /// path. BuildSaveLines writes it first, so saved output reloads as V2.
    /// </summary>
    public const string FileHeader = "#AGT_LINE_FRIENDS_V2";

    private const string FileName = "line_friends.txt";
    private const string LineFriendsFolderName = "LineFriends";

    public LineFriendListEvidence LoadDefaultEvidence(string settingsRootPath = "")
    {
        var candidates = GetDefaultListPathCandidates(settingsRootPath);
        // Candidates are checked in the order GetDefaultListPathCandidates returns them, and the
        // first existing file wins even if it then fails to parse.
        for (var index = 0; index < candidates.Count; index++)
        {
            if (File.Exists(candidates[index]))
            {
                return LoadEvidence(candidates[index]);
            }
        }

        var message = candidates.Count == 0
            ? "No saved LINE friend list path could be resolved."
            : $"Saved LINE friend list was not found. Checked {candidates.Count} path(s).";

        return new LineFriendListEvidence(
            isSuccess: false,
            message: message,
            entries: Array.Empty<LineFriendListEntry>(),
            categories: Array.Empty<string>(),
            saveLines: Array.Empty<string>(),
            exportLines: Array.Empty<string>(),
            sourceLineCount: 0,
            acceptedLineCount: 0,
            duplicateLineCount: 0,
            invalidLineCount: 0,
            isV2: false,
            evidenceId: CreateEvidenceId(Array.Empty<string>()),
            sourcePath: candidates.Count > 0 ? candidates[0] : string.Empty,
            stopReason: "line-friend-list-not-found");
    }

    public LineFriendListEvidence LoadEvidence(string filePath)
    {
        var sourcePath = filePath ?? string.Empty;
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return CreateLoadFailure("No saved LINE friend list path was provided.", sourcePath, "line-friend-list-path-empty");
        }

        if (!File.Exists(sourcePath))
        {
            return CreateLoadFailure("Saved LINE friend list was not found: " + sourcePath, sourcePath, "line-friend-list-not-found");
        }

        try
        {
            // Only IO and access errors are turned into failure evidence; any other exception from
            // reading propagates to the caller.
            var lines = File.ReadAllLines(sourcePath, Encoding.UTF8);
            return BuildEvidenceFromLines(lines, sourcePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return CreateLoadFailure("Unable to read saved LINE friend list: " + ex.Message, sourcePath, "line-friend-list-read-failed");
        }
    }

    public LineFriendListEvidence BuildEvidenceFromLines(IEnumerable<string> lines, string sourcePath = "")
    {
        var sourceLines = lines?.ToArray() ?? Array.Empty<string>();
        var entries = new List<LineFriendListEntry>();
        var categories = new List<string>();
        var seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var acceptedLineCount = 0;
        var duplicateLineCount = 0;
        var invalidLineCount = 0;

        // Null lines are treated as empty everywhere, so a null first line simply makes the file
        // legacy format.
        var isV2 = sourceLines.Length > 0 &&
                   string.Equals((sourceLines[0] ?? string.Empty).Trim(), FileHeader, StringComparison.OrdinalIgnoreCase);

        if (isV2)
        {
            for (var index = 1; index < sourceLines.Length; index++)
            {
                // Trim removes a leading tab too, so "\tBob" has no tab left and lands in the
                // default category.
                var line = (sourceLines[index] ?? string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                // Splits at the first tab only: "Work\tAnn\tB" gives category "Work" and name
                // "Ann\tB". NormalizeName later turns that name into "Ann B".
                var tabIndex = line.IndexOf('\t');
                var category = tabIndex >= 0 ? line.Substring(0, tabIndex) : DefaultCategory;
                var name = tabIndex >= 0 ? line.Substring(tabIndex + 1) : line;
                AddEntry(category, name, entries, categories, seenKeys, ref acceptedLineCount, ref duplicateLineCount, ref invalidLineCount);
            }
        }
        else
        {
            // ParseNameLines already drops lines that fail the name filter, so AddEntry here only
            // counts duplicates and acceptances.
            var names = ParseNameLines(string.Join("\n", sourceLines));
            for (var index = 0; index < names.Count; index++)
            {
                AddEntry(
                    DefaultCategory,
                    names[index],
                    entries,
                    categories,
                    seenKeys,
                    ref acceptedLineCount,
                    ref duplicateLineCount,
                    ref invalidLineCount);
            }

            var nonEmptyLines = sourceLines.Count(line => !string.IsNullOrWhiteSpace(line));
            // Non-empty lines that produced no name are counted as invalid. For example, with 5
            // non-empty lines of which 3 names survive, 2 are added here.
            invalidLineCount += Math.Max(0, nonEmptyLines - names.Count);
        }

        var saveLines = BuildSaveLines(entries);
        var exportLines = BuildExportLines(entries);
        // The id hashes the normalized save lines, so two files differing only in spacing,
        // zero-width characters or duplicates get the same id.
        var evidenceId = CreateEvidenceId(saveLines);
        var message = entries.Count == 0
            ? "Saved LINE friend list was read, but no valid friend names were found."
            : $"Saved LINE friend list evidence is ready: {entries.Count} friend(s), {categories.Count} categor(ies).";

        // Success means at least one entry was accepted. An empty result still returns all its
        // counters, with stop reason "line-friend-list-empty".
        return new LineFriendListEvidence(
            isSuccess: entries.Count > 0,
            message: message,
            entries: entries,
            categories: categories,
            saveLines: saveLines,
            exportLines: exportLines,
            sourceLineCount: isV2 ? Math.Max(0, sourceLines.Length - 1) : sourceLines.Length,
            acceptedLineCount: acceptedLineCount,
            duplicateLineCount: duplicateLineCount,
            invalidLineCount: invalidLineCount,
            isV2: isV2,
            evidenceId: evidenceId,
            sourcePath: sourcePath,
            stopReason: entries.Count > 0 ? string.Empty : "line-friend-list-empty");
    }

    /// <summary>
    /// Order: the settings root first, then AppData\AGT and AppData\DradeRen, then folders one and
    /// two levels below each of those two. Each candidate is
    /// "&lt;folder&gt;\LineFriends\line_friends.txt".
    /// </summary>
    public IReadOnlyList<string> GetDefaultListPathCandidates(string settingsRootPath = "")
    {
        var candidates = new List<string>();
        AddCandidate(candidates, CombineListPath(settingsRootPath));

        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        AddCandidate(candidates, CombineListPath(Path.Combine(appData, "AGT")));
        AddCandidate(candidates, CombineListPath(Path.Combine(appData, "DradeRen")));
        AddVersionedCandidates(candidates, Path.Combine(appData, "AGT"));
        AddVersionedCandidates(candidates, Path.Combine(appData, "DradeRen"));
        return candidates;
    }

    private static LineFriendListEvidence CreateLoadFailure(string message, string sourcePath, string stopReason)
    {
        // Every failure hashes empty content, so all failures share one evidence id.
        return new LineFriendListEvidence(
            isSuccess: false,
            message: message,
            entries: Array.Empty<LineFriendListEntry>(),
            categories: Array.Empty<string>(),
            saveLines: Array.Empty<string>(),
            exportLines: Array.Empty<string>(),
            sourceLineCount: 0,
            acceptedLineCount: 0,
            duplicateLineCount: 0,
            invalidLineCount: 0,
            isV2: false,
            evidenceId: CreateEvidenceId(Array.Empty<string>()),
            sourcePath: sourcePath,
            stopReason: stopReason);
    }

    private static void AddVersionedCandidates(ICollection<string> candidates, string rootPath)
    {
        if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
        {
            return;
        }

        try
        {
            // An IO or access error stops the scan without an exception, but keeps whatever
            // candidates were added before it.
            foreach (var versionDirectory in Directory.GetDirectories(rootPath))
            {
                AddCandidate(candidates, CombineListPath(versionDirectory));

                foreach (var nestedDirectory in Directory.GetDirectories(versionDirectory))
                {
                    AddCandidate(candidates, CombineListPath(nestedDirectory));
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    private static string CombineListPath(string rootPath)
    {
        // A blank root yields an empty string, which AddCandidate discards, so an empty settings
        // root adds no candidate.
        return string.IsNullOrWhiteSpace(rootPath)
            ? string.Empty
            : Path.Combine(rootPath, LineFriendsFolderName, FileName);
    }

    private static void AddCandidate(ICollection<string> candidates, string path)
    {
        // Paths are compared case-insensitively, so a settings root that equals AppData\AGT is
        // listed only once.
        if (string.IsNullOrWhiteSpace(path) || candidates.Any(candidate => string.Equals(candidate, path, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        candidates.Add(path);
    }

    private static void AddEntry(
        string category,
        string name,
        ICollection<LineFriendListEntry> entries,
        ICollection<string> categories,
        ISet<string> seenKeys,
        ref int acceptedLineCount,
        ref int duplicateLineCount,
        ref int invalidLineCount)
    {
        // The category is registered before the name is checked. A category therefore appears in
        // the category list even when none of its lines is accepted.
        var normalizedCategory = NormalizeCategory(category);
        AddKnownCategory(categories, normalizedCategory);
        var normalizedName = NormalizeName(name);
        // The name is checked against every category registered so far, including this line's own,
        // so a V2 line "Work\tWork" counts as invalid.
        if (!IsCandidateName(normalizedName, categories))
        {
            invalidLineCount++;
            return;
        }

        var key = GetEntryKey(normalizedCategory, normalizedName);
        if (string.IsNullOrWhiteSpace(key))
        {
            invalidLineCount++;
            return;
        }

        // Duplicates are detected by key, across all categories seen in this load. The first
        // occurrence is kept and later ones only increment the counter.
        if (!seenKeys.Add(key))
        {
            duplicateLineCount++;
            return;
        }

        entries.Add(new LineFriendListEntry(normalizedCategory, normalizedName, key));
        acceptedLineCount++;
    }

    private static IReadOnlyList<string> ParseNameLines(string text)
    {
        var names = new List<string>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return names;
        }

        // CRLF and lone CR are turned into LF before splitting. RemoveEmptyEntries then drops the
        // blank lines.
        var normalized = text.Replace("\r\n", "\n").Replace('\r', '\n');
        var lines = normalized.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (var index = 0; index < lines.Length; index++)
        {
            var value = NormalizeName(lines[index]);
            if (IsCandidateName(value, new[] { DefaultCategory }))
            {
                names.Add(value);
            }
        }

        return names;
    }

    private static IReadOnlyList<string> BuildSaveLines(IReadOnlyList<LineFriendListEntry> entries)
    {
        var lines = new List<string> { FileHeader };
        for (var index = 0; index < entries.Count; index++)
        {
            // Category and name are each sanitized, so the single tab is the only separator and
            // the line parses back to the same entry.
            lines.Add(SanitizeSaveText(entries[index].Category) + "\t" + SanitizeSaveText(entries[index].Name));
        }

        return lines;
    }

    private static IReadOnlyList<string> BuildExportLines(IReadOnlyList<LineFriendListEntry> entries)
    {
        // Same body as BuildSaveLines but with a column header instead of FileHeader, so export
        // output reloads as legacy format rather than V2.
        var lines = new List<string> { "Category\tName" };
        for (var index = 0; index < entries.Count; index++)
        {
            lines.Add(SanitizeSaveText(entries[index].Category) + "\t" + SanitizeSaveText(entries[index].Name));
        }

        return lines;
    }

    private static string SanitizeSaveText(string text)
    {
        // Removing CR, LF and tab keeps each entry on one line with exactly one tab separator.
        return NormalizeName(text).Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
    }

    private static string NormalizeCategory(string text)
    {
        var normalized = NormalizeName(text);
        return string.IsNullOrWhiteSpace(normalized) ? DefaultCategory : normalized;
    }

    private static string NormalizeName(string text)
    {
        if (text is null)
        {
            return string.Empty;
        }

        // Removes zero-width space, non-joiner and joiner, and turns tabs into spaces. For
        // example, "  A\t\tB " becomes "A  B" after Trim and "A B" after the loop below.
        var value = text
            .Replace("\u200B", string.Empty, StringComparison.Ordinal)
            .Replace("\u200C", string.Empty, StringComparison.Ordinal)
            .Replace("\u200D", string.Empty, StringComparison.Ordinal)
            .Replace("\t", " ", StringComparison.Ordinal)
            .Trim();

        // The loop repeats until no double space is left, so any run of spaces collapses to one.
        while (value.IndexOf("  ", StringComparison.Ordinal) >= 0)
        {
            value = value.Replace("  ", " ", StringComparison.Ordinal);
        }

        return value;
    }

    private static bool IsCandidateName(string text, IEnumerable<string> knownCategories)
    {
        var value = NormalizeName(text);
        // The name filter allows at most 60 characters, and a single character only if it is a
        // letter or digit.
        if (!IsCandidateText(value, maxLength: 60, allowSingleCharacter: true))
        {
            return false;
        }

        // The comparison goes through NormalizeCategory with case-insensitive matching, so "work"
        // is rejected when "Work" is a known category.
        return !knownCategories.Any(category => CategoryEquals(category, value));
    }

    private static bool IsCandidateText(string value, int maxLength, bool allowSingleCharacter)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (value.Length > maxLength)
        {
            return false;
        }

        // A one-character value passes only through IsSingleCharacterFriendName. With
        // allowSingleCharacter false, every one-character value is rejected.
        if (value.Length < 2 && (!allowSingleCharacter || !IsSingleCharacterFriendName(value)))
        {
            return false;
        }

        if (value.IndexOf("\n", StringComparison.Ordinal) >= 0 ||
            value.IndexOf("\r", StringComparison.Ordinal) >= 0 ||
            value.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0 ||
            value.IndexOf("https://", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return false;
        }

        if (IsNoiseText(value))
        {
            return false;
        }

        // At least one letter or digit is required, so "---" or "..." is rejected even though it
        // passed the checks above.
        for (var index = 0; index < value.Length; index++)
        {
            if (char.IsLetterOrDigit(value[index]))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsSingleCharacterFriendName(string text)
    {
        var normalized = NormalizeName(text);
        if (normalized.Length != 1)
        {
            return false;
        }

        var character = normalized[0];
        // Returns early for control, whitespace, punctuation and symbol characters, then accepts
        // letter, decimal digit and letter-number categories. "王" and "7" pass, "!" does not.
        if (char.IsControl(character) || char.IsWhiteSpace(character) || char.IsPunctuation(character) || char.IsSymbol(character))
        {
            return false;
        }

        var category = char.GetUnicodeCategory(character);
        return category == UnicodeCategory.OtherLetter ||
               category == UnicodeCategory.UppercaseLetter ||
               category == UnicodeCategory.LowercaseLetter ||
               category == UnicodeCategory.TitlecaseLetter ||
               category == UnicodeCategory.ModifierLetter ||
               category == UnicodeCategory.DecimalDigitNumber ||
               category == UnicodeCategory.LetterNumber;
    }

    private static bool IsNoiseText(string value)
    {
        var noiseValues = new[]
        {
            "LINE",
            "搜尋",
            "搜尋聊天和訊息",
            "聊天",
            "通話",
            "設定",
            "更多",
            "Keep",
            "LINE VOOM",
            "TODAY",
            "Yesterday",
            "今天",
            "昨天",
            "新增好友",
            "貼圖",
            "記事本",
            "相簿",
            "檔案",
            "選單",
            "最小化",
            "最大化",
            "關閉",
            "未讀",
            "OpenChat",
            "廣告",
            "AD"
        };

        for (var index = 0; index < noiseValues.Length; index++)
        {
            // Only a whole-value, case-insensitive match counts as noise: "Keep" is rejected, but
            // "Keep Smith" is not.
            if (string.Equals(value, noiseValues[index], StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private static string GetEntryKey(string category, string name)
    {
        var nameKey = GetNameDedupeKey(name);
        // Example: category "全部" with name "Ａ ｌｉｃｅ" becomes "全部\tALICE", the same key as "alice".
        return string.IsNullOrWhiteSpace(nameKey) ? string.Empty : NormalizeCategory(category) + "\t" + nameKey;
    }

    private static string GetNameDedupeKey(string text)
    {
        var normalized = NormalizeName(text);
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return string.Empty;
        }

        try
        {
            // NFKC folds full-width and compatibility forms into their plain forms. If the string
            // cannot be normalized, an ArgumentException is thrown and the un-normalized text is
            // used instead.
            normalized = normalized.Normalize(NormalizationForm.FormKC);
        }
        catch (ArgumentException)
        {
        }

        var builder = new StringBuilder();
        for (var index = 0; index < normalized.Length; index++)
        {
            var character = normalized[index];
            // All whitespace, including the ideographic space U+3000, is dropped from the key, so
            // "Ann Lee" and "AnnLee" collide.
            if (char.IsWhiteSpace(character) || character == '\u3000')
            {
                continue;
            }

            builder.Append(char.ToUpperInvariant(character));
        }

        return builder.ToString();
    }

    private static void AddKnownCategory(ICollection<string> categories, string category)
    {
        var normalizedCategory = NormalizeCategory(category);
        // Categories keep the spelling of their first occurrence. Later case variants reuse it
        // through CategoryEquals.
        if (categories.Any(existing => CategoryEquals(existing, normalizedCategory)))
        {
            return;
        }

        categories.Add(normalizedCategory);
    }

    private static bool CategoryEquals(string left, string right)
    {
        return string.Equals(NormalizeCategory(left), NormalizeCategory(right), StringComparison.OrdinalIgnoreCase);
    }

    private static string CreateEvidenceId(IReadOnlyList<string> saveLines)
    {
        // Lines are joined with "\n" and hashed as UTF-8 with SHA-256. The first 8 bytes become 16
        // lowercase hex characters after the "line-friends-" prefix.
        var content = string.Join("\n", saveLines ?? Array.Empty<string>());
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(content));
        var sb = new StringBuilder();
        for (var index = 0; index < 8 && index < hash.Length; index++)
        {
            sb.Append(hash[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return "line-friends-" + sb.ToString();
    }
}

/*
 * Checks a loaded DREdit sample against the legacy WinForms open-sample rules. Its source path
 * must equal one of the default candidate paths, or that path plus ".lastgood". Each slot must sit
 * in group 101 or 102 with an id and name from the fixed 30-entry slot table. Compare gets
 * candidate paths from the injected evidence service, works out the candidate match, the missing
 * and unexpected slot keys and the group check, then hands them to BuildStopReason, BuildMessage
 * and BuildComparison. The helpers are static and share only read-only tables, so an instance
 * keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace DradeRen.Core.DREdit;

/// <summary>
/// Missing legacy slots never fail a comparison; only a failed sample, no candidates, a source path
/// mismatch, a foreign group or an unrecognised slot record do.
/// </summary>
public sealed class DREditLegacyOpenSampleComparisonService : IDREditLegacyOpenSampleComparisonService
{
    /// <summary>
    /// The two group ids accepted as legacy; GetGroupName shows them as "Lower" and "Upper".
    /// </summary>
    private const int LowerGroupId = 101;
    private const int UpperGroupId = 102;
    /// <summary>
    /// Reported as the expected group count and multiplied by the 30 table entries to give 60
    /// expected slot records.
    /// </summary>
    private const int ExpectedGroupCount = 2;

    /// <summary>
    /// Order matters: BuildExpectedSlotKeys lists every Lower key before any Upper key.
    /// </summary>
    private static readonly IReadOnlyList<int> LegacyGroupIds = new[] { LowerGroupId, UpperGroupId };
    /// <summary>
    /// Fixed legacy slot table, one id and name per entry, shared by both groups. A sample slot
    /// counts as legacy only if its id is here and its name matches, ignoring case.
    /// </summary>
    private static readonly IReadOnlyList<LegacySlot> LegacySlots = new[]
    {
        new LegacySlot(11, "A01"),
        new LegacySlot(112, "A02"),
        new LegacySlot(113, "A03"),
        new LegacySlot(114, "A04"),
        new LegacySlot(115, "A05"),
        new LegacySlot(116, "A06"),
        new LegacySlot(117, "A07"),
        new LegacySlot(118, "A08"),
        new LegacySlot(119, "A09"),
        new LegacySlot(120, "A10"),
        new LegacySlot(1, "B01"),
        new LegacySlot(2, "B02"),
        new LegacySlot(3, "B03"),
        new LegacySlot(4, "B04"),
        new LegacySlot(5, "B05"),
        new LegacySlot(6, "B06"),
        new LegacySlot(7, "B07"),
        new LegacySlot(8, "B08"),
        new LegacySlot(9, "B09"),
        new LegacySlot(10, "B10"),
        new LegacySlot(211, "B11"),
        new LegacySlot(212, "B12"),
        new LegacySlot(213, "B13"),
        new LegacySlot(214, "B14"),
        new LegacySlot(215, "B15"),
        new LegacySlot(216, "B16"),
        new LegacySlot(217, "B17"),
        new LegacySlot(208, "B18"),
        new LegacySlot(219, "B19"),
        new LegacySlot(220, "B20")
    };

    /// <summary>
    /// Id-to-name lookup for TryGetLegacySlotKey; ToDictionary throws at type load if two table
    /// entries share an id.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> LegacySlotNames = LegacySlots
        .ToDictionary(slot => slot.Id, slot => slot.Name);

    private readonly IDREditSampleEvidenceService sampleEvidenceService;

    /// <summary>
    /// With no service passed, a default DREditSampleEvidenceService is created, so callers need
    /// not supply one.
    /// </summary>
    public DREditLegacyOpenSampleComparisonService(IDREditSampleEvidenceService? sampleEvidenceService = null)
    {
        this.sampleEvidenceService = sampleEvidenceService ?? new DREditSampleEvidenceService();
    }

    /// <summary>
    /// Builds the comparison for one sample. A null evidence yields a failed result listing all 60
    /// expected keys as missing; otherwise every check below runs and its outcome is reported.
    /// </summary>
    public DREditLegacyOpenSampleComparison Compare(
        DREditSampleEvidence? evidence,
        string settingsRootPath = "",
        string workModeCode = "",
        int sampleIndex = 1)
    {
        // Clamped to 1..5 for the result only; the raw value still goes to the candidate lookup
        // and is reported as the requested index.
        var normalizedSampleIndex = NormalizeSampleIndex(sampleIndex);
        var workModeName = NormalizeWorkModeName(workModeCode);
        var candidatePaths = sampleEvidenceService.GetDefaultFilePathCandidates(settingsRootPath, workModeCode, sampleIndex);

        // Candidate paths are computed before this check so the failed result still reports them.
        if (evidence == null)
        {
            return BuildComparison(
                isSuccess: false,
                message: "DREdit sample evidence is missing.",
                stopReason: "dredit-legacy-comparison-evidence-missing",
                requestedSampleIndex: sampleIndex,
                normalizedSampleIndex: normalizedSampleIndex,
                workModeName: workModeName,
                evidence: null,
                match: CandidateMatch.None,
                candidatePaths: candidatePaths,
                missingLegacySlotKeys: BuildExpectedSlotKeys(),
                unexpectedSlotKeys: Array.Empty<string>(),
                groupLayoutMatches: false);
        }

        // Empty or whitespace source paths give CandidateMatch.None, which fails the source check.
        var match = FindCandidateMatch(evidence.SourcePath, candidatePaths);
        var missingLegacySlotKeys = BuildMissingLegacySlotKeys(evidence);
        var unexpectedSlotKeys = BuildUnexpectedSlotKeys(evidence);
        // All returns true for an empty slot list, so a sample with no slots passes this check.
        var groupLayoutMatches = evidence.Slots.All(slot => IsLegacyGroup(slot.GroupId));
        // Missing slot keys are deliberately absent from this condition; they only add a note to
        // the message.
        var isSuccess = evidence.IsSuccess
            && candidatePaths.Count > 0
            && match.SourceMatchesCandidate
            && groupLayoutMatches
            && unexpectedSlotKeys.Count == 0;

        // Stop reason is empty on success so callers can test it directly.
        var stopReason = isSuccess ? string.Empty : BuildStopReason(evidence, candidatePaths, match, groupLayoutMatches, unexpectedSlotKeys);
        var message = BuildMessage(isSuccess, evidence, candidatePaths, match, missingLegacySlotKeys, unexpectedSlotKeys);

        return BuildComparison(
            isSuccess,
            message,
            stopReason,
            sampleIndex,
            normalizedSampleIndex,
            workModeName,
            evidence,
            match,
            candidatePaths,
            missingLegacySlotKeys,
            unexpectedSlotKeys,
            groupLayoutMatches);
    }

    /// <summary>
    /// Assembles the result record. Slot counts come from the evidence and are zero when it is
    /// null.
    /// </summary>
    private static DREditLegacyOpenSampleComparison BuildComparison(
        bool isSuccess,
        string message,
        string stopReason,
        int requestedSampleIndex,
        int normalizedSampleIndex,
        string workModeName,
        DREditSampleEvidence? evidence,
        CandidateMatch match,
        IReadOnlyList<string> candidatePaths,
        IReadOnlyList<string> missingLegacySlotKeys,
        IReadOnlyList<string> unexpectedSlotKeys,
        bool groupLayoutMatches)
    {
        // These use Count over all slots, so a duplicated legacy slot is counted twice here but
        // marked present only once in the missing-key list.
        var legacySlotCount = evidence?.Slots.Count(slot => IsLegacySlot(slot)) ?? 0;
        var loadedLegacySlotCount = evidence?.Slots.Count(slot => IsLegacySlot(slot) && slot.HasImage) ?? 0;
        var emptyLegacySlotCount = evidence?.Slots.Count(slot => IsLegacySlot(slot) && !slot.HasImage) ?? 0;
        // Hashes the same outcome that is returned, so equal inputs always give the same id.
        var evidenceId = CreateEvidenceId(evidence, candidatePaths, match, missingLegacySlotKeys, unexpectedSlotKeys, isSuccess);
        return new DREditLegacyOpenSampleComparison(
            isSuccess,
            message,
            evidenceId,
            stopReason,
            requestedSampleIndex,
            normalizedSampleIndex,
            workModeName,
            ExpectedGroupCount,
            LegacySlots.Count,
            ExpectedGroupCount * LegacySlots.Count,
            legacySlotCount,
            loadedLegacySlotCount,
            emptyLegacySlotCount,
            evidence?.EvidenceId ?? string.Empty,
            evidence?.SourcePath ?? string.Empty,
            match.SourceMatchesCandidate,
            match.MatchedCandidatePath,
            match.MatchedCandidateIndex,
            evidence?.UsedLastGood ?? false,
            evidence?.UsedLastGood == true && match.IsLastGoodMatch,
            groupLayoutMatches,
            candidatePaths,
            missingLegacySlotKeys,
            unexpectedSlotKeys);
    }

    /// <summary>
    /// First failing check wins, in a fixed order: sample unavailable, no candidates, source
    /// mismatch, group layout, slot layout.
    /// </summary>
    private static string BuildStopReason(
        DREditSampleEvidence evidence,
        IReadOnlyList<string> candidatePaths,
        CandidateMatch match,
        bool groupLayoutMatches,
        IReadOnlyList<string> unexpectedSlotKeys)
    {
        if (!evidence.IsSuccess)
        {
            // Passes the sample's own stop reason through when it has one, so the underlying cause
            // is kept.
            return string.IsNullOrWhiteSpace(evidence.StopReason)
                ? "dredit-legacy-comparison-sample-unavailable"
                : evidence.StopReason;
        }

        if (candidatePaths.Count == 0)
        {
            return "dredit-legacy-comparison-no-candidates";
        }

        if (!match.SourceMatchesCandidate)
        {
            return "dredit-legacy-comparison-source-mismatch";
        }

        if (!groupLayoutMatches)
        {
            return "dredit-legacy-comparison-group-layout-mismatch";
        }

        return unexpectedSlotKeys.Count > 0
            ? "dredit-legacy-comparison-slot-layout-mismatch"
            : "dredit-legacy-comparison-failed";
    }

    /// <summary>
    /// Picks one message per outcome, in the same order as BuildStopReason but without a separate
    /// group check. A slot in a foreign group is always unexpected, so it is reported by the slot
    /// count message.
    /// </summary>
    private static string BuildMessage(
        bool isSuccess,
        DREditSampleEvidence evidence,
        IReadOnlyList<string> candidatePaths,
        CandidateMatch match,
        IReadOnlyList<string> missingLegacySlotKeys,
        IReadOnlyList<string> unexpectedSlotKeys)
    {
        if (!evidence.IsSuccess)
        {
            return "DREdit sample cannot be compared yet: " + evidence.Message;
        }

        if (candidatePaths.Count == 0)
        {
            return "DREdit WinForms open-sample comparison has no candidate file paths.";
        }

        if (!match.SourceMatchesCandidate)
        {
            return "DREdit sample source does not match the WinForms open-sample candidate path rules.";
        }

        if (unexpectedSlotKeys.Count > 0)
        {
            return "DREdit sample has " + unexpectedSlotKeys.Count.ToString(CultureInfo.InvariantCulture) + " slot record(s) outside the WinForms layout.";
        }

        // Notes that the legacy path would restore the .lastgood file; this code only reports it
        // and writes nothing.
        var lastGoodNote = evidence.UsedLastGood && match.IsLastGoodMatch
            ? " The legacy WinForms path would restore the .lastgood file to the primary file; WinUI keeps this read-only."
            : string.Empty;
        // Example: a file holding only the 30 Lower slots gives " 30 legacy slot(s) were not
        // present..." on a successful message.
        var missingNote = missingLegacySlotKeys.Count > 0
            ? " " + missingLegacySlotKeys.Count.ToString(CultureInfo.InvariantCulture) + " legacy slot(s) were not present in this file and are reported as informational evidence."
            : string.Empty;

        return isSuccess
            ? "DREdit sample matches the WinForms open-sample path and slot layout." + missingNote + lastGoodNote
            : "DREdit sample comparison did not pass all WinForms open-sample checks.";
    }

    /// <summary>
    /// Scans candidates in order and returns the first hit; at each index the plain path is tried
    /// before its ".lastgood" form.
    /// </summary>
    private static CandidateMatch FindCandidateMatch(string sourcePath, IReadOnlyList<string> candidatePaths)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            return CandidateMatch.None;
        }

        // Both sides go through NormalizePath, so relative paths resolve against the current
        // directory before the case-insensitive compare.
        var normalizedSourcePath = NormalizePath(sourcePath);
        for (var index = 0; index < candidatePaths.Count; index++)
        {
            // A null candidate becomes empty, normalizes to empty and cannot equal a non-blank
            // source.
            var candidatePath = candidatePaths[index] ?? string.Empty;
            var normalizedPrimaryPath = NormalizePath(candidatePath);
            if (string.Equals(normalizedSourcePath, normalizedPrimaryPath, StringComparison.OrdinalIgnoreCase))
            {
                // The matched path is kept as given, not normalized, so the result shows the
                // candidate list's own text.
                return new CandidateMatch(candidatePath, index, true, isLastGoodMatch: false);
            }

            // Example: candidate "C:\d\s1.dat" also matches a source of "C:\d\s1.dat.lastgood".
            var normalizedLastGoodPath = NormalizePath(candidatePath + ".lastgood");
            if (string.Equals(normalizedSourcePath, normalizedLastGoodPath, StringComparison.OrdinalIgnoreCase))
            {
                return new CandidateMatch(candidatePath, index, true, isLastGoodMatch: true);
            }
        }

        return CandidateMatch.None;
    }

    /// <summary>
    /// Returns expected keys not produced by any sample slot, in the expected-key order. The set
    /// ignores case and collapses duplicates.
    /// </summary>
    private static IReadOnlyList<string> BuildMissingLegacySlotKeys(DREditSampleEvidence evidence)
    {
        var loadedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var slot in evidence.Slots)
        {
            if (TryGetLegacySlotKey(slot, out var key))
            {
                loadedKeys.Add(key);
            }
        }

        var missing = new List<string>();
        var expectedKeys = BuildExpectedSlotKeys();
        foreach (var expectedKey in expectedKeys)
        {
            if (!loadedKeys.Contains(expectedKey))
            {
                missing.Add(expectedKey);
            }
        }

        return missing;
    }

    /// <summary>
    /// Lists every slot that fails TryGetLegacySlotKey, in sample order and including duplicates,
    /// each formatted for display.
    /// </summary>
    private static IReadOnlyList<string> BuildUnexpectedSlotKeys(DREditSampleEvidence evidence)
    {
        var unexpected = new List<string>();
        foreach (var slot in evidence.Slots)
        {
            if (!TryGetLegacySlotKey(slot, out _))
            {
                unexpected.Add(FormatUnexpectedSlot(slot));
            }
        }

        return unexpected;
    }

    /// <summary>
    /// Builds the 60 keys "Lower/A01" to "Lower/B20", then "Upper/A01" to "Upper/B20".
    /// </summary>
    private static IReadOnlyList<string> BuildExpectedSlotKeys()
    {
        var expectedKeys = new List<string>();
        for (var groupIndex = 0; groupIndex < LegacyGroupIds.Count; groupIndex++)
        {
            var groupName = GetGroupName(LegacyGroupIds[groupIndex]);
            for (var slotIndex = 0; slotIndex < LegacySlots.Count; slotIndex++)
            {
                expectedKeys.Add(groupName + "/" + LegacySlots[slotIndex].Name);
            }
        }

        return expectedKeys;
    }

    /// <summary>
    /// Succeeds only when group, id and name all match the legacy tables. The key is built from the
    /// table's name, so "a01" in the sample still yields "Lower/A01".
    /// </summary>
    private static bool TryGetLegacySlotKey(DREditSampleSlot slot, out string key)
    {
        key = string.Empty;
        // A known slot id in a foreign group is rejected here, before the id lookup.
        if (!IsLegacyGroup(slot.GroupId))
        {
            return false;
        }

        if (!LegacySlotNames.TryGetValue(slot.SlotId, out var expectedName))
        {
            return false;
        }

        if (!string.Equals(slot.SlotName, expectedName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        key = GetGroupName(slot.GroupId) + "/" + expectedName;
        return true;
    }

    private static bool IsLegacySlot(DREditSampleSlot slot)
    {
        return TryGetLegacySlotKey(slot, out _);
    }

    private static bool IsLegacyGroup(int groupId)
    {
        return groupId == LowerGroupId || groupId == UpperGroupId;
    }

    /// <summary>
    /// Example: group 300, slot 5, empty names gives "Group 300/5 (300/5)".
    /// </summary>
    private static string FormatUnexpectedSlot(DREditSampleSlot slot)
    {
        // Blank names from the sample fall back to the derived group name and the numeric slot id.
        var groupName = string.IsNullOrWhiteSpace(slot.GroupName)
            ? GetGroupName(slot.GroupId)
            : slot.GroupName;
        var slotName = string.IsNullOrWhiteSpace(slot.SlotName)
            ? slot.SlotId.ToString(CultureInfo.InvariantCulture)
            : slot.SlotName;
        return $"{groupName}/{slotName} ({slot.GroupId.ToString(CultureInfo.InvariantCulture)}/{slot.SlotId.ToString(CultureInfo.InvariantCulture)})";
    }

    /// <summary>
    /// Ids other than 101 and 102 become "Group " plus the number.
    /// </summary>
    private static string GetGroupName(int groupId)
    {
        if (groupId == LowerGroupId)
        {
            return "Lower";
        }

        return groupId == UpperGroupId ? "Upper" : "Group " + groupId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts either the numeric code or the mode name for codes 2 and 3, ignoring case and
    /// surrounding spaces. Anything else, including null or empty, maps to "LINE".
    /// </summary>
    private static string NormalizeWorkModeName(string? workModeCode)
    {
        var normalized = (workModeCode ?? string.Empty).Trim();
        if (string.Equals(normalized, "2", StringComparison.OrdinalIgnoreCase)
            || string.Equals(normalized, "Codex", StringComparison.OrdinalIgnoreCase))
        {
            return "Codex";
        }

        if (string.Equals(normalized, "3", StringComparison.OrdinalIgnoreCase)
            || string.Equals(normalized, "Antigravity", StringComparison.OrdinalIgnoreCase))
        {
            return "Antigravity";
        }

        return "LINE";
    }

    /// <summary>
    /// Example: 0 or a negative becomes 1, 7 becomes 5, and 3 stays 3.
    /// </summary>
    private static int NormalizeSampleIndex(int sampleIndex)
    {
        if (sampleIndex < 1)
        {
            return 1;
        }

        return sampleIndex > 5 ? 5 : sampleIndex;
    }

    /// <summary>
    /// Blank input becomes empty so it never equals a real path.
    /// </summary>
    private static string NormalizePath(string? path)
    {
        var value = path ?? string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        try
        {
            return Path.GetFullPath(value.Trim());
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // When GetFullPath rejects the text, the trimmed input is compared as it stands rather
            // than throwing.
            return value.Trim();
        }
    }

    /// <summary>
    /// Joins the evidence id, source path, match, outcome, both key counts and all candidate paths
    /// with "|". The id changes whenever any of these does.
    /// </summary>
    private static string CreateEvidenceId(
        DREditSampleEvidence? evidence,
        IReadOnlyList<string> candidatePaths,
        CandidateMatch match,
        IReadOnlyList<string> missingLegacySlotKeys,
        IReadOnlyList<string> unexpectedSlotKeys,
        bool isSuccess)
    {
        var material = string.Join(
            "|",
            evidence?.EvidenceId ?? string.Empty,
            evidence?.SourcePath ?? string.Empty,
            match.MatchedCandidatePath,
            match.MatchedCandidateIndex.ToString(CultureInfo.InvariantCulture),
            isSuccess ? "success" : "failed",
            missingLegacySlotKeys.Count.ToString(CultureInfo.InvariantCulture),
            unexpectedSlotKeys.Count.ToString(CultureInfo.InvariantCulture),
            string.Join(";", candidatePaths));

        // SHA-256 over the UTF-8 bytes of the joined text.
        using var sha = SHA256.Create();
        var hashBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(material));
        var builder = new StringBuilder();
        // Keeps the first 8 of the 32 hash bytes as lowercase hex, giving a 16-character suffix
        // after the prefix.
        for (var index = 0; index < hashBytes.Length && index < 8; index++)
        {
            builder.Append(hashBytes[index].ToString("x2", CultureInfo.InvariantCulture));
        }

        return "dredit-legacy-open-" + builder;
    }

    private sealed class LegacySlot
    {
        public LegacySlot(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// Result of FindCandidateMatch: which candidate matched, at what index, and whether through
    /// its ".lastgood" form.
    /// </summary>
    private sealed class CandidateMatch
    {
        public CandidateMatch(
            string matchedCandidatePath,
            int matchedCandidateIndex,
            bool sourceMatchesCandidate,
            bool isLastGoodMatch)
        {
            MatchedCandidatePath = matchedCandidatePath ?? string.Empty;
            MatchedCandidateIndex = matchedCandidateIndex;
            SourceMatchesCandidate = sourceMatchesCandidate;
            IsLastGoodMatch = isLastGoodMatch;
        }

        /// <summary>
        /// Shared no-match value: empty path, index -1, no match, not .lastgood.
        /// </summary>
        public static CandidateMatch None { get; } = new(string.Empty, -1, false, false);

        public string MatchedCandidatePath { get; }

        public int MatchedCandidateIndex { get; }

        public bool SourceMatchesCandidate { get; }

        public bool IsLastGoodMatch { get; }
    }
}

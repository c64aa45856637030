/*
 * Checks that DREdit sample files can be loaded, have one image slot mutated and get a save
 * preview whose parity matches the mutation, then summarizes the outcome across many files.
 * Evaluate normalizes and deduplicates the supplied paths, runs EvaluateSample on each in turn,
 * and folds the per-file cases into a report. The report passes only with enough passing files and
 * no hard failures. EvaluateSample chains the sample evidence, slot mutation, save preview and
 * mutation parity services, and stops at the first failed step with a case that records how far it
 * got. Every case and report gets an id hashed from its content.
 */
using System.Security.Cryptography;
using System.Text;

namespace DradeRen.Core.DREdit;

/// <summary>
/// One file's outcome. A skipped case has IsSuccess false, but the service counts it apart from
/// hard failures.
/// </summary>
public sealed class DREditRepresentativeSampleParityCase
{
    public DREditRepresentativeSampleParityCase(
        bool isSuccess,
        bool isSkipped,
        string message,
        string sourcePath,
        bool usedLastGood,
        long fileLength,
        int imageSlotCount,
        string originalEvidenceId,
        string mutationEvidenceId,
        string savePreviewEvidenceId,
        string parityEvidenceId,
        string evidenceId,
        string stopReason,
        int groupId,
        string groupName,
        int slotId,
        string slotName,
        DREditSlotMutationOperation operation,
        long originalByteCount,
        long proposedByteCount,
        int changedByteCount,
        int savePreviewDifferenceCount,
        int comparedImageSlotCount,
        bool savePreviewMatchesMutation,
        bool savePreviewRequiresManualConfirmation,
        bool saveCommandRemainsDisabled)
    {
        IsSuccess = isSuccess;
        IsSkipped = isSkipped;
        // Null strings become empty and negative sizes and counts are clamped to zero, so readers
        // never need null or sign checks.
        Message = message ?? string.Empty;
        SourcePath = sourcePath ?? string.Empty;
        UsedLastGood = usedLastGood;
        FileLength = Math.Max(0, fileLength);
        ImageSlotCount = Math.Max(0, imageSlotCount);
        OriginalEvidenceId = originalEvidenceId ?? string.Empty;
        MutationEvidenceId = mutationEvidenceId ?? string.Empty;
        SavePreviewEvidenceId = savePreviewEvidenceId ?? string.Empty;
        ParityEvidenceId = parityEvidenceId ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        GroupId = groupId;
        GroupName = groupName ?? string.Empty;
        SlotId = slotId;
        SlotName = slotName ?? string.Empty;
        Operation = operation;
        OriginalByteCount = Math.Max(0, originalByteCount);
        ProposedByteCount = Math.Max(0, proposedByteCount);
        ChangedByteCount = Math.Max(0, changedByteCount);
        SavePreviewDifferenceCount = Math.Max(0, savePreviewDifferenceCount);
        ComparedImageSlotCount = Math.Max(0, comparedImageSlotCount);
        SavePreviewMatchesMutation = savePreviewMatchesMutation;
        SavePreviewRequiresManualConfirmation = savePreviewRequiresManualConfirmation;
        SaveCommandRemainsDisabled = saveCommandRemainsDisabled;
    }

    public bool IsSuccess { get; }

    public bool IsSkipped { get; }

    public string Message { get; }

    public string SourcePath { get; }

    public bool UsedLastGood { get; }

    public long FileLength { get; }

    public int ImageSlotCount { get; }

    public string OriginalEvidenceId { get; }

    public string MutationEvidenceId { get; }

    public string SavePreviewEvidenceId { get; }

    public string ParityEvidenceId { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public int GroupId { get; }

    public string GroupName { get; }

    public int SlotId { get; }

    public string SlotName { get; }

    public DREditSlotMutationOperation Operation { get; }

    public long OriginalByteCount { get; }

    public long ProposedByteCount { get; }

    public int ChangedByteCount { get; }

    public int SavePreviewDifferenceCount { get; }

    public int ComparedImageSlotCount { get; }

    public bool SavePreviewMatchesMutation { get; }

    public bool SavePreviewRequiresManualConfirmation { get; }

    public bool SaveCommandRemainsDisabled { get; }
}

/// <summary>
/// Summary of one Evaluate call; Cases keeps the order in which the files were evaluated.
/// </summary>
public sealed class DREditRepresentativeSampleParityReport
{
    public DREditRepresentativeSampleParityReport(
        bool isSuccess,
        string message,
        string evidenceId,
        string stopReason,
        int candidateCount,
        int checkedCount,
        int passedCount,
        int failedCount,
        int skippedCount,
        int requiredPassingSampleCount,
        int totalImageSlotCount,
        IReadOnlyList<DREditRepresentativeSampleParityCase>? cases = null)
    {
        IsSuccess = isSuccess;
        Message = message ?? string.Empty;
        EvidenceId = evidenceId ?? string.Empty;
        StopReason = stopReason ?? string.Empty;
        CandidateCount = Math.Max(0, candidateCount);
        CheckedCount = Math.Max(0, checkedCount);
        PassedCount = Math.Max(0, passedCount);
        FailedCount = Math.Max(0, failedCount);
        SkippedCount = Math.Max(0, skippedCount);
        // A required count of zero or less is raised to 1.
        RequiredPassingSampleCount = Math.Max(1, requiredPassingSampleCount);
        TotalImageSlotCount = Math.Max(0, totalImageSlotCount);
        // Cases is copied into a new array, so later changes to the caller's list do not show
        // here; null gives an empty list.
        Cases = cases?.ToArray() ?? Array.Empty<DREditRepresentativeSampleParityCase>();
    }

    public bool IsSuccess { get; }

    public string Message { get; }

    public string EvidenceId { get; }

    public string StopReason { get; }

    public int CandidateCount { get; }

    public int CheckedCount { get; }

    public int PassedCount { get; }

    public int FailedCount { get; }

    public int SkippedCount { get; }

    public int RequiredPassingSampleCount { get; }

    public int TotalImageSlotCount { get; }

    public IReadOnlyList<DREditRepresentativeSampleParityCase> Cases { get; }

    /// <summary>
    /// Counts only hard failures, so skipped cases never set this flag.
    /// </summary>
    public bool HasFailures => FailedCount > 0;
}

public sealed class DREditRepresentativeSampleParityService : IDREditRepresentativeSampleParityService
{
    /// <summary>
    /// The cap used when the caller passes a maxSampleCount of zero or less.
    /// </summary>
    private const int DefaultMaxSampleCount = 24;

    private readonly IDREditSampleEvidenceService sampleEvidenceService;
    private readonly IDREditSlotMutationService mutationService;
    private readonly IDREditSavePreviewService savePreviewService;
    private readonly IDREditMutationParityEvidenceService mutationParityEvidenceService;

    public DREditRepresentativeSampleParityService()
    {
        // One sample evidence service instance is shared by the mutation, save preview and parity
        // services built here.
        var sampleService = new DREditSampleEvidenceService();
        sampleEvidenceService = sampleService;
        mutationService = new DREditSlotMutationService(sampleService);
        savePreviewService = new DREditSavePreviewService(sampleService);
        mutationParityEvidenceService = new DREditMutationParityEvidenceService(sampleService);
    }

    /// <summary>
    /// Every dependency is required, and a null one throws ArgumentNullException.
    /// </summary>
    public DREditRepresentativeSampleParityService(
        IDREditSampleEvidenceService sampleEvidenceService,
        IDREditSlotMutationService mutationService,
        IDREditSavePreviewService savePreviewService,
        IDREditMutationParityEvidenceService mutationParityEvidenceService)
    {
        this.sampleEvidenceService = sampleEvidenceService ?? throw new ArgumentNullException(nameof(sampleEvidenceService));
        this.mutationService = mutationService ?? throw new ArgumentNullException(nameof(mutationService));
        this.savePreviewService = savePreviewService ?? throw new ArgumentNullException(nameof(savePreviewService));
        this.mutationParityEvidenceService = mutationParityEvidenceService ?? throw new ArgumentNullException(nameof(mutationParityEvidenceService));
    }

    public DREditRepresentativeSampleParityReport Evaluate(
        IEnumerable<string> samplePaths,
        int requiredPassingSampleCount = 1,
        int maxSampleCount = DefaultMaxSampleCount)
    {
        // Paths are trimmed, made absolute, deduplicated case-insensitively and capped. Blank,
        // duplicate and over-cap paths are only counted in skippedCount.
        var candidates = NormalizeSamplePaths(samplePaths, maxSampleCount, out var skippedCount);
        var requiredCount = Math.Max(1, requiredPassingSampleCount);
        // A null or all-blank path list ends here as a failed report with zero counts, and no file
        // is touched.
        if (candidates.Count == 0)
        {
            return CreateReport(
                isSuccess: false,
                "No DREdit representative sample files were supplied.",
                "dredit-representative-sample-parity-no-candidates",
                candidateCount: 0,
                checkedCount: 0,
                passedCount: 0,
                failedCount: 0,
                skippedCount,
                requiredCount,
                Array.Empty<DREditRepresentativeSampleParityCase>());
        }

        var cases = new List<DREditRepresentativeSampleParityCase>();
        // Samples are evaluated one after another in path order, and that order also feeds the
        // report id.
        foreach (var candidate in candidates)
        {
            cases.Add(EvaluateSample(candidate));
        }

        var passedCount = cases.Count(item => item.IsSuccess);
        // Skipped cases (files with no mutable image slot) count as neither passes nor failures.
        // They cannot block success, but they do not count toward the required passes either.
        var failedCount = cases.Count(item => !item.IsSuccess && !item.IsSkipped);
        var hardSkippedCount = cases.Count(item => item.IsSkipped);
        // Summed over every case, including failed and skipped ones that recorded an image count
        // before stopping.
        var totalImageSlotCount = cases.Sum(item => item.ImageSlotCount);
        var hasEnoughPasses = passedCount >= requiredCount;
        // Example with 2 required: 3 passed and 1 failed gives case-failed; 1 passed, 0 failed and
        // 2 skipped gives insufficient-pass-count; 2 passed and 0 failed succeeds.
        var isSuccess = hasEnoughPasses && failedCount == 0;
        var stopReason = isSuccess
            ? string.Empty
            : hasEnoughPasses
                ? "dredit-representative-sample-parity-case-failed"
                : "dredit-representative-sample-parity-insufficient-pass-count";
        var message = isSuccess
            ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "DREdit representative sample parity passed: {0}/{1} sample file(s) produced mutation parity evidence without writes.", passedCount, cases.Count)
            : string.Format(System.Globalization.CultureInfo.InvariantCulture, "DREdit representative sample parity failed: {0}/{1} sample file(s) passed; {2} required; {3} hard failure(s).", passedCount, cases.Count, requiredCount, failedCount);

        return CreateReport(
            isSuccess,
            message,
            stopReason,
            candidates.Count,
            cases.Count,
            passedCount,
            failedCount,
            skippedCount + hardSkippedCount,
            requiredCount,
            cases,
            totalImageSlotCount);
    }

    /// <summary>
    /// The steps run in a fixed order and each failure returns at once, filling only the fields
    /// known by then; the rest keep the CreateCase defaults.
    /// </summary>
    private DREditRepresentativeSampleParityCase EvaluateSample(string sourcePath)
    {
        // A missing file counts as a hard failure, not a skip.
        if (!File.Exists(sourcePath))
        {
            return CreateCase(
                isSuccess: false,
                "DREdit representative sample file does not exist.",
                sourcePath,
                stopReason: "dredit-representative-sample-parity-file-missing");
        }

        var originalEvidence = sampleEvidenceService.LoadEvidence(sourcePath);
        // The evidence service's own stop reason is kept, and a blank one is replaced with the
        // generic evidence-failed reason.
        if (!originalEvidence.IsSuccess)
        {
            return CreateCase(
                isSuccess: false,
                originalEvidence.Message,
                originalEvidence.SourcePath,
                usedLastGood: originalEvidence.UsedLastGood,
                fileLength: originalEvidence.FileLength,
                imageSlotCount: originalEvidence.ImageCount,
                originalEvidenceId: originalEvidence.EvidenceId,
                stopReason: string.IsNullOrWhiteSpace(originalEvidence.StopReason) ? "dredit-representative-sample-parity-evidence-failed" : originalEvidence.StopReason);
        }

        // Evidence loaded from a .lastgood fallback fails the sample, because parity must be shown
        // on the selected file itself.
        if (originalEvidence.UsedLastGood)
        {
            return CreateCase(
                isSuccess: false,
                "DREdit representative sample used a .lastgood fallback; primary sample parity must use the selected source file.",
                originalEvidence.SourcePath,
                usedLastGood: true,
                fileLength: originalEvidence.FileLength,
                imageSlotCount: originalEvidence.ImageCount,
                originalEvidenceId: originalEvidence.EvidenceId,
                stopReason: "dredit-representative-sample-parity-lastgood-fallback");
        }

        var slot = SelectRepresentativeSlot(originalEvidence);
        // The only step that marks a case as skipped rather than failed.
        if (slot is null)
        {
            return CreateCase(
                isSuccess: false,
                "DREdit representative sample does not contain an image slot that can be mutated.",
                originalEvidence.SourcePath,
                isSkipped: true,
                usedLastGood: false,
                fileLength: originalEvidence.FileLength,
                imageSlotCount: originalEvidence.ImageCount,
                originalEvidenceId: originalEvidence.EvidenceId,
                stopReason: "dredit-representative-sample-parity-image-slot-missing");
        }

        // Every sample uses the InvertRgb operation on the chosen slot.
        var mutation = mutationService.Mutate(new DREditSlotMutationRequest(
            originalEvidence,
            slot.GroupId,
            slot.SlotId,
            DREditSlotMutationOperation.InvertRgb));

        // Even on failure, the mutation's slot details and byte counts are recorded in the case.
        if (!mutation.IsSuccess)
        {
            return CreateCase(
                isSuccess: false,
                mutation.Message,
                originalEvidence.SourcePath,
                usedLastGood: false,
                fileLength: originalEvidence.FileLength,
                imageSlotCount: originalEvidence.ImageCount,
                originalEvidenceId: originalEvidence.EvidenceId,
                mutationEvidenceId: mutation.EvidenceId,
                stopReason: string.IsNullOrWhiteSpace(mutation.StopReason) ? "dredit-representative-sample-parity-mutation-failed" : mutation.StopReason,
                groupId: mutation.GroupId,
                groupName: mutation.GroupName,
                slotId: mutation.SlotId,
                slotName: mutation.SlotName,
                operation: mutation.Operation,
                originalByteCount: mutation.OriginalByteCount,
                proposedByteCount: mutation.ProposedByteCount,
                changedByteCount: mutation.ChangedByteCount);
        }

        // The preview and the parity comparison both take the mutation's proposed bytes, and the
        // comparison also gets the original evidence, the mutation and the preview.
        var savePreview = savePreviewService.BuildPreview(originalEvidence, mutation.ProposedBytes.ToArray());
        var parityEvidence = mutationParityEvidenceService.Compare(originalEvidence, mutation, savePreview, mutation.ProposedBytes.ToArray());
        // Parity success alone is not enough. The preview must also require manual confirmation
        // and report its save command as not enabled, and the parity evidence must agree that the
        // command stays disabled.
        var parityPassed = parityEvidence.IsSuccess
            && savePreview.ManualConfirmationRequired
            && !savePreview.SaveCommandEnabled
            && parityEvidence.SaveCommandRemainsDisabled;

        // On failure, the message and the stop reason come from the parity evidence first, then
        // the save preview, then a generic fallback.
        return CreateCase(
            isSuccess: parityPassed,
            message: parityPassed ? "DREdit representative sample parity passed without writing the source file." : FirstNonEmpty(parityEvidence.Message, savePreview.Message, "DREdit representative sample parity failed."),
            originalEvidence.SourcePath,
            usedLastGood: originalEvidence.UsedLastGood,
            fileLength: originalEvidence.FileLength,
            imageSlotCount: originalEvidence.ImageCount,
            originalEvidenceId: originalEvidence.EvidenceId,
            mutationEvidenceId: mutation.EvidenceId,
            savePreviewEvidenceId: savePreview.EvidenceId,
            parityEvidenceId: parityEvidence.EvidenceId,
            stopReason: parityPassed ? string.Empty : FirstNonEmpty(parityEvidence.StopReason, savePreview.StopReason, "dredit-representative-sample-parity-failed"),
            groupId: mutation.GroupId,
            groupName: mutation.GroupName,
            slotId: mutation.SlotId,
            slotName: mutation.SlotName,
            operation: mutation.Operation,
            originalByteCount: mutation.OriginalByteCount,
            proposedByteCount: mutation.ProposedByteCount,
            changedByteCount: mutation.ChangedByteCount,
            savePreviewDifferenceCount: savePreview.TotalDifferenceCount,
            comparedImageSlotCount: parityEvidence.ComparedImageSlotCount,
            savePreviewMatchesMutation: parityEvidence.SavePreviewMatchesMutation,
            savePreviewRequiresManualConfirmation: parityEvidence.SavePreviewRequiresManualConfirmation,
            saveCommandRemainsDisabled: parityEvidence.SaveCommandRemainsDisabled);
    }

    /// <summary>
    /// Searches Slots in order and prefers the image slot with group 101 and slot 11, then the
    /// first image slot flagged as known, then any image slot. It returns null when no slot has an
    /// image.
    /// </summary>
    private static DREditSampleSlot? SelectRepresentativeSlot(DREditSampleEvidence evidence)
        => evidence.Slots.FirstOrDefault(slot => slot.HasImage && slot.GroupId == 101 && slot.SlotId == 11)
            ?? evidence.Slots.FirstOrDefault(slot => slot.HasImage && slot.IsKnownSlot)
            ?? evidence.Slots.FirstOrDefault(slot => slot.HasImage);

    /// <summary>
    /// Omitted fields take neutral defaults (empty strings, zeros, false, InvertRgb). The id is
    /// hashed from the status word, the source path, the four upstream ids and the stop reason.
    /// </summary>
    private static DREditRepresentativeSampleParityCase CreateCase(
        bool isSuccess,
        string message,
        string sourcePath,
        bool isSkipped = false,
        bool usedLastGood = false,
        long fileLength = 0,
        int imageSlotCount = 0,
        string originalEvidenceId = "",
        string mutationEvidenceId = "",
        string savePreviewEvidenceId = "",
        string parityEvidenceId = "",
        string stopReason = "",
        int groupId = 0,
        string groupName = "",
        int slotId = 0,
        string slotName = "",
        DREditSlotMutationOperation operation = DREditSlotMutationOperation.InvertRgb,
        long originalByteCount = 0,
        long proposedByteCount = 0,
        int changedByteCount = 0,
        int savePreviewDifferenceCount = 0,
        int comparedImageSlotCount = 0,
        bool savePreviewMatchesMutation = false,
        bool savePreviewRequiresManualConfirmation = false,
        bool saveCommandRemainsDisabled = false)
    {
        var evidenceId = CreateEvidenceId(
            "dredit-representative-sample-parity-case",
            isSuccess ? "success" : isSkipped ? "skipped" : "failure",
            sourcePath,
            originalEvidenceId,
            mutationEvidenceId,
            savePreviewEvidenceId,
            parityEvidenceId,
            stopReason);
        return new DREditRepresentativeSampleParityCase(
            isSuccess,
            isSkipped,
            message,
            sourcePath,
            usedLastGood,
            fileLength,
            imageSlotCount,
            originalEvidenceId,
            mutationEvidenceId,
            savePreviewEvidenceId,
            parityEvidenceId,
            evidenceId,
            stopReason,
            groupId,
            groupName,
            slotId,
            slotName,
            operation,
            originalByteCount,
            proposedByteCount,
            changedByteCount,
            savePreviewDifferenceCount,
            comparedImageSlotCount,
            savePreviewMatchesMutation,
            savePreviewRequiresManualConfirmation,
            saveCommandRemainsDisabled);
    }

    private static DREditRepresentativeSampleParityReport CreateReport(
        bool isSuccess,
        string message,
        string stopReason,
        int candidateCount,
        int checkedCount,
        int passedCount,
        int failedCount,
        int skippedCount,
        int requiredPassingSampleCount,
        IReadOnlyList<DREditRepresentativeSampleParityCase> cases,
        int totalImageSlotCount = 0)
    {
        // The id hashes the counts as invariant-culture text, the stop reason, and every case id
        // joined with commas in case order, so evaluating the same files in a different order
        // gives a different report id.
        var evidenceId = CreateEvidenceId(
            "dredit-representative-sample-parity",
            isSuccess ? "success" : "failure",
            candidateCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            checkedCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            passedCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            failedCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            skippedCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            requiredPassingSampleCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            stopReason,
            string.Join(",", cases.Select(item => item.EvidenceId)));
        return new DREditRepresentativeSampleParityReport(
            isSuccess,
            message,
            evidenceId,
            stopReason,
            candidateCount,
            checkedCount,
            passedCount,
            failedCount,
            skippedCount,
            requiredPassingSampleCount,
            totalImageSlotCount,
            cases);
    }

    /// <summary>
    /// Builds the candidate list in input order and reports how many entries were dropped.
    /// </summary>
    private static IReadOnlyList<string> NormalizeSamplePaths(
        IEnumerable<string> samplePaths,
        int maxSampleCount,
        out int skippedCount)
    {
        var normalizedMaxSampleCount = maxSampleCount <= 0 ? DefaultMaxSampleCount : maxSampleCount;
        var candidates = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        skippedCount = 0;

        // A null sequence is treated as empty.
        foreach (var samplePath in samplePaths ?? Array.Empty<string>())
        {
            var normalized = NormalizePath(samplePath);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                skippedCount++;
                continue;
            }

            // Example with a cap of 1 and the input a, " A ", "", b: a is kept; " A " is a
            // duplicate after trimming and full-path resolution under case-insensitive comparison;
            // "" is blank; b is over the cap. That gives skippedCount 3.
            if (!seen.Add(normalized))
            {
                skippedCount++;
                continue;
            }

            // The cap is checked after deduplication, so duplicates never use up a place.
            if (candidates.Count >= normalizedMaxSampleCount)
            {
                skippedCount++;
                continue;
            }

            candidates.Add(normalized);
        }

        return candidates;
    }

    private static string NormalizePath(string samplePath)
    {
        var value = samplePath?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Relative paths resolve against the current directory. A path that GetFullPath rejects
        // keeps its trimmed text, and File.Exists later returns false for it, so it becomes a
        // missing-file failure.
        try
        {
            return Path.GetFullPath(value);
        }
        catch (ArgumentException)
        {
            return value;
        }
        catch (NotSupportedException)
        {
            return value;
        }
        catch (PathTooLongException)
        {
            return value;
        }
    }

    /// <summary>
    /// Returns the first value that is not null or whitespace, or an empty string when none is.
    /// </summary>
    private static string FirstNonEmpty(params string[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Only the values are hashed, not the prefix, and null values are hashed as empty strings. The
    /// id is the prefix, a hyphen, and the first 8 SHA-256 bytes of the |-joined values written as
    /// 16 lowercase hex digits.
    /// </summary>
    private static string CreateEvidenceId(string prefix, params string[] values)
    {
        var fingerprint = string.Join("|", values.Select(value => value ?? string.Empty));
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(fingerprint));
        var builder = new StringBuilder();
        for (var i = 0; i < 8 && i < hash.Length; i++)
        {
            builder.Append(hash[i].ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
        }

        return prefix + "-" + builder;
    }
}

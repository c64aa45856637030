/*
 * Builds everything the DREdit page shows for one sample file. It loads the "legacy" settings and
 * reads the root path and work mode code from them. It asks the evidence service for the sample,
 * then passes that evidence to the comparison, save-preview and representative-parity services.
 * The results are packed into one DREditLoadSampleResult. The info bar fields come from the three
 * success flags, and the remaining helpers turn each result into multi-line text, formatting most
 * numbers with the invariant culture and capping how many items are listed. Evidence must be
 * loaded first because every later step reads from it.
 */
using System.Text;
using DradeRen.Core;
using DradeRen.Core.DREdit;
using DradeRen.Core.Settings;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Keeps only the injected services and holds no per-call state, so LoadSampleEvidence can be
/// called again for another sample index and settings are reloaded on each call.
/// </summary>
internal sealed class DREditPageViewModel
{
    private readonly ISettingsStore settingsStore;
    private readonly IDREditSampleEvidenceService evidenceService;
    private readonly IDREditLegacyOpenSampleComparisonService comparisonService;
    private readonly IDREditSavePreviewService savePreviewService;
    private readonly IDREditRepresentativeSampleParityService representativeSampleParityService;

    /// <summary>
    /// Wires the concrete implementations so they all share the one evidence service instance. The
    /// slot-mutation and mutation-parity services are created only to build the
    /// representative-parity service and are not kept as fields.
    /// </summary>
    public DREditPageViewModel()
    {
        settingsStore = new LegacySettingsStore(null);
        evidenceService = new DREditSampleEvidenceService();
        comparisonService = new DREditLegacyOpenSampleComparisonService(evidenceService);
        savePreviewService = new DREditSavePreviewService(evidenceService);
        IDREditSlotMutationService slotMutationService = new DREditSlotMutationService(evidenceService);
        IDREditMutationParityEvidenceService mutationParityService = new DREditMutationParityEvidenceService(evidenceService);
        representativeSampleParityService = new DREditRepresentativeSampleParityService(
            evidenceService,
            slotMutationService,
            savePreviewService,
            mutationParityService);
    }

    /// <summary>
    /// Takes each service directly so callers can substitute their own implementations. No argument
    /// is checked for null here, so a null service only fails later, when LoadSampleEvidence calls
    /// it.
    /// </summary>
    internal DREditPageViewModel(
        ISettingsStore settingsStore,
        IDREditSampleEvidenceService evidenceService,
        IDREditLegacyOpenSampleComparisonService comparisonService,
        IDREditSavePreviewService savePreviewService,
        IDREditRepresentativeSampleParityService representativeSampleParityService)
    {
        this.settingsStore = settingsStore;
        this.evidenceService = evidenceService;
        this.comparisonService = comparisonService;
        this.savePreviewService = savePreviewService;
        this.representativeSampleParityService = representativeSampleParityService;
    }

    /// <summary>
    /// Missing settings keys arrive here as empty strings and are passed on unchanged. The sample
    /// index is handed to both the evidence and comparison services as requested, and the
    /// comparison reports its own normalized index, which FormatSampleIndex shows.
    /// </summary>
    public DREditLoadSampleResult LoadSampleEvidence(int sampleIndex)
    {
        SettingsLoadResult settings = settingsStore.Load("legacy");
        string rootPath = GetSettingsValue(settings, "Settings.RootPath");
        string workModeCode = GetSettingsValue(settings, "Automation.WorkModeCode");

        DREditSampleEvidence evidence = evidenceService.LoadDefaultEvidence(
            rootPath,
            workModeCode,
            sampleIndex);
        DREditLegacyOpenSampleComparison comparison = comparisonService.Compare(
            evidence,
            rootPath,
            workModeCode,
            sampleIndex);
        DREditSavePreview savePreview = savePreviewService.BuildPreview(evidence);
        DREditRepresentativeSampleParityReport? representativeSampleReport = BuildSelectedSampleRepresentativeReport(evidence);
        // ToArray gives a separate array with the same contents as the source bytes, so the
        // proposal starts out identical to the file, and later edits to it leave the evidence
        // bytes untouched.
        byte[] proposedBytes = evidence.SourceBytes.ToArray();

        return new DREditLoadSampleResult(
            settings,
            evidence,
            comparison,
            savePreview,
            representativeSampleReport,
            proposedBytes,
            ResolveInfoBarSeverity(evidence, comparison, savePreview),
            ResolveInfoBarTitle(evidence, comparison, savePreview),
            ResolveInfoBarMessage(evidence, comparison, savePreview),
            FormatEvidenceSummary(evidence, settings, sampleIndex),
            FormatLegacyComparison(comparison),
            FormatSavePreview(savePreview),
            FormatSlots(evidence.Slots));
    }

    /// <summary>
    /// Returns null unless the evidence loaded successfully and its SourcePath is non-blank and
    /// exists on disk right now. Otherwise it evaluates parity over a one-element path list holding
    /// just this sample.
    /// </summary>
    private DREditRepresentativeSampleParityReport? BuildSelectedSampleRepresentativeReport(
        DREditSampleEvidence evidence)
    {
        if (!evidence.IsSuccess ||
            string.IsNullOrWhiteSpace(evidence.SourcePath) ||
            !File.Exists(evidence.SourcePath))
        {
            return null;
        }

        return representativeSampleParityService.Evaluate(new[] { evidence.SourcePath }, 1, 1);
    }

    /// <summary>
    /// The severity follows three cases. If all three results succeeded, it is Success. If only the
    /// evidence succeeded, it is Warning. If the evidence failed, it is Warning when StopReason
    /// contains "parse", "read" or "invalid" (case-insensitive) and Informational otherwise. For
    /// example, "Invalid header" gives Warning, while "No sample file found" gives Informational.
    /// </summary>
    private static InfoBarSeverity ResolveInfoBarSeverity(
        DREditSampleEvidence evidence,
        DREditLegacyOpenSampleComparison comparison,
        DREditSavePreview savePreview)
    {
        if (evidence.IsSuccess && comparison.IsSuccess && savePreview.IsSuccess)
        {
            return InfoBarSeverity.Success;
        }

        if (evidence.IsSuccess)
        {
            return InfoBarSeverity.Warning;
        }

        return evidence.StopReason.Contains("parse", StringComparison.OrdinalIgnoreCase) ||
               evidence.StopReason.Contains("read", StringComparison.OrdinalIgnoreCase) ||
               evidence.StopReason.Contains("invalid", StringComparison.OrdinalIgnoreCase)
            ? InfoBarSeverity.Warning
            : InfoBarSeverity.Informational;
    }

    /// <summary>
    /// Uses the same three-way split as the severity, but never looks at StopReason. A failed
    /// evidence load therefore always reads "unavailable", even when the severity is Warning.
    /// </summary>
    private static string ResolveInfoBarTitle(
        DREditSampleEvidence evidence,
        DREditLegacyOpenSampleComparison comparison,
        DREditSavePreview savePreview)
    {
        if (evidence.IsSuccess && comparison.IsSuccess && savePreview.IsSuccess)
        {
            return "DREdit read-only preview ready";
        }

        return evidence.IsSuccess
            ? "DREdit sample evidence needs review"
            : "DREdit sample evidence unavailable";
    }

    /// <summary>
    /// The evidence message wins whenever evidence failed. After that, a failed comparison shows
    /// its own message. Otherwise the save preview's message is shown, both when the preview failed
    /// and when everything succeeded.
    /// </summary>
    private static string ResolveInfoBarMessage(
        DREditSampleEvidence evidence,
        DREditLegacyOpenSampleComparison comparison,
        DREditSavePreview savePreview)
    {
        if (!evidence.IsSuccess)
        {
            return evidence.Message;
        }

        return comparison.IsSuccess ? savePreview.Message : comparison.Message;
    }

    /// <summary>
    /// Blank source, evidence ID, work mode and stop reason all print as "(unknown)". The work mode
    /// shown here comes from the "Automation.WorkMode" key, not from the code key used for loading.
    /// Groups print as known/total, for example "3/5".
    /// </summary>
    private static string FormatEvidenceSummary(
        DREditSampleEvidence evidence,
        SettingsLoadResult settings,
        int sampleIndex)
    {
        return
            $"Settings: {settings.Message}{Environment.NewLine}" +
            $"Sample file: {sampleIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)}{Environment.NewLine}" +
            $"Source: {FormatUnknown(evidence.SourcePath)}{Environment.NewLine}" +
            $"Work mode: {FormatUnknown(GetSettingsValue(settings, "Automation.WorkMode"))}{Environment.NewLine}" +
            $"Evidence ID: {FormatUnknown(evidence.EvidenceId)}{Environment.NewLine}" +
            $"File length: {evidence.FileLength} byte(s){Environment.NewLine}" +
            $"Groups: {evidence.KnownGroupCount}/{evidence.GroupCount}, slots: {evidence.SlotCount}, images: {evidence.ImageCount}, empty: {evidence.EmptySlotCount}{Environment.NewLine}" +
            $"Unknown records: {evidence.UnknownRecordCount}, invalid records: {evidence.InvalidRecordCount}{Environment.NewLine}" +
            $"Lastgood fallback: {(evidence.UsedLastGood ? "Yes" : "No")}{Environment.NewLine}" +
            $"Stop reason: {FormatUnknown(evidence.StopReason)}";
    }

    /// <summary>
    /// Every count is formatted with the invariant culture. The missing and unexpected key lines
    /// appear only when their lists are non-empty. The text ends without a trailing newline because
    /// the last line uses Append.
    /// </summary>
    private static string FormatLegacyComparison(DREditLegacyOpenSampleComparison comparison)
    {
        StringBuilder builder = new();
        builder.Append("Status: ");
        builder.AppendLine(comparison.IsSuccess ? "Matches WinForms open-sample contract" : "Needs review");
        builder.Append("Work mode: ");
        builder.Append(comparison.WorkModeName);
        builder.Append(", sample: ");
        builder.Append(FormatSampleIndex(comparison));
        builder.AppendLine();
        builder.Append("Matched candidate: ");
        builder.AppendLine(FormatUnknown(comparison.MatchedCandidatePath));
        builder.Append("Source matches candidate: ");
        builder.Append(comparison.SourceMatchesCandidate ? "Yes" : "No");
        builder.Append(", candidates: ");
        builder.AppendLine(comparison.CandidateCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append("Slots: ");
        builder.Append(comparison.LoadedKnownSlotCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append('/');
        builder.Append(comparison.ExpectedLegacySlotCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append(", images: ");
        builder.Append(comparison.LoadedImageSlotCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append(", empty: ");
        builder.AppendLine(comparison.LoadedEmptySlotCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append("Missing legacy slots: ");
        builder.AppendLine(comparison.MissingLegacySlotCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        AppendPreviewList(builder, comparison.MissingLegacySlotKeys, "Missing preview");
        builder.Append("Unexpected slots: ");
        builder.AppendLine(comparison.UnexpectedSlotCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        AppendPreviewList(builder, comparison.UnexpectedSlotKeys, "Unexpected preview");
        builder.Append("Lastgood fallback: ");
        builder.Append(comparison.UsesReadOnlyLastGoodFallback ? "Yes, read-only" : "No");
        builder.Append(", legacy restore behavior: ");
        builder.AppendLine(comparison.LegacyWouldRestoreLastGood ? "Would restore primary in WinForms" : "None");
        builder.Append("Comparison evidence ID: ");
        builder.AppendLine(FormatUnknown(comparison.EvidenceId));
        builder.Append("Stop reason: ");
        builder.Append(FormatUnknown(comparison.StopReason));
        return builder.ToString();
    }

    /// <summary>
    /// Negative first and last diff offsets print as "(none)". The diff entries come last and
    /// always add at least the "Diff preview:" line.
    /// </summary>
    private static string FormatSavePreview(DREditSavePreview preview)
    {
        StringBuilder builder = new();
        builder.Append("Status: ");
        builder.AppendLine(preview.IsSuccess ? "Backup and binary diff preview ready" : "Needs review");
        builder.Append("Source: ");
        builder.AppendLine(FormatUnknown(preview.OriginalSourcePath));
        builder.Append("Destination: ");
        builder.AppendLine(FormatUnknown(preview.DestinationPath));
        builder.Append("Backup path: ");
        builder.AppendLine(FormatUnknown(preview.BackupPath));
        builder.Append("Bytes: original ");
        builder.Append(preview.OriginalByteCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append(", proposed ");
        builder.AppendLine(preview.ProposedByteCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append("Differences: ");
        builder.Append(preview.ChangedByteCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append(" changed, ");
        builder.Append(preview.AddedByteCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.Append(" added, ");
        builder.Append(preview.RemovedByteCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        builder.AppendLine(" removed");
        builder.Append("First/last diff offset: ");
        builder.Append(FormatOffset(preview.FirstDifferenceOffset));
        builder.Append(" / ");
        builder.AppendLine(FormatOffset(preview.LastDifferenceOffset));
        builder.Append("Gates: backup ");
        builder.Append(preview.BackupRequired ? "required" : "not required");
        builder.Append(", diff preview ");
        builder.Append(preview.DiffPreviewRequired ? "required" : "not required");
        builder.Append(", manual confirmation ");
        builder.Append(preview.ManualConfirmationRequired ? "required" : "not required");
        builder.Append(", Save command ");
        builder.AppendLine(preview.SaveCommandEnabled ? "enabled" : "disabled");
        builder.Append("Confirmation phrase: ");
        builder.AppendLine(FormatUnknown(preview.ManualConfirmationPhrase));
        builder.Append("Preview evidence ID: ");
        builder.AppendLine(FormatUnknown(preview.EvidenceId));
        builder.Append("Stop reason: ");
        builder.AppendLine(FormatUnknown(preview.StopReason));
        AppendDiffPreviewEntries(builder, preview.DiffPreviewEntries);
        return builder.ToString();
    }

    /// <summary>
    /// Lists at most the first 24 slots, then a count of the rest. For example, 30 slots give 24
    /// lines followed by "... 6 more slot(s)". TrimEnd drops the final newline left by the loop
    /// when there are 24 slots or fewer.
    /// </summary>
    private static string FormatSlots(IReadOnlyList<DREditSampleSlot> slots)
    {
        if (slots.Count == 0)
        {
            return "No sample slot records are available yet.";
        }

        StringBuilder builder = new();
        foreach (DREditSampleSlot slot in slots.Take(24))
        {
            builder.Append(slot.GroupName);
            builder.Append(" / ");
            builder.Append(slot.SlotName);
            builder.Append(" (");
            builder.Append(slot.SlotId);
            builder.Append("): ");
            builder.Append(slot.Status);
            builder.Append(", ");
            builder.Append(slot.Width);
            builder.Append('x');
            builder.Append(slot.Height);
            builder.Append(", RGB ");
            builder.Append(slot.RgbByteCount);
            builder.Append(" byte(s)");
            builder.AppendLine();
        }

        if (slots.Count > 24)
        {
            builder.Append("... ");
            builder.Append(slots.Count - 24);
            builder.Append(" more slot(s)");
        }

        return builder.ToString().TrimEnd();
    }

    private static void AppendDiffPreviewEntries(
        StringBuilder builder,
        IReadOnlyList<DREditSaveDiffEntry> entries)
    {
        builder.Append("Diff preview: ");
        if (entries.Count == 0)
        {
            builder.Append("(none)");
            return;
        }

        builder.AppendLine();
        foreach (DREditSaveDiffEntry entry in entries.Take(12))
        {
            builder.Append("  @");
            builder.Append(entry.Offset.ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.Append(": ");
            builder.Append(entry.OriginalHex);
            builder.Append(" -> ");
            builder.AppendLine(entry.ProposedHex);
        }
    }

    /// <summary>
    /// Writes nothing at all for an empty list, so no label line appears. Otherwise it joins at
    /// most 8 values with commas and appends ", ..." when more exist; 10 keys, for example, show 8
    /// values followed by ", ...".
    /// </summary>
    private static void AppendPreviewList(
        StringBuilder builder,
        IReadOnlyList<string> values,
        string label)
    {
        if (values.Count == 0)
        {
            return;
        }

        builder.Append(label);
        builder.Append(": ");
        builder.Append(string.Join(", ", values.Take(8)));
        if (values.Count > 8)
        {
            builder.Append(", ...");
        }

        builder.AppendLine();
    }

    /// <summary>
    /// A key absent from the settings gives an empty string rather than null. The summaries show
    /// that empty string as "(unknown)", while the services receive it as-is.
    /// </summary>
    private static string GetSettingsValue(
        SettingsLoadResult settings,
        string key)
    {
        return settings.Values.TryGetValue(key, out string? value) ? value : string.Empty;
    }

    private static string FormatUnknown(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "(unknown)" : value;
    }

    /// <summary>
    /// Any negative offset prints as "(none)"; zero and above print as plain invariant-culture
    /// digits.
    /// </summary>
    private static string FormatOffset(long offset)
    {
        return offset < 0 ? "(none)" : offset.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Shows a single number when the requested and normalized indices agree. When they differ,
    /// both are shown with an arrow; for example, requested 7 and normalized 3 give "7 -&gt; 3".
    /// </summary>
    private static string FormatSampleIndex(DREditLegacyOpenSampleComparison comparison)
    {
        return comparison.RequestedSampleIndex == comparison.NormalizedSampleIndex
            ? comparison.NormalizedSampleIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : comparison.RequestedSampleIndex.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                " -> " +
                comparison.NormalizedSampleIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

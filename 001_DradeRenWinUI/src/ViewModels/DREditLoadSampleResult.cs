using System.Collections.Generic;
using DradeRen.Core.DREdit;
using DradeRen.Core.Settings;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Represents the result of loading a DREdit sample.
/// Includes all evidence, comparison, and preview information for UI display.
/// </summary>
internal sealed record DREditLoadSampleResult(
    SettingsLoadResult Settings,
    DREditSampleEvidence Evidence,
    DREditLegacyOpenSampleComparison Comparison,
    DREditSavePreview SavePreview,
    DREditRepresentativeSampleParityReport? RepresentativeSampleReport,
    IReadOnlyList<byte> ProposedBytes,
    InfoBarSeverity InfoBarSeverity,
    string InfoBarTitle,
    string InfoBarMessage,
    string SampleEvidenceSummary,
    string LegacyComparisonSummary,
    string SavePreviewSummary,
    string SampleSlotsSummary);

/*
 * Groups everything a screen settings page shows into one value: a severity, title and message for
 * each of two info bars, plus status, checklist and evidence text.
 */
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// As a positional record, its properties are init-only and compare by value, so two states with
/// identical fields are equal.
/// </summary>
internal sealed record ScreenSettingsPageState(
    InfoBarSeverity BoundsInfoBarSeverity,
    string BoundsInfoBarTitle,
    string BoundsInfoBarMessage,
    InfoBarSeverity EnvironmentMatrixInfoBarSeverity,
    string EnvironmentMatrixInfoBarTitle,
    string EnvironmentMatrixInfoBarMessage,
    string DesktopBoundsText,
    string MouseSafetyText,
    string ScreenReadinessText,
    string EnvironmentSmokeMatrixText,
    string OperatorEvidenceStatusText,
    string OperatorEvidenceMissingText,
    string OperatorEvidenceRemainingChecklistText,
    string EnvironmentEvidenceDirectory,
    string EnvironmentEvidenceFileText);

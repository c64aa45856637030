/*
 * Groups an InfoBar severity, title and message with an evidence bundle summary string.
 */
namespace DradeRen.WinUI.ViewModels;

internal sealed record RunEvidenceBundleLoadResult(
    Microsoft.UI.Xaml.Controls.InfoBarSeverity InfoBarSeverity,
    string InfoBarTitle,
    string InfoBarMessage,
    string EvidenceBundleSummary);

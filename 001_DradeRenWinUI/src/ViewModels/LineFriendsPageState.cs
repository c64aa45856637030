/*
 * Holds, as immutable positional records, the display state of the LineFriends page and the
 * outcomes of its screen-evidence and capture-evidence commands, each pairing InfoBar title,
 * message and severity with a summary string.
 */
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Being a record, two states with the same values compare equal.
/// </summary>
internal sealed record LineFriendsPageState(
    InfoBarSeverity InfoBarSeverity,
    string InfoBarTitle,
    string InfoBarMessage,
    string CategorySummary,
    string DryRunSummary,
    string LineWindowSummary,
    string LineWindowCandidates,
    string ScreenEvidenceSummary,
    string FriendListEvidenceSummary,
    string ScanStatusEvidenceSummary,
    string CaptureParityGateSummary,
    string DryRunSteps,
    string DryRunLog,
    string ActionLogExportSummary,
    string ActionLogExportText,
    bool CanUseScreenEvidenceImage,
    bool CanSaveCaptureEvidenceBundle);

internal sealed record LineFriendsScreenEvidenceCommandResult(
    string Title,
    string Message,
    InfoBarSeverity Severity,
    string ScreenEvidenceSummary,
    bool IsSuccess);

/// <summary>
/// Same shape as the screen-evidence result; only the summary field differs.
/// </summary>
internal sealed record LineFriendsCaptureEvidenceCommandResult(
    string Title,
    string Message,
    InfoBarSeverity Severity,
    string CaptureEvidenceSummary,
    bool IsSuccess);

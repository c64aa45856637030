/*
 * Bundles everything the robot settings page shows into one immutable value: the info bar's
 * severity, title and message, ready-formatted text for each settings section, and the load
 * result, readiness evidence and proposed values that text reflects.
 */
using System.Collections.Generic;
using DradeRen.Core.Settings;
using Microsoft.UI.Xaml.Controls;

namespace DradeRen.WinUI.ViewModels;

/// <summary>
/// Each positional parameter becomes an init-only property, so a with-expression yields an updated
/// copy and leaves the original untouched.
/// </summary>
internal sealed record RobotSettingsPageState(
    InfoBarSeverity InfoBarSeverity,
    string InfoBarTitle,
    string InfoBarMessage,
    string ProfileText,
    string SettingsPathText,
    string SettingsStatusText,
    string WorkModeText,
    string AutomationTimingText,
    string MouseActionText,
    string MouseWheelText,
    string LineModeText,
    string LineTimingText,
    string ScreenProfilesText,
    SettingsLoadResult LoadResult,
    RobotSettingsReadinessEvidence ReadinessEvidence,
    IReadOnlyDictionary<string, string> ProposedValues,
    string ReadinessEvidenceText,
    string SaveCutoverProposalText,
    string SaveCutoverApprovalText);

/*
 * Tests the robot settings page's view-model over a LegacySettingsStore that reads a temporary INI
 * file. Load reads the file and builds readiness evidence and a set of proposed values.
 * EvaluateSaveCutoverApproval then judges those results against a confirmation phrase and five
 * review flags. The first test covers a full approval and each single way it can be refused. The
 * second shows that a missing file blocks readiness, and so approval, and that nothing creates the
 * file.
 */
using DradeRen.Core.Settings;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Settings;

public sealed class RobotSettingsPageViewModelTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("robot-settings-").FullName;

    public void Dispose() => Directory.Delete(directory, recursive: true);

    [Fact]
    public void LoadGivesReadyEvidenceAndApprovalNeedsExactPhraseAndEveryReviewFlag()
    {
        string path = Path.Combine(directory, "LegacySettings.ini");
        // A small key=value settings file with one comment line. Its values feed the status,
        // mouse-action and proposed-value assertions below.
        File.WriteAllLines(path, new[]
        {
            "# test settings",
            "Settings.FileVersion=1",
            "Automation.WorkMode=LINE",
            "Automation.SelectedScreenList=1",
            "Automation.SearchDelaySeconds=5",
            "Input.MouseAction=Left click",
            "Input.MousePoint=X=10, Y=20",
            "Line.CategoryList=Friends",
            "Screen.ProfileSummary=Screen 1: primary display"
        });
        var viewModel = new RobotSettingsPageViewModel(new LegacySettingsStore(path));

        RobotSettingsPageState state = viewModel.Load();

        Assert.Equal(InfoBarSeverity.Success, state.InfoBarSeverity);
        Assert.Equal(path, state.SettingsPathText);
        Assert.Equal("Status: Loaded, version: 1, exists: True", state.SettingsStatusText);
        Assert.Equal("Action: Left click, point: X=10, Y=20", state.MouseActionText);
        Assert.True(state.ReadinessEvidence.IsReady, state.ReadinessEvidence.Message);
        // Readiness can pass while saving stays blocked as read-only.
        Assert.True(state.ReadinessEvidence.IsReadOnlySaveBlocked);
        // The proposed values change two settings from the file: SearchDelaySeconds goes from 5 to
        // 6, and CategoryList Friends gains ;WinUI-Cutover-Preview. These two changes are the
        // AllowedChangeCount of 2 checked later.
        Assert.Equal("6", state.ProposedValues["Automation.SearchDelaySeconds"]);
        Assert.Equal("Friends;WinUI-Cutover-Preview", state.ProposedValues["Line.CategoryList"]);
        Assert.Contains("blocked before cutover approval", state.SaveCutoverApprovalText);

        // This local function reuses the loaded state, so each call varies only the phrase and the
        // five flags. The flags are passed in the order diff, evidence ids, backup, rollback,
        // operator confirmation, which matches flagStopReasons.
        RobotSettingsSaveCutoverApprovalEvidence Evaluate(string phrase, bool[] flags) =>
            viewModel.EvaluateSaveCutoverApproval(
                state.LoadResult,
                state.ReadinessEvidence,
                state.ProposedValues,
                phrase,
                flags[0],
                flags[1],
                flags[2],
                flags[3],
                flags[4]);

        string phrase = RobotSettingsPageViewModel.SaveCutoverManualConfirmationPhrase;
        RobotSettingsSaveCutoverApprovalEvidence approved = Evaluate(phrase, new[] { true, true, true, true, true });
        Assert.True(approved.CanApproveCutover, approved.Message);
        // An approved cutover still leaves the WinUI save command disabled.
        Assert.False(approved.WinUiSaveCommandCanExecute);
        Assert.Equal(2, approved.AllowedChangeCount);
        // The backup path is the settings path followed by .bak. and a suffix.
        Assert.StartsWith(path + ".bak.", approved.BackupPath);
        Assert.Equal(state.ReadinessEvidence.EvidenceId, approved.ReadinessEvidenceId);

        // A lowercased copy of the phrase is refused, so the phrase must match exactly, letter
        // case included.
        Assert.Equal(
            "robot-settings-save-cutover-confirmation-mismatch",
            Evaluate(phrase.ToLowerInvariant(), new[] { true, true, true, true, true }).StopReason);
        string[] flagStopReasons =
        {
            "robot-settings-save-cutover-diff-hidden",
            "robot-settings-save-cutover-evidence-ids-hidden",
            "robot-settings-save-cutover-backup-preview-missing",
            "robot-settings-save-cutover-rollback-preview-missing",
            "robot-settings-save-cutover-operator-confirmation-missing"
        };
        // Clears one flag at a time, and each run must fail with the stop reason at the same
        // index. A single missing review step is therefore enough to block approval.
        for (int index = 0; index < flagStopReasons.Length; index++)
        {
            bool[] flags = { true, true, true, true, true };
            flags[index] = false;
            RobotSettingsSaveCutoverApprovalEvidence blocked = Evaluate(phrase, flags);
            Assert.False(blocked.CanApproveCutover);
            Assert.Equal(flagStopReasons[index], blocked.StopReason);
        }
    }

    [Fact]
    public void MissingSettingsFileIsShownAsUnavailableAndBlocksReadinessAndApproval()
    {
        string path = Path.Combine(directory, "absent.ini");
        var viewModel = new RobotSettingsPageViewModel(new LegacySettingsStore(path));

        RobotSettingsPageState state = viewModel.Load();

        Assert.Equal(InfoBarSeverity.Warning, state.InfoBarSeverity);
        Assert.Equal("Legacy settings unavailable", state.InfoBarTitle);
        Assert.Equal("Legacy settings file was not found: " + path, state.InfoBarMessage);
        Assert.Equal("Status: Missing, version: Unknown, exists: False", state.SettingsStatusText);
        Assert.False(state.ReadinessEvidence.IsReady);
        // The load failure becomes the readiness stop reason.
        Assert.Equal("robot-settings-load-failed", state.ReadinessEvidence.StopReason);

        // The correct phrase with every flag set still fails, and the stop reason names the
        // blocked readiness.
        RobotSettingsSaveCutoverApprovalEvidence approval = viewModel.EvaluateSaveCutoverApproval(
            state.LoadResult,
            state.ReadinessEvidence,
            state.ProposedValues,
            RobotSettingsPageViewModel.SaveCutoverManualConfirmationPhrase,
            true,
            true,
            true,
            true,
            true);
        Assert.False(approval.CanApproveCutover);
        Assert.Equal("robot-settings-save-cutover-readiness-blocked", approval.StopReason);
        // Evaluating approval must not create the missing settings file.
        Assert.False(File.Exists(path));
    }
}

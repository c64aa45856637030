/*
 * Drives the LINE friends page's view-model through a dry run and a save-and-reload of its capture
 * evidence bundle, using the real settings, evidence and file services. CreateViewModel writes a
 * legacy settings file, a saved friend list and a capture-status file into a per-test temporary
 * folder, so every view-model it builds reads the same inputs. Only the window lookup, desktop and
 * image capture are faked. The first test saves a bundle from one view-model and loads it into a
 * second to prove the evidence survives the round trip. The second test covers a missing LINE
 * window and an empty bundle folder.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Diagnostics;
using DradeRen.Core.Line;
using DradeRen.Core.Screen;
using DradeRen.Core.Settings;
using DradeRen.Core.Windows;
using DradeRen.WinUI.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Xunit;

namespace DradeRen.WinUI.Tests.Line;

public sealed class LineFriendsPageViewModelTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory makes a separate folder for each test instance. Dispose removes it
    /// together with everything the tests and services wrote there.
    /// </summary>
    private readonly string directory = Directory.CreateTempSubdirectory("line-friends-").FullName;

    public void Dispose() => Directory.Delete(directory, recursive: true);

    [Fact]
    public void DryRunPlansTheScanFromSettingsWindowAndSavedListThenTheBundleSavesAndLoadsBackEqual()
    {
        LineFriendsPageViewModel viewModel = CreateViewModel(new FakeLineWindow(lineWindowFound: true));

        LineFriendsPageState state = viewModel.RunDryRun();

        Assert.Equal(InfoBarSeverity.Success, state.InfoBarSeverity);
        Assert.Equal("LINE window detected", state.InfoBarTitle);
        // The summary joins the semicolon-separated Line.CategoryList from the settings file with
        // a comma and a space.
        Assert.Equal("Friends, Family", state.CategorySummary);
        Assert.StartsWith("1. [Succeeded] Load legacy settings", state.DryRunSteps);
        Assert.Contains("4. [Succeeded] Find LINE desktop window", state.DryRunSteps);
        Assert.Contains("5. [Succeeded] Prepare LINE screenshot evidence", state.DryRunSteps);
        Assert.Contains("6. [Succeeded] Load saved LINE friend list", state.DryRunSteps);
        Assert.Contains("7. [Succeeded] Load LINE scan status evidence", state.DryRunSteps);
        Assert.Contains("11. [Skipped] Scan category 2", state.DryRunSteps);
        // The cap of 5 comes from Automation.RunTargetCount=5 in the settings file that
        // CreateViewModel writes.
        Assert.Contains("Would cap the run at 5 target(s)", state.DryRunSteps);
        Assert.Contains("13. [Succeeded] Stop before input", state.DryRunSteps);
        Assert.Contains("Steps: 13, log entries: 13", state.DryRunSummary);
        Assert.True(state.CanUseScreenEvidenceImage);
        // The gate summary is passed as the failure message, so a closed gate shows why it is
        // closed.
        Assert.True(state.CanSaveCaptureEvidenceBundle, state.CaptureParityGateSummary);
        // The saved list has four entries but three friends. The full-width ａｍｙ counts as a
        // duplicate of Amy, which gives TotalCount 3 and DuplicateLineCount 1.
        Assert.Equal(3, viewModel.CurrentFriendListEvidence!.TotalCount);
        Assert.Equal(1, viewModel.CurrentFriendListEvidence.DuplicateLineCount);

        string bundle = Path.Combine(directory, "bundle");
        LineFriendsCaptureEvidenceCommandResult saved = viewModel.SaveCaptureEvidenceBundle(bundle);
        Assert.True(saved.IsSuccess, saved.CaptureEvidenceSummary);
        LineFriendListEvidence savedList = viewModel.CurrentFriendListEvidence;
        // A separate view-model reads the bundle, so the loaded evidence must come from the files
        // rather than from the first view-model's memory.
        LineFriendsPageViewModel reader = CreateViewModel(new FakeLineWindow(lineWindowFound: true));

        LineFriendsCaptureEvidenceCommandResult loaded = reader.LoadCaptureEvidenceBundle(bundle);

        Assert.True(loaded.IsSuccess, loaded.CaptureEvidenceSummary);
        Assert.Equal(savedList.SaveLines, reader.CurrentFriendListEvidence!.SaveLines);
        Assert.Equal(savedList.EvidenceId, reader.CurrentFriendListEvidence.EvidenceId);
        LineFriendScanStatusEvidence status = reader.CurrentScanStatusEvidence!;
        // The bundle holds the de-duplicated list, so its status counts no duplicates.
        Assert.Equal((true, 2, 2, 3, 0, "全分類建立完成"), (status.Adopted, status.ScannedCategories, status.CompletedCategories, status.TotalFriends, status.DuplicateFriends, status.Note));
        Assert.Equal(savedList.EvidenceId, status.FriendListEvidenceId);
        Assert.True(reader.CurrentCaptureParityGateEvidence!.IsReady);
        Assert.Equal(saved.Message, loaded.Message);
        // The gate summary written at save names the same ids the reloaded bundle gives.
        Dictionary<string, string> gateFile = File.ReadAllLines(Path.Combine(bundle, "line_capture_parity_gate.txt"))
            .Skip(1)
            .Select(line => line.Split('\t'))
            .ToDictionary(parts => parts[0], parts => parts[1]);
        Assert.Equal(gateFile["EvidenceId"], reader.CurrentCaptureParityGateEvidence.EvidenceId);
        Assert.Equal(gateFile["ScanStatusEvidenceId"], status.EvidenceId);
    }

    [Fact]
    public void WithoutALineWindowTheDryRunStillPlansAndAnEmptyFolderIsNoBundle()
    {
        LineFriendsPageViewModel viewModel = CreateViewModel(new FakeLineWindow(lineWindowFound: false));

        LineFriendsPageState state = viewModel.RunDryRun();

        Assert.Equal(InfoBarSeverity.Informational, state.InfoBarSeverity);
        Assert.Equal("LINE window not detected", state.InfoBarTitle);
        // With no window, step 4 is skipped and gives its reason on the next line, joined with the
        // platform newline.
        Assert.Contains("4. [Skipped] Find LINE desktop window" + System.Environment.NewLine + "No window titled LINE was found.", state.DryRunSteps);
        Assert.Contains("5. [Skipped] Prepare LINE screenshot evidence", state.DryRunSteps);
        // Without a window there are no bounds to capture, so screenshot preparation reports
        // capture-bounds-unavailable and no image can be used.
        Assert.Contains("capture-bounds-unavailable", state.DryRunSteps);
        Assert.False(state.CanUseScreenEvidenceImage);

        // The folder exists but holds no files, so loading is blocked with the
        // friend-list-file-missing reason.
        string empty = Directory.CreateDirectory(Path.Combine(directory, "empty")).FullName;
        LineFriendsCaptureEvidenceCommandResult loaded = viewModel.LoadCaptureEvidenceBundle(empty);

        Assert.False(loaded.IsSuccess);
        Assert.Equal("Load blocked", loaded.Title);
        Assert.Contains("[line-capture-evidence-friend-list-file-missing]", loaded.Message);
    }

    private LineFriendsPageViewModel CreateViewModel(IWindowTargetService windowTargetService)
    {
        // Rewritten on every call, so both view-models in the first test see identical settings.
        string settingsPath = Path.Combine(directory, "LegacySettings.ini");
        File.WriteAllLines(settingsPath, new[]
        {
            "Automation.WorkMode=LINE",
            "Automation.RunTargetCount=5",
            "Line.CategoryList=Friends;Family",
            "Line.AutoLaunchEnabled=False"
        });
        string listFolder = Directory.CreateDirectory(Path.Combine(directory, "LineFriends")).FullName;
        // After the #AGT_LINE_FRIENDS_V2 header, each line holds a category and a name separated
        // by a tab. Amy and ａｍｙ differ only in width and case.
        File.WriteAllLines(Path.Combine(listFolder, "line_friends.txt"), new[]
        {
            "#AGT_LINE_FRIENDS_V2",
            "Friends\tAmy",
            "Friends\tBob",
            "Friends\tａｍｙ",
            "Family\tCarl"
        });
        // Status evidence already on disk: two categories scanned and completed, three friends and
        // one duplicate, which matches the list above.
        File.WriteAllLines(Path.Combine(listFolder, "line_friends_capture_status.txt"), new[]
        {
            "#AGT_LINE_FRIENDS_CAPTURE_STATUS_V1",
            "CreatedAt\t2024-05-01 10:00:00",
            "ListPath\tline_friends.txt",
            "Adopted\tTrue",
            "ScannedCategories\t2",
            "CompletedCategories\t2",
            "TotalFriends\t3",
            "DuplicateFriends\t1",
            "SwitchFailed\t0",
            "StoppedBeforeEnd\t0",
            "CurrentListFallback\t0",
            "Note\t全分類建立完成"
        });

        // Every service here is the program's real implementation except windowTargetService and
        // the desktop and image providers behind the screen capture service.
        return new LineFriendsPageViewModel(
            new LegacySettingsStore(settingsPath),
            new LineDryRunService(),
            new LineFriendListEvidenceService(),
            new LineFriendScanStatusEvidenceService(),
            new LineFriendCaptureParityGateEvidenceService(),
            new LineFriendCaptureEvidenceFileService(),
            windowTargetService,
            new SafeScreenCaptureEvidenceService(new FakeDesktop(), new FakeScreenImage()),
            new ScreenCaptureEvidenceFileService(),
            new ActionLogExportService());
    }

    /// <summary>
    /// Returns the same successful image/png result whatever bounds are requested, so screenshot
    /// evidence never reads the real screen.
    /// </summary>
    private sealed class FakeScreenImage : IScreenImageCaptureProvider
    {
        public ScreenImageCaptureResult Capture(AutomationBounds bounds) =>
            new(true, new byte[] { 0x89, 0x50, 0x4E, 0x47 }, "captured", "image/png", ".png");
    }
}

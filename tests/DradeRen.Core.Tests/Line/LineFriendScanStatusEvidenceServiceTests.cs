/*
 * Tests that scan status evidence is read from tab-separated key and value lines that must start
 * with the service's header, is bound to the ID of the friend list it is built against, and
 * reaches the capture parity gate. A two-friend list is built once and shared. The single test
 * feeds it four inputs in turn: a complete status, the same status with a stopped marker, the
 * lines without a header, and a count that is not a number.
 */
using DradeRen.Core.Line;
using Xunit;

namespace DradeRen.Core.Tests.Line;

public sealed class LineFriendScanStatusEvidenceServiceTests
{
    /// <summary>
    /// Two friend rows, matching the TotalFriends value of 2 in the complete status below.
    /// </summary>
    private static readonly LineFriendListEvidence FriendList = new LineFriendListEvidenceService().BuildEvidenceFromLines(
        new[] { LineFriendListEvidenceService.FileHeader, "Friends\tAmy", "Friends\tBob" });

    /// <summary>
    /// Puts the status header first; the header-less case below passes the raw lines to show what
    /// happens when it is missing.
    /// </summary>
    private static string[] StatusLines(params string[] values) =>
        new[] { LineFriendScanStatusEvidenceService.FileHeader }.Concat(values).ToArray();

    [Fact]
    public void StatusIsReadBoundToItsListAndAnIncompleteScanIsNotAFullCapture()
    {
        var service = new LineFriendScanStatusEvidenceService();
        var gate = new LineFriendCaptureParityGateEvidenceService();
        string[] complete =
        {
            "Adopted\tTrue", "ScannedCategories\t1", "CompletedCategories\t1", "TotalFriends\t2",
            "DuplicateFriends\t0", "Note\t全分類建立完成"
        };

        LineFriendScanStatusEvidence full = service.BuildEvidenceFromLines(StatusLines(complete), "status.txt", FriendList);
        Assert.True(full.IsVerifiedFullCapture, full.Message);
        Assert.Equal(FriendList.EvidenceId, full.FriendListEvidenceId);
        Assert.True(gate.Evaluate(FriendList, full).IsReady);

        // Adding StoppedBeforeEnd still parses successfully but withdraws full capture, and the
        // parity gate then reports its own stopped stop reason.
        LineFriendScanStatusEvidence stopped = service.BuildEvidenceFromLines(StatusLines(complete.Append("StoppedBeforeEnd\t1").ToArray()), "status.txt", FriendList);
        Assert.True(stopped.IsSuccess);
        Assert.False(stopped.IsVerifiedFullCapture);
        Assert.Equal("line-friend-scan-status-stopped-before-end", stopped.StopReason);
        Assert.Equal("line-capture-parity-stopped-before-end", gate.Evaluate(FriendList, stopped).StopReason);

        // The same complete lines without the header row are rejected as an unknown format.
        Assert.Equal("line-friend-scan-status-format-unknown", service.BuildEvidenceFromLines(complete, "status.txt", FriendList).StopReason);
        // "two" cannot be read as a count, so the build fails and the message names the offending
        // key.
        LineFriendScanStatusEvidence invalid = service.BuildEvidenceFromLines(StatusLines("Adopted\tTrue", "TotalFriends\ttwo"), "status.txt", FriendList);
        Assert.False(invalid.IsSuccess);
        Assert.Equal("line-friend-scan-status-value-invalid", invalid.StopReason);
        Assert.Contains("TotalFriends", invalid.Message);
    }
}

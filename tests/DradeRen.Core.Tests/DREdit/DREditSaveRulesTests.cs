/*
 * These tests check the DREdit save preview and the controlled save against a real sample file in
 * a temp folder. Each test writes the bytes from DREditSampleFiles.Build into its own root and
 * loads them as evidence. Most tests then propose an edit made by inverting the RGB of slot 11 in
 * group 101. The tests expect a refusal to leave the folder untouched: the primary file is
 * unchanged and no backup or .lastgood copy appears. Dispose deletes the whole root, along with
 * any backups a successful save left behind.
 */
using DradeRen.Core.DREdit;
using Xunit;

namespace DradeRen.Core.Tests.DREdit;

/// <summary>Save preview and controlled save rules on a sample file written to a temp folder.</summary>
public sealed class DREditSaveRulesTests : IDisposable
{
    /// <summary>
    /// The confirmation must match this exactly. The first theory row passes the same words in
    /// lower case and expects a mismatch.
    /// </summary>
    private const string Phrase = "SAVE DREDIT SAMPLE";
    private readonly DREditSampleEvidenceService evidenceService = new();
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temp root with an
    /// empty Sys folder.
    /// </summary>
    private readonly string root = DREditSampleFiles.CreateRoot();

    [Fact]
    public void Preview_RefusesAProposalThatNoLongerParses()
    {
        var evidence = LoadSample(out _);
        // Dropping the final byte cuts into group 102. Its length field then claims one more byte
        // than remains, so the proposal no longer parses. RemovedByteCount is the one byte lost.
        var proposed = evidence.SourceBytes.Take(evidence.SourceBytes.Count - 1).ToArray();

        var preview = new DREditSavePreviewService(evidenceService).BuildPreview(evidence, proposed);

        Assert.False(preview.IsSuccess);
        Assert.Equal("dredit-save-preview-proposed-invalid", preview.StopReason);
        Assert.Equal(1, preview.RemovedByteCount);
    }

    [Fact]
    public void Preview_NamesTheBackupAfterTheTimestampAndSavesALastGoodSourceToItsPrimary()
    {
        var evidence = LoadSample(out var path);
        // The expected backup suffix is this timestamp's year, month and day digits, then a dash,
        // then its hour, minute and second digits.
        var timestamp = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero);
        // Same bytes, but flagged as loaded from the .lastgood copy. The preview must still aim
        // the save at the primary path, not at path + ".lastgood".
        var lastGoodEvidence = evidenceService.BuildEvidenceFromBytes(evidence.SourceBytes.ToArray(), path + ".lastgood", usedLastGood: true);
        var service = new DREditSavePreviewService(evidenceService);

        Assert.Equal(path + ".bak.20240102-030405", service.BuildPreview(evidence, null, timestamp).BackupPath);
        Assert.Equal(path, service.BuildPreview(lastGoodEvidence).DestinationPath);
    }

    [Theory]
    [InlineData("save dredit sample", true, "dredit-controlled-save-confirmation-mismatch")]
    [InlineData(Phrase, false, "dredit-controlled-save-no-changes")]
    public void ControlledSave_StopsBeforeWritingUnlessEveryCheckPassesAndWriteIsAsked(
        string confirmation,
        bool changeBytes,
        string expectedStopReason)
    {
        var evidence = LoadSample(out var path);
        // The mismatch row proposes a real change, so only the lowercase phrase can stop it. The
        // no-changes row passes null with the correct phrase. The null-forgiving operator only
        // quiets the nullable warning.
        var proposed = changeBytes ? Invert(evidence) : null;

        var result = new DREditControlledSaveService(evidenceService).Save(
            new DREditControlledSaveRequest(evidence, proposed!, confirmation, executeWrite: false));

        Assert.False(result.IsSuccess);
        Assert.Equal(expectedStopReason, result.StopReason);
        Assert.Equal(DREditSampleFiles.Build(), File.ReadAllBytes(path));
        // Sys holds only the sample, so no backup or .lastgood file was created.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(path)!));
    }

    [Fact]
    public void ControlledSave_WritesWithBackupAndLastGoodWhenExecuted()
    {
        var evidence = LoadSample(out var path);
        var proposed = Invert(evidence);

        var result = new DREditControlledSaveService(evidenceService).Save(
            new DREditControlledSaveRequest(evidence, proposed, Phrase, executeWrite: true));

        Assert.True(result.IsSuccess, result.Message);
        // The backup keeps the bytes from before the save, and both the primary and .lastgood now
        // hold the proposal.
        Assert.Equal(DREditSampleFiles.Build(), File.ReadAllBytes(result.BackupPath));
        Assert.Equal(proposed, File.ReadAllBytes(path));
        Assert.Equal(proposed, File.ReadAllBytes(path + ".lastgood"));
    }

    [Fact]
    public void ControlledSave_RefusesASourceChangedOnDiskSinceItWasLoaded()
    {
        var evidence = LoadSample(out var path);
        var changedOnDisk = DREditSampleFiles.Build();
        // Flipping the low bit of the last byte, which is part of B01's RGB, keeps the length and
        // layout. Only a comparison of content with the loaded evidence can see the change.
        changedOnDisk[^1] ^= 0x01;
        File.WriteAllBytes(path, changedOnDisk);

        var result = new DREditControlledSaveService(evidenceService).Save(
            new DREditControlledSaveRequest(evidence, Invert(evidence), Phrase, executeWrite: true));

        Assert.Equal("dredit-controlled-save-source-changed", result.StopReason);
        Assert.False(result.BackupCreated || result.DestinationWritten);
        Assert.Equal(changedOnDisk, File.ReadAllBytes(path));
    }

    [Fact]
    public void MalformedSample_FallsBackToLastGood_WhichTheControlledSaveRefuses()
    {
        // The sample's first 20 bytes are group 101's 8-byte header plus the first 12 of A01's
        // 16-byte slot header. The group declares a 44-byte payload but only 12 bytes follow,
        // giving one invalid record.
        var path = DREditSampleFiles.WriteSample(root, DREditSampleFiles.Build().Take(20).ToArray());

        var malformed = evidenceService.LoadEvidence(path);
        // The last-good copy is written only after the first load, so that load has nothing to
        // fall back on and reports the parse failure.
        File.WriteAllBytes(path + ".lastgood", DREditSampleFiles.Build());
        var fallback = evidenceService.LoadEvidence(path);
        var save = new DREditControlledSaveService(evidenceService).Save(
            new DREditControlledSaveRequest(fallback, Invert(fallback), Phrase, executeWrite: true));

        Assert.False(malformed.IsSuccess);
        Assert.Equal("dredit-sample-parse-failed", malformed.StopReason);
        Assert.Equal(1, malformed.InvalidRecordCount);
        Assert.True(fallback.IsSuccess && fallback.UsedLastGood);
        // Evidence that came from the last-good copy cannot be saved. The primary file keeps its
        // 20 broken bytes.
        Assert.Equal("dredit-controlled-save-lastgood-source-readonly", save.StopReason);
        Assert.Equal(20, File.ReadAllBytes(path).Length);
    }

    public void Dispose()
    {
        Directory.Delete(root, recursive: true);
    }

    private DREditSampleEvidence LoadSample(out string path)
    {
        path = DREditSampleFiles.WriteSample(root, DREditSampleFiles.Build());
        return evidenceService.LoadEvidence(path);
    }

    private byte[] Invert(DREditSampleEvidence evidence)
    {
        // The proposal inverts A01, the 2x2 image in group 101, and leaves the source evidence
        // itself unchanged.
        return new DREditSlotMutationService(evidenceService).Mutate(
            new DREditSlotMutationRequest(evidence, 101, 11, DREditSlotMutationOperation.InvertRgb)).ProposedBytes.ToArray();
    }
}

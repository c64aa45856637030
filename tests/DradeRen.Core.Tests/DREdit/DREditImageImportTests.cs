using DradeRen.Core.DREdit;
using Xunit;

namespace DradeRen.Core.Tests.DREdit;

public sealed class DREditImageImportTests
{
    [Fact]
    public void BottomUpBmp_IsDecodedToTopDownRgbAndImportedIntoTheSlot()
    {
        // 2x2, 24-bit, rows stored bottom first as blue-green-red with two bytes of row padding.
        var pixels = new byte[]
        {
            3, 2, 1, 6, 5, 4, 0, 0, // bottom row
            9, 8, 7, 12, 11, 10, 0, 0, // top row
        };
        var evidenceService = new DREditSampleEvidenceService();
        var evidence = evidenceService.BuildEvidenceFromBytes(DREditSampleFiles.Build(), "sample.dat");

        var import = new DREditImageImportService().ParseBmp(Bmp(2, 2, 24, 0, pixels), "pick.bmp");
        var mutation = new DREditSlotMutationService(evidenceService).Mutate(new DREditSlotMutationRequest(
            evidence, 101, 11, DREditSlotMutationOperation.ImportRgb, importRgbBytes: import.RgbBytes, importWidth: 2, importHeight: 2));
        var importedSlot = evidenceService.BuildEvidenceFromBytes(mutation.ProposedBytes.ToArray()).Slots.Single(slot => slot.SlotId == 11);

        var expectedRgb = new byte[] { 7, 8, 9, 10, 11, 12, 1, 2, 3, 4, 5, 6 };
        Assert.True(import.IsSuccess, import.Message);
        Assert.Equal((2, 2, "image/bmp"), (import.Width, import.Height, import.ContentType));
        Assert.Equal(expectedRgb, import.RgbBytes);
        Assert.True(mutation.IsSuccess, mutation.Message);
        Assert.Equal(expectedRgb, importedSlot.RgbBytes);
    }

    [Theory]
    [InlineData("PNG", "dredit-image-import-not-bmp")]
    [InlineData("8-bit", "dredit-image-import-unsupported-format")]
    [InlineData("compressed", "dredit-image-import-unsupported-format")]
    [InlineData("short-pixels", "dredit-image-import-pixels-truncated")]
    public void UnusableFiles_AreRefusedWithAReason(string kind, string expectedStopReason)
    {
        var bytes = kind switch
        {
            "PNG" => new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }.Concat(new byte[60]).ToArray(),
            "8-bit" => Bmp(2, 2, 8, 0, new byte[8]),
            "compressed" => Bmp(2, 2, 24, 1, new byte[16]),
            _ => Bmp(2, 2, 24, 0, new byte[10]),
        };

        var result = new DREditImageImportService().ParseBmp(bytes, "pick.bmp");

        Assert.False(result.IsSuccess);
        Assert.Equal(expectedStopReason, result.StopReason);
        Assert.Empty(result.RgbBytes);
    }

    private static byte[] Bmp(int width, int height, int bitCount, int compression, byte[] pixels)
    {
        var header = new byte[54];
        header[0] = (byte)'B';
        header[1] = (byte)'M';
        BitConverter.GetBytes(54 + pixels.Length).CopyTo(header, 2);
        BitConverter.GetBytes(54).CopyTo(header, 10);
        BitConverter.GetBytes(40).CopyTo(header, 14);
        BitConverter.GetBytes(width).CopyTo(header, 18);
        BitConverter.GetBytes(height).CopyTo(header, 22);
        BitConverter.GetBytes((short)1).CopyTo(header, 26);
        BitConverter.GetBytes((short)bitCount).CopyTo(header, 28);
        BitConverter.GetBytes(compression).CopyTo(header, 30);
        return header.Concat(pixels).ToArray();
    }
}

/*
 * Checks both capture paths against a fake 1920x1080 desktop. Bounds inside it are captured and
 * saved as a .bmp named after the evidence ID, and the file reads back byte for byte. Bounds that
 * reach past the desktop edge are refused before the image provider is called, and the file
 * service then declines the failed result without creating its folder. The fake provider records
 * the bounds it was asked for, so a null value proves no pixels were read.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Screen;
using Xunit;

namespace DradeRen.Core.Tests.Screen;

/// <summary>
/// Capture evidence as the program joins it: the safe capture service checks the target against
/// the desktop, then the file service saves the image. Only the Windows desktop and its pixels are
/// faked.
/// </summary>
public sealed class SafeScreenCaptureEvidenceTests : IDisposable
{
    /// <summary>
    /// Not created here, so the tests can assert that a save creates the folder or that a refusal
    /// leaves none.
    /// </summary>
    private readonly string directory = Path.Combine(Path.GetTempPath(), "screen-evidence-" + Guid.NewGuid().ToString("N"));
    private readonly FakeDesktop desktop = new(new AutomationBounds(0, 0, 1920, 1080));
    private readonly FakeScreenImage image = new();

    public void Dispose()
    {
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, true);
        }
    }

    [Fact]
    public void CaptureInsideTheDesktopIsSavedAndReadsBack()
    {
        SafeScreenCaptureEvidenceService capture = new(desktop, image);
        ScreenCaptureEvidenceFileService files = new();

        // 100+640 = 740 and 50+480 = 530, both within 1920x1080, so the bounds lie wholly inside
        // the desktop.
        ScreenCaptureResult result = capture.PrepareEvidence(
            new ScreenCaptureRequest(new AutomationBounds(100, 50, 640, 480), "test", "LINE", "LINE.exe", "window-1"));
        ScreenCaptureEvidenceFileResult saved = files.Save(result, directory);

        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal("window-1", result.RelatedEvidenceId);
        Assert.True(saved.IsSuccess, saved.Message);
        Assert.True(saved.CreatedDirectory);
        Assert.Equal(result.EvidenceId + ".bmp", saved.FileName);
        Assert.Equal(image.Bytes, File.ReadAllBytes(saved.FilePath));
        Assert.Equal(new AutomationBounds(100, 50, 640, 480).ToString(), image.CapturedBounds?.ToString());
    }

    [Fact]
    public void CaptureOutsideTheDesktopIsRefusedBeforeAnyPixelIsReadAndNothingIsSaved()
    {
        SafeScreenCaptureEvidenceService capture = new(desktop, image);

        // 1800+640 = 2440 exceeds 1920 and 900+480 = 1380 exceeds 1080, so the bounds extend past
        // the desktop.
        ScreenCaptureResult result = capture.PrepareEvidence(
            new ScreenCaptureRequest(new AutomationBounds(1800, 900, 640, 480), "test"));
        ScreenCaptureEvidenceFileResult saved = new ScreenCaptureEvidenceFileService().Save(result, directory);

        Assert.False(result.IsSuccess);
        Assert.Equal("capture-bounds-outside-desktop", result.StopReason);
        Assert.False(result.HasImage);
        Assert.Null(image.CapturedBounds);
        Assert.False(saved.IsSuccess);
        Assert.Equal("screen-evidence-capture-unavailable", saved.StopReason);
        // The refused result leads to no write of any kind, not even the directory.
        Assert.False(Directory.Exists(directory));
    }

    private sealed class FakeDesktop(AutomationBounds bounds) : IDesktopBoundsProvider
    {
        public AutomationBounds GetVirtualDesktopBounds() => bounds;
    }

    private sealed class FakeScreenImage : IScreenImageCaptureProvider
    {
        /// <summary>
        /// The same fixed bytes are returned on every capture and compared with the saved file's
        /// content.
        /// </summary>
        public byte[] Bytes { get; } = { 0x42, 0x4D, 1, 2, 3, 4 };

        public AutomationBounds? CapturedBounds { get; private set; }

        /// <summary>
        /// Always succeeds; recording the requested bounds is what lets the refusal test prove it
        /// was never called.
        /// </summary>
        public ScreenImageCaptureResult Capture(AutomationBounds bounds)
        {
            CapturedBounds = bounds;
            return new ScreenImageCaptureResult(true, Bytes, "captured", "image/bmp", "bmp");
        }
    }
}

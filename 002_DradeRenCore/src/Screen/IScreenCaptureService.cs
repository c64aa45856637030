/*
 * Declares capturing the screen for a request and returning the capture result.
 */
namespace DradeRen.Core.Screen;

public interface IScreenCaptureService
{
    ScreenCaptureResult Capture(ScreenCaptureRequest request);
}

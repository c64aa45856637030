/*
 * Declares capturing a screen image for the given automation bounds and returning the image
 * capture result.
 */
using DradeRen.Core.Automation;
using DradeRen.Core.Screen;

namespace DradeRen.Core.Screen;

public interface IScreenImageCaptureProvider
{
    ScreenImageCaptureResult Capture(AutomationBounds bounds);
}

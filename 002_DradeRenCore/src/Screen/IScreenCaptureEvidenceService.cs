/*
 * Declares preparing screen capture evidence from a capture request, returning a capture result.
 */
namespace DradeRen.Core.Screen;

public interface IScreenCaptureEvidenceService
{
    ScreenCaptureResult PrepareEvidence(ScreenCaptureRequest request);
}

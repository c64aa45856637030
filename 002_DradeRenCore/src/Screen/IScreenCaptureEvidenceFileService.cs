/*
 * Declares saving a screen capture result as evidence, with overwrite defaulting to true. It
 * offers only Save and a default directory lookup.
 */
namespace DradeRen.Core.Screen;

public interface IScreenCaptureEvidenceFileService
{
    string GetDefaultEvidenceDirectory(string? baseDirectory = null);
    ScreenCaptureEvidenceFileResult Save(ScreenCaptureResult evidence, string directoryPath, bool overwrite = true);
}

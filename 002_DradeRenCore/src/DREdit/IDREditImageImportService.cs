namespace DradeRen.Core.DREdit;

public interface IDREditImageImportService
{
    DREditImageImportResult ParseBmp(byte[] bytes, string sourcePath);
}

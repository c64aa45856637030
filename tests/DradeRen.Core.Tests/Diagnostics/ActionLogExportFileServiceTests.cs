/*
 * This test exercises ActionLogExportFileService.Save in a directory that does not exist yet.
 * Blank content is refused, then the first real save creates the directory. A second save to the
 * same name is refused unless overwriteExisting is set. The finally block removes the directory
 * even when an assertion fails.
 */
using DradeRen.Core.Diagnostics;
using Xunit;

namespace DradeRen.Core.Tests.Diagnostics;

public class ActionLogExportFileServiceTests
{
    [Fact]
    public void SaveRefusesMissingContentAndKeepsAnExistingFileUnlessOverwriteIsAsked()
    {
        string directory = Path.Combine(Path.GetTempPath(), "agt-action-log-" + Guid.NewGuid().ToString("N"));
        var service = new ActionLogExportFileService();
        var export = new ActionLogExportResult(true, ActionLogExportFormat.Csv, 1, "log.csv", "a,b\r\n", "ready");
        try
        {
            // A single space counts as missing content.
            var blank = new ActionLogExportResult(true, ActionLogExportFormat.Csv, 0, "log.csv", " ", "ready");
            Assert.Equal("action-log-export-missing", service.Save(blank, directory).StopReason);

            ActionLogExportFileResult first = service.Save(export, directory);
            Assert.True(first.IsSuccess);
            // CreatedDirectory is true here, which shows the refused blank save did not create the
            // directory.
            Assert.True(first.CreatedDirectory);

            // The same export gives the same "log.csv" name, so this save finds the first file in
            // place.
            ActionLogExportFileResult second = service.Save(export, directory);
            Assert.False(second.IsSuccess);
            Assert.Equal("action-log-export-file-exists", second.StopReason);

            Assert.True(service.Save(export, directory, overwriteExisting: true).IsSuccess);
        }
        finally
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, recursive: true);
            }
        }
    }
}

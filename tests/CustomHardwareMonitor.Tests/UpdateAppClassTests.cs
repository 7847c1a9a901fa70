/*
 * Checks UpdateAppClass.Analysis by passing it the file URI of a temporary JSON file and comparing
 * each field of the single parsed entry. It also checks that a source which cannot be read yields
 * null rather than an exception.
 */
using CustomHardwareMonitor.Update;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CustomHardwareMonitor.Tests
{
    public class UpdateAppClassTests
    {
        [Fact]
        public void AnalysisReadsTheList()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // The JSON uses escaped slashes and non-ASCII text, and update_date is a count of Unix
            // seconds.
            File.WriteAllText(path, "[{\"id\":3,\"app_name\":\"1.5.0.0\",\"download_url\":\"https:\\/\\/example.com\\/download\",\"text\":\"新しいバージョン\",\"update_date\":1700000000}]");
            try
            {
                List<UpdateAppClass> updates = UpdateAppClass.Analysis(new Uri(path).AbsoluteUri);

                UpdateAppClass update = Assert.Single(updates);
                Assert.Equal(3, update.Id);
                Assert.Equal("1.5.0.0", update.AppName);
                Assert.Equal("https://example.com/download", update.DownloadURL);
                Assert.Equal("新しいバージョン", update.Text);
                // The expected value is that Unix second count in UTC, converted to local time.
                Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc).ToLocalTime(), update.UpdateDate);
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file is always removed.
                File.Delete(path);
            }
        }

        [Fact]
        public void SourceThatCannotBeReadGivesNull()
        {
            // A fresh GUID name means the file does not exist.
            Assert.Null(UpdateAppClass.Analysis(new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")).AbsoluteUri));
        }
    }
}

/*
 * Checks the progress form and the exception log. The progress form tests call ProgressFormUpdate
 * and check the window title, the bar and the label it sets, and when the form closes by itself.
 * The exception report tests point the log at a new temporary folder, log two exceptions and read
 * that day's XML file back.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using RenbeRen;
using Reporting;
using Xunit;

namespace OptiSet.Tests
{
    public class ProgressFormTests
    {
        [Fact]
        public void ProgressFormUpdate_SetsBarTitleLabel_AndClosesOnlyAtExactly100()
        {
            // The last argument makes the form close itself once an update reaches 100, so 99 must
            // still leave it open.
            using (var form = new WelvonixProgressForm(0, "Start", "Header", true))
            {
                Assert.Equal("Header", form.Text);
                form.Show();
                form.ProgressFormUpdate(40, "Copying");
                Assert.Equal("Copying 40%", form.Text);
                var bar = form.Controls.OfType<ProgressBar>().Single();
                var label = form.Controls.OfType<Label>().Single();
                Assert.Equal(40, bar.Value);
                // The title and the label carry the same text and percent, but the label puts a
                // line break and a space between them.
                Assert.Equal("Copying\n 40%", label.Text);
                form.ProgressFormUpdate(99, "Copying");
                Assert.True(form.Visible);
                form.ProgressFormUpdate(100, "Copying");
                // Closing may dispose the form or only hide it, and either passes.
                Assert.True(form.IsDisposed || !form.Visible);
            }
        }

        [Fact]
        public void ProgressForm_WithoutCloseOn100_StaysOpenUntilCloseProgressForm()
        {
            using (var form = new WelvonixProgressForm(0, "Start", "Header", false))
            {
                form.Show();
                form.ProgressFormUpdate(100, "Done");
                Assert.True(form.Visible);
                form.CloseProgressForm();
                Assert.True(form.IsDisposed || !form.Visible);
            }
        }
    }

    // Tests that point the exception log somewhere run one at a time.
    [Collection("Exception report")]
    public class ExceptionReportTests
    {
        [Fact]
        public void LogException_CreatesDayFile_AndAppendsSecondEntry()
        {
            // A new name on each run keeps this test's entries apart from earlier ones in the same
            // day file.
            string app = "App-" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(Path.GetTempPath(), "exlog-" + app);
            ExceptionReport.InitExceptionReport(dir);
            // The exception is thrown and caught so that it has a stack trace. The second one is
            // never thrown, so only the first entry's StackTrace is checked.
            try { throw new InvalidOperationException("first"); }
            catch (Exception ex) { ExceptionReport.LogException(app, false, ex); }
            // A second argument of false is logged as HANDLED, and true as UNHANDLED.
            ExceptionReport.LogException(app, true, new ArgumentException("second"));

            // There is one file per day, named after the current local date in day-month-year
            // order.
            string file = Path.Combine(dir, "ExceptionLog-" + DateTime.Now.ToString("dd-MM-yyyy") + ".xml");
            var doc = new XmlDocument();
            doc.Load(file);
            // Other code under test may log into the same file meanwhile: only this test's entries count.
            var entries = doc.DocumentElement.SelectNodes("Application[text()='" + app + "']");
            Assert.Equal(2, entries.Count);
            Assert.Equal("HANDLED", entries[0]["ExceptionHandling"].InnerText);
            Assert.Equal("System.InvalidOperationException", entries[0]["Exception"].InnerText);
            Assert.Equal("first", entries[0]["Message"].InnerText);
            Assert.False(string.IsNullOrEmpty(entries[0]["StackTrace"].InnerText));
            Assert.Equal("UNHANDLED", entries[1]["ExceptionHandling"].InnerText);
            Assert.Equal("second", entries[1]["Message"].InnerText);
            Directory.Delete(dir, true);
        }
    }
}

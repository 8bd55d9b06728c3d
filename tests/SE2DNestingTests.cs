/*
 * Drives the setup form through its controls and checks their texts and enabled states, and reads
 * the form's own log from an offset recorded before each action. xUnit builds a new instance per
 * test, so each test gets its own temp folder and a freshly shown form. The constructor must set
 * ProgramFiles before creating the form, and Dispose removes everything the test installed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SE2DNestingInstaller.Tests
{
    /// <summary>
    /// Drives the real setup form under a display. The README's test command sets MONO_IOMAP=all so
    /// that the form's backslash paths resolve, as in its start command.
    /// </summary>
    public class SE2DNestingTests : IDisposable
    {
        static readonly string strFormLog = Path.Combine(Path.GetTempPath(), "SE2DNestingSetup.log");
        /// <summary>
        /// A fresh GUID per instance keeps one test's install folder and ProgramFiles folder apart
        /// from every other test's.
        /// </summary>
        readonly string strTempDir = Path.Combine(Path.GetTempPath(), "SE2DNestingTests-" + Guid.NewGuid().ToString("N"));
        readonly SE2DNesting form;

        public SE2DNestingTests()
        {
            Directory.CreateDirectory(strTempDir);
            // This is set before the form exists so that its load, raised by Show, builds the
            // default location under this test's folder, as the first test checks.
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(strTempDir, "ProgramFiles"));
            form = new SE2DNesting();
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            // The recursive delete also removes the folder that the install test creates under
            // strTempDir.
            Directory.Delete(strTempDir, true);
        }

        Control Find(string name)
        {
            // The string indexer looks only at the form's direct children and gives null for a
            // name it does not find.
            return form.Controls[name];
        }

        static string FormLogSince(long lStart)
        {
            // FileShare.ReadWrite is needed because the logger keeps the file open for writing
            // with that same sharing.
            using (var stream = new FileStream(strFormLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The log is appended across runs, so skipping to lStart keeps only this test's
                // entries; with lStart 1200, reading begins at byte 1200.
                stream.Seek(lStart, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        static long FormLogLength()
        {
            // With no log yet the offset is 0, so the whole file written later is read.
            return File.Exists(strFormLog) ? new FileInfo(strFormLog).Length : 0;
        }

        [Fact]
        public void Load_ShowsEnglishTextsAndDefaultLocation()
        {
            Assert.Equal("Installing 2D Nesting", Find("lblTitle").Text);
            Assert.Equal("Install location:", Find("lblInstallLocation").Text);
            Assert.Equal("&Browse", Find("btnBrowse").Text);
            Assert.Equal("License file:", Find("lblLicenseFile").Text);
            Assert.Equal("Bro&wse", Find("btnBrowseLicenseFile").Text);
            Assert.Equal("&Install", Find("btnFinish").Text);
            Assert.True(Find("btnFinish").Enabled);

            string strLocation = Find("txtInstallLocation").Text;
            Assert.StartsWith(Path.Combine(strTempDir, "ProgramFiles") + "\\", strLocation);
            Assert.EndsWith("\\2D Nesting", strLocation);
        }

        [Fact]
        public void InstallLocation_EnablesInstallOnlyWhenNotEmpty()
        {
            Find("txtInstallLocation").Text = "";
            Assert.False(Find("btnFinish").Enabled);
            // A licence file alone does not re-enable the button while the location is empty.
            Find("txtLicenseFile").Text = "license.lic";
            Assert.False(Find("btnFinish").Enabled);
            Find("txtInstallLocation").Text = "/opt/2D Nesting";
            Assert.True(Find("btnFinish").Enabled);
            Assert.Equal("&Install", Find("btnFinish").Text);
        }

        [Fact]
        public void Install_RunsBundledSetupThenCloseEndsTheSetup()
        {
            // Inside strTempDir, so Dispose deletes it.
            string strAppDir = Path.Combine(strTempDir, "2D Nesting");
            Find("txtInstallLocation").Text = strAppDir;
            long lStart = FormLogLength();

            ((Button)Find("btnFinish")).PerformClick();

            Assert.True(Directory.Exists(strAppDir));
            // The bundled setup writes this verbose log, and it names the folder it was given.
            Assert.Contains(strAppDir, File.ReadAllText(Path.Combine(Path.GetTempPath(), "SE2DNestingInstall.log")));
            Assert.False(Find("txtInstallLocation").Enabled);
            Assert.False(Find("txtLicenseFile").Enabled);
            Assert.False(Find("btnBrowse").Enabled);
            Assert.False(Find("btnBrowseLicenseFile").Enabled);
            Assert.True(Find("btnFinish").Enabled);
            Assert.Equal(L10NStrings.GetStringForResourceID("STR_CLOSE"), Find("btnFinish").Text);

            ((Button)Find("btnFinish")).PerformClick();

            Assert.Contains("2D Nesting Installation complete", FormLogSince(lStart));
        }

        [Fact]
        public void Install_WithoutMedia_IsLoggedAsFailedAndLeavesInstall()
        {
            // Pointing the root at the empty temp folder means the installation media cannot be
            // found.
            SE2DNestingConstants.SE_2D_NESTING_INSTALL_ROOT_FOLDER = strTempDir;
            long lStart = FormLogLength();

            ((Button)Find("btnFinish")).PerformClick();

            string strLog = FormLogSince(lStart);
            Assert.Contains("2D Nesting Installation Media doesn't exist", strLog);
            Assert.Contains("2D Nesting Installation failed", strLog);
            Assert.True(Find("btnFinish").Enabled);
            Assert.Equal("&Install", Find("btnFinish").Text);
            Assert.True(Find("txtInstallLocation").Enabled);
        }

        [Fact]
        public void FormLog_ClosedTwiceIsOpenedAgainByTheNextEntry()
        {
            long lStart = FormLogLength();
            // The second close finds no open writer and does nothing; the next entry opens the
            // file again in append mode.
            SE2DNestingLogger.CloseLog();
            SE2DNestingLogger.CloseLog();
            SE2DNestingLogger.WriteLogEntry("entry after close");

            Assert.Contains("entry after close", FormLogSince(lStart));
        }
    }
}

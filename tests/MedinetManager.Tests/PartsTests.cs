using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Talmevik.Common.Utility;
using Talmevik.MultiThreadProgressDialog;
using Xunit;

namespace MedinetManager.Tests
{
    public class PartsTests
    {
        [Fact]
        public void DoZipWritesWhatIsQueuedSinceTheLastRemoveEntries()
        {
            Ui.Run(dir =>
            {
                File.WriteAllText(Path.Combine(dir, "a.dat"), "database");
                Directory.CreateDirectory(Path.Combine(dir, "docs", "sub"));
                Directory.CreateDirectory(Path.Combine(dir, "docs", "empty"));
                File.WriteAllText(Path.Combine(dir, "docs", "sub", "b.txt"), "letter");
                File.WriteAllText(Path.Combine(dir, "out.zip"), "an older file");
                using (ZipUnzip zip = new ZipUnzip())
                {
                    // out.zip is queued and then dropped by RemoveEntries, so the older file at
                    // the target path is not packed into the new archive.
                    zip.AddFile(Path.Combine(dir, "out.zip"), "");
                    zip.RemoveEntries();
                    // The second argument is the folder inside the archive, and "" means the root.
                    // AddFolder keeps the folder's own name, giving "docs/".
                    zip.AddFile(Path.Combine(dir, "a.dat"), "Databases");
                    zip.AddFolder(Path.Combine(dir, "docs"), "");
                    zip.DoZip(dir, "out.zip");
                }
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(dir, "out.zip")))
                {
                    // Empty folders are kept as directory entries.
                    Assert.Equal(new[] { "Databases/a.dat", "docs/", "docs/empty/", "docs/sub/", "docs/sub/b.txt" },
                        archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
                    Assert.Equal("letter", new StreamReader(archive.GetEntry("docs/sub/b.txt").Open()).ReadToEnd());
                }
            });
        }

        [Fact]
        public void ATaskThatThrowsIsReportedAndTheProgressDialogEndsNotOk()
        {
            Ui.Run(dir =>
            {
                bool laterRan = false;
                frmProgressDlg dialog = new frmProgressDlg();
                // The weights add to 100, but the first task throws before any progress is added.
                dialog.AddTask(new BaseTask("Failing", 50, () => { throw new IOException("The disk is full."); }));
                dialog.AddTask(new BaseTask("Later", 50, () => laterRan = true));
                DialogResult result = DialogResult.None;
                List<string> boxes = Ui.Answering(() => result = dialog.ShowDialog(), Ui.Press("OK"));
                // The class closes the dialog with Abort on failure; this only asserts that the
                // result is not OK.
                Assert.NotEqual(DialogResult.OK, result);
                Assert.Equal(new[] { "The disk is full." }, boxes);
                // The failure stops the run, so the second task never starts.
                Assert.False(laterRan);
            });
        }
    }
}

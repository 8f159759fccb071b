using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MedinetManager.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// This is the confirmation shown first. The backup starts only after OK.
        /// </summary>
        private const string Continue = "Doing a backup can take up to an hour depending on the size of the backup and the backup destination. Would you like to continue?";

        public BackupTests()
        {
            Ui.StartServer();
        }

        [Fact]
        public void NextZipsTheCheckedCatalogsAndDocumentsAndSavesTheSettings()
        {
            Ui.Run(dir =>
            {
                File.WriteAllText(Path.Combine(dir, "letter.txt"), "Dear patient");
                Directory.CreateDirectory(Path.Combine(dir, "Letters"));
                File.WriteAllText(Path.Combine(dir, "Letters", "a.txt"), "A letter");
                frmBackup form = Ui.Open();
                Ui.Get<ListView>(form, "listView").Items.Add(dir + "\\letter.txt").Checked = true;
                Ui.Get<ListView>(form, "listView").Items.Add(dir + "\\Letters").Checked = true;
                // Unchecking the third catalog keeps it out of the archive, so only two database
                // files are expected.
                Ui.Get<ListView>(form, "listViewDB").Items[2].Checked = false;
                Ui.Get<TextBox>(form, "txtFileName").Text = "nightly.zip";

                // The presses answer the boxes in order: the confirmation, then the success
                // message.
                List<string> boxes = Ui.Answering(() => Ui.Get<Button>(form, "btnBackup").PerformClick(), Ui.Press("OK"), Ui.Press("OK"));

                Assert.Equal(new[] { Continue, "Backup operation has finished successfully" }, boxes);
                // A successful backup closes the form and disposes it.
                Assert.True(form.IsDisposed);
                // In this setup the default destination is the Backups folder under dir.
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(dir, "Backups", "nightly.zip")))
                {
                    // An ordinal sort fixes the expected order. Folder entries end in '/',
                    // documents sit at the root and databases sit under Databases/.
                    Assert.Equal(new[] { "Databases/Medinet.dat", "Databases/MedinetContent.dat", "Letters/", "Letters/a.txt", "letter.txt" },
                        archive.Entries.Select(e => e.FullName).OrderBy(n => n, System.StringComparer.Ordinal));
                    Assert.StartsWith("Medinet:", new StreamReader(archive.GetEntry("Databases/Medinet.dat").Open()).ReadToEnd());
                }
                // Reload drops the in-memory values and reads back what Save stored, so the
                // asserts check what was persisted.
                ClinNetSetting.BackupSetting.Instance.Reload();
                Assert.Equal("nightly.zip", ClinNetSetting.BackupSetting.Instance.MNBackupFile);
                Assert.Equal(dir + "\\letter.txt;" + dir + "\\Letters", ClinNetSetting.BackupSetting.Instance.MNBackupDocuments);
            });
        }

        [Fact]
        public void AMissingDestinationOrCatalogStopsTheBackupWithItsMessage()
        {
            Ui.Run(dir =>
            {
                frmBackup form = Ui.Open();
                Ui.Get<TextBox>(form, "txtDirectory").Text = dir + "\\Missing";
                List<string> boxes = Ui.Answering(() => Ui.Get<Button>(form, "btnBackup").PerformClick(), Ui.Press("OK"));
                // A missing destination is caught before the confirmation: one box and no zip.
                Assert.Equal(new[] { "The backup destination does not exist. Please try again." }, boxes);
                Assert.Empty(Directory.GetFiles(dir, "*.zip", SearchOption.AllDirectories));
            });
            Ui.WithSetting("MNDemographicCatalog", "Missing", () => Ui.Run(dir =>
            {
                frmBackup form = Ui.Open();
                List<string> boxes = Ui.Answering(() => Ui.Get<Button>(form, "btnBackup").PerformClick(), Ui.Press("OK"), Ui.Press("OK"));
                // A missing catalog is reported after the confirmation. The form stays open and
                // nothing is written.
                Assert.Equal(2, boxes.Count);
                Assert.StartsWith("Database 'Missing' does not exist. Make sure that the name is entered correctly.", boxes[1]);
                Assert.True(form.Visible);
                Assert.Empty(Directory.GetFiles(dir, "*.zip", SearchOption.AllDirectories));
            }));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MedinetManager.Tests
{
    public class ListTests
    {
        private static string[] Documents(frmBackup form)
        {
            return Ui.Get<ListView>(form, "listView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void TheFolderButtonSetsTheChosenBackupFolder()
        {
            Ui.Run(dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "Chosen"));
                frmBackup form = Ui.Open();
                Ui.Answering(() => Ui.Click(form, "btnDirectory"), Ui.PickFolder(Path.Combine(dir, "Chosen")));
                Assert.Equal(Path.Combine(dir, "Chosen"), Ui.Get<TextBox>(form, "txtDirectory").Text);
            });
        }

        [Fact]
        public void AddFileAddsTheChosenFilesAndAnExactDuplicateOnce()
        {
            Ui.Run(dir =>
            {
                File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
                File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
                frmBackup form = Ui.Open();
                // Both quoted names are chosen at once. The expected full paths show they are
                // taken relative to dir.
                Ui.Answering(() => Ui.Click(form, "btnAddFile"), Ui.TypeFiles("\"a.txt\" \"b.txt\""));
                // Adding a.txt again leaves a single entry, because an exact duplicate path is not
                // added twice.
                Ui.Answering(() => Ui.Click(form, "btnAddFile"), Ui.TypeFiles("\"a.txt\""));
                Assert.Equal(new[] { Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.txt") }, Documents(form));
            });
        }

        [Fact]
        public void AddFolderAddsTheChosenFolderOnce()
        {
            Ui.Run(dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "Letters"));
                frmBackup form = Ui.Open();
                Ui.Answering(() => Ui.Click(form, "btnAddFolder"), Ui.PickFolder(Path.Combine(dir, "Letters")));
                Ui.Answering(() => Ui.Click(form, "btnAddFolder"), Ui.PickFolder(Path.Combine(dir, "Letters")));
                Assert.Equal(new[] { Path.Combine(dir, "Letters") }, Documents(form));
                // A newly added folder comes in checked.
                Assert.True(Ui.Get<ListView>(form, "listView").Items[0].Checked);
            });
        }

        [Fact]
        public void RemoveTakesOutTheSelectedEntries()
        {
            Ui.Run(dir =>
            {
                frmBackup form = Ui.Open();
                ListView list = Ui.Get<ListView>(form, "listView");
                list.Items.Add("a");
                // Several entries are selected, and all selected entries are removed together.
                list.Items.Add("b").Selected = true;
                list.Items.Add("c").Selected = true;
                Ui.Click(form, "btnRemove");
                Assert.Equal(new[] { "a" }, Documents(form));
            });
        }

        [Fact]
        public void SelectAllChecksAndUnchecksEveryEntry()
        {
            Ui.Run(dir =>
            {
                frmBackup form = Ui.Open();
                ListView list = Ui.Get<ListView>(form, "listView");
                list.Items.Add("a").Checked = true;
                list.Items.Add("b");
                CheckBox selectAll = Ui.Get<CheckBox>(form, "chkInclude");
                // chkInclude acts as select-all. Setting Checked in code triggers the same handler
                // as a click.
                selectAll.Checked = false;
                Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.False(i.Checked));
                selectAll.Checked = true;
                Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.True(i.Checked));
            });
        }

        [Fact]
        public void TheDateOptionDisablesTheFileNameAndFileNameEnablesIt()
        {
            Ui.Run(dir =>
            {
                frmBackup form = Ui.Open();
                Ui.Get<RadioButton>(form, "optFilenameAs").PerformClick();
                Assert.False(Ui.Get<TextBox>(form, "txtFileName").Enabled);
                Ui.Get<RadioButton>(form, "optFilename").PerformClick();
                Assert.True(Ui.Get<TextBox>(form, "txtFileName").Enabled);
            });
        }

        [Fact]
        public void AddMedinetDocumentsAddsTheShareOrAsksForAFolder()
        {
            // Under MONO_IOMAP, \\HOST\MedinetShare is the folder /HOST/MedinetShare.
            string host = "/" + Environment.MachineName;
            // Records whether the host folder already existed, so cleanup deletes only what this
            // test created.
            bool made = !Directory.Exists(host);
            Ui.Run(dir =>
            {
                frmBackup form = Ui.Open();
                // With no share, the menu opens the folder browser, and Cancel there adds nothing.
                Assert.Equal(new[] { "Browse For Folder" }, Ui.Answering(() => ClickMenu(form, "addMedinetDoccumentsToolStripMenuItem"), Ui.Press("Cancel")));
                Assert.Empty(Documents(form));
                // Once this folder exists, the menu adds the share path without asking.
                Directory.CreateDirectory(host + "/MedinetShare/Documents");
                try
                {
                    ClickMenu(form, "addMedinetDoccumentsToolStripMenuItem");
                }
                finally
                {
                    // Removes the whole host folder only if this test made it; otherwise only
                    // MedinetShare is removed.
                    Directory.Delete(made ? host : host + "/MedinetShare", true);
                }
                // The entry keeps the UNC form with backslashes, not the mapped folder path.
                Assert.Equal(new[] { "\\\\" + Environment.MachineName + "\\MedinetShare\\Documents" }, Documents(form));
            });
        }

        [Fact]
        public void AddPracticeDocumentsAddsItsLetterFoldersOrAsksForAFolder()
        {
            Ui.Run(dir =>
            {
                // CreateSubKey also opens the key if it already exists. Only the value is deleted
                // afterwards.
                RegistryKey practice = Registry.CurrentUser.CreateSubKey("SOFTWARE\\VB and VBA Program Settings\\Practice\\Practice");
                // The letter folders are looked for beside this database path.
                practice.SetValue("DatabasePath", dir + "\\practice.mdb");
                try
                {
                    frmBackup form = Ui.Open();
                    Assert.Equal(new[] { "Browse For Folder" }, Ui.Answering(() => ClickMenu(form, "addPracticeDocumentsToolStripMenuItem"), Ui.Press("Cancel")));
                    Assert.Empty(Documents(form));
                    // Only Letters is created, yet both folders are expected, and no folder
                    // browser is answered this time.
                    Directory.CreateDirectory(Path.Combine(dir, "Letters"));
                    ClickMenu(form, "addPracticeDocumentsToolStripMenuItem");
                    Assert.Equal(new[] { dir + "\\Letters", dir + "\\LetterTemplates" }, Documents(form));
                }
                finally
                {
                    practice.DeleteValue("DatabasePath");
                }
            });
        }

        // Opens the document list's context menu and clicks the entry.
        private static void ClickMenu(frmBackup form, string item)
        {
            // Showing the menu over the list first mirrors a right-click before the item is
            // clicked.
            Ui.Get<ContextMenuStrip>(form, "contextMenuStrip1").Show(Ui.Get<ListView>(form, "listView"), 10, 10);
            Ui.Get<ToolStripMenuItem>(form, item).PerformClick();
        }
    }
}

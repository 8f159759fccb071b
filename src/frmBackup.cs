/*
 * Windows Forms dialog that backs up chosen SQL Server databases and document files into one zip
 * archive. The constructor lists the three configured catalogs. Load restores the saved document
 * list and file-name options and prepares the working folders, and then the user edits both lists.
 * On Next, btnBackup_Click copies the choices into fields and queues tasks on a progress dialog.
 * Each checked database is written with BACKUP DATABASE to a .dat file in a BackupTmp staging
 * folder, documents are added to the shared zip object, and ZipDatabases adds the .dat files and
 * writes the archive. After a run that returns OK, the options are compared with the backup
 * setting singleton and saved there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace MedinetManager
{
    public class frmBackup : Form
    {
        /// <summary>
        /// Lists the content, medical and demographic catalogs, all checked, and lists nothing when
        /// the medical catalog name is empty. The demographic catalog is left out when its name
        /// equals the medical one, since both would name the same database.
        /// </summary>
        public frmBackup()
        {
            // Must run before the list is filled, because it creates listViewDB.
            InitializeComponent();

            // Set the backup information from thier last setting

            DemographicDatabase = Talmevik.Core.Setting.DatabaseSetting.Instance.MNDemographicCatalog;
            MedinetDatabase = Talmevik.Core.Setting.DatabaseSetting.Instance.MNMedicalCatalog;
            MedinetContentDatabase = Talmevik.Core.Setting.DatabaseSetting.Instance.MNMedicalContentCatalog;

            if (MedinetDatabase != "")
            {
                listViewDB.Items.Add(MedinetContentDatabase).Checked = true;
                listViewDB.Items.Add(MedinetDatabase).Checked = true;
                if (MedinetDatabase != DemographicDatabase)
                {
                    listViewDB.Items.Add(DemographicDatabase).Checked = true;
                }
            }
        }

        /// <summary>
        /// Folder that holds the database installation. It seeds the default backup folder, the
        /// BackupTmp staging folder and the start folder of both browse dialogs.
        /// </summary>
        public string databasePathFile;
        public string databaseName;
        private string DemographicDatabase;
        private string MedinetDatabase;
        private string MedinetContentDatabase;
        private string medinetDocumentPath;
        /// <summary>
        /// Staging folder for the .dat files. The Backup* methods write there and ZipDatabases
        /// reads the same paths back, so all of them must build identical file names.
        /// </summary>
        private string medinetDBPathBackup;

        private string destinationPath;
        private string destinationFile;
        /// <summary>
        /// These flags and the document snapshot are filled by btnBackup_Click before the progress
        /// dialog starts, and read by the task methods it queues.
        /// </summary>
        private bool _backupDocument;

        private bool _backupMedinetContent;
        private bool _backupMedinet;
        private bool _backupDemographic;
        /// <summary>
        /// Copied from the checked items so the tasks work from a fixed list rather than the live
        /// list view.
        /// </summary>
        private string[] arrCheckedDocuments;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btnDirectory;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.RadioButton optFilenameAs;
        private System.Windows.Forms.RadioButton optFilename;
        private System.Windows.Forms.TextBox txtDirectory;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnSaveDefault;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAddFolder;
        private System.Windows.Forms.Button btnAddFile;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnBackup;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListView listViewDB;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox chkInclude;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem addMedinetDoccumentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addPracticeDocumentsToolStripMenuItem;

        /// <summary>
        /// Restores saved choices, then resolves databasePathFile in order: the database
        /// installation path, else the installation path plus "\MedinetDB", else the current
        /// directory. Any exception is shown as a warning and the remaining steps are skipped.
        /// </summary>
        private void frmBackup_Load(object sender, EventArgs e)
        {
            try
            {
                #region set default backup document
                string backupDocuments = ClinNetSetting.BackupSetting.Instance.MNBackupDocuments;
                if (backupDocuments != "")
                {
                    // The saved list is one string that SaveSetting joins with ';'. Every restored
                    // entry starts checked.
                    string[] lstDocuments = backupDocuments.Split(new char[] { ';' });
                    foreach (string item in lstDocuments)
                    {
                        listView.Items.Add(item).Checked = true;
                    }
                }

                // chkInclude starts checked in the designer, so this fires
                // chkInclude_CheckedChanged only when the saved value is false, and that unchecks
                // every entry just restored.
                chkInclude.Checked = ClinNetSetting.BackupSetting.Instance.MNBackupIncludeIn;
                // optFilename also starts checked in the designer. When the saved value is false,
                // the else branch checks optFilenameAs, whose handler disables the file name box.
                optFilename.Checked = ClinNetSetting.BackupSetting.Instance.MNBackupOptionFile;

                if (optFilename.Checked)
                {
                    txtFileName.Text = ClinNetSetting.BackupSetting.Instance.MNBackupFile;
                    if (txtFileName.Text == "")
                    {
                        txtFileName.Text = "MN_BackupData_yyyyMMdd.zip";
                    }
                }
                else
                {
                    txtFileName.Text = "";
                    optFilenameAs.Checked = true;
                }

                txtDirectory.Text = ClinNetSetting.BackupSetting.Instance.MNBackupFolder;
                #endregion


                // Set database from installation path
                //Medinet the destination path
                databasePathFile = ClinNetSetting.ClinNetSetting.Instance.MedinetDBInstallationPath;
                string medinetinstallationpath = ClinNetSetting.ClinNetSetting.Instance.MedinetInstallationPath;

                if (String.IsNullOrEmpty(databasePathFile))
                {
                    if (!String.IsNullOrEmpty(medinetinstallationpath))
                    {
                        databasePathFile = medinetinstallationpath + "\\MedinetDB";
                    }
                }

                if (databasePathFile == "" || databasePathFile == null)
                {
                    databasePathFile = System.Environment.CurrentDirectory;
                }


                // Only an empty saved folder falls back to a Backups subfolder, which is created
                // if missing. A saved folder is kept as it is, and btnBackup_Click tests whether
                // it exists.
                if (txtDirectory.Text == "" && databasePathFile != "")
                {
                    if (!System.IO.Directory.Exists(databasePathFile + "\\Backups"))
                    {
                        System.IO.Directory.CreateDirectory(databasePathFile + "\\Backups");
                    }
                    txtDirectory.Text = databasePathFile + "\\Backups";
                }
                // UNC path to the Documents folder of the MedinetShare share on this machine,
                // which the Medinet documents menu item adds.
                medinetDocumentPath = "\\\\" + System.Environment.MachineName + "\\MedinetShare\\Documents";


                // prepare paths
                medinetDBPathBackup = (databasePathFile.EndsWith("\\") ? databasePathFile : databasePathFile + "\\") + "BackupTmp";
                if (!System.IO.Directory.Exists(medinetDBPathBackup))
                {
                    System.IO.Directory.CreateDirectory(medinetDBPathBackup);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        private void btnDirectory_Click(object sender, EventArgs e)
        {
            string sfolderPath = GetFolderPath();
            // GetFolderPath returns "" on cancel, which keeps the current folder.
            if (sfolderPath != "")
            {
                txtDirectory.Text = sfolderPath;
            }
        }
        /// <summary>
        /// Opens the folder browser at the current backup folder, or at databasePathFile when that
        /// box is empty. Returns the chosen path, or "" on cancel.
        /// </summary>
        private string GetFolderPath()
        {
            FolderBrowserDialog FBD = new FolderBrowserDialog();
            string sPath;

            FBD.SelectedPath = txtDirectory.Text != "" ? txtDirectory.Text : databasePathFile;

            if (FBD.ShowDialog() == DialogResult.OK)
            {
                sPath = FBD.SelectedPath;
            }
            else
            {
                sPath = "";
            }

            return sPath;
        }
        /// <summary>
        /// Lets the user pick several files. On cancel it returns null rather than an empty list,
        /// and btnAddFile_Click tests for that.
        /// </summary>
        private List<string> GetFilePath()
        {
            OpenFileDialog ofdFile = new OpenFileDialog();

            ofdFile.InitialDirectory = databasePathFile;
            ofdFile.Multiselect = true;
            ofdFile.RestoreDirectory = true;

            if (ofdFile.ShowDialog() == DialogResult.OK)
            {
                return ofdFile.FileNames.ToList();
            }
            return null;
        }

        private void btnAddFile_Click(object sender, EventArgs e)
        {
            List<string> files = GetFilePath();
            if (files != null)
            {
                foreach (string file in files)
                {
                    AddItem2Listview(file);
                }
            }
        }

        /// <summary>
        /// Adds the path as a checked item unless an item with exactly the same text exists. The
        /// comparison is case-sensitive, so "C:\Docs" and "c:\docs" are kept as two entries.
        /// </summary>
        private void AddItem2Listview(string file)
        {
            foreach (ListViewItem li in listView.Items)
            {
                if (li.Text == file)
                {
                    return;
                }
            }

            listView.Items.Add(file).Checked = true;
        }

        /// <summary>
        /// Checks or unchecks every entry. The Select All box is its caller.
        /// </summary>
        private void SelectAllFilesAndFolders(bool Flag)
        {
            foreach (ListViewItem li in listView.Items)
            {
                li.Checked = Flag;
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }



        /// <summary>
        /// Backup database, documents
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private Talmevik.Common.Utility.ZipUnzip zip = new Talmevik.Common.Utility.ZipUnzip();
        /// <summary>
        /// Validates the destination, asks for confirmation, then runs the backup through the
        /// progress dialog. The zip field lives as long as the form, so RemoveEntries clears
        /// entries left by an earlier attempt that did not end with OK.
        /// </summary>
        private void btnBackup_Click(object sender, EventArgs e)
        {


            // prepare parameters
            try
            {
                destinationPath = txtDirectory.Text;

                // Check for backup location
                if (!System.IO.Directory.Exists(destinationPath))
                {
                    MessageBox.Show(this, "The backup destination does not exist. Please try again.", "Infomation", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (MessageBox.Show(this, "Doing a backup can take up to an hour depending on the size of the backup and the backup destination. Would you like to continue?", this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    this.Cursor = Cursors.WaitCursor;
                    zip.RemoveEntries();

                    if (optFilename.Checked)
                    {
                        destinationFile = txtFileName.Text;
                    }
                    else
                    {
                        // Date-mode name: the format yyyyMMdd gives eight digits, year then month
                        // then day.
                        destinationFile = "MN_BackupData_" + System.DateTime.Now.ToString("yyyyMMdd") + ".zip";
                    }

                    // Assigns and tests in one step. The snapshot is taken only when documents are
                    // included, and BackupDocuments reads it only under the same flag.
                    if ((_backupDocument = chkInclude.Checked) == true)
                    {
                        int iArrayLength = listView.CheckedItems.Count;
                        this.arrCheckedDocuments = new string[iArrayLength];

                        for (int i = 0; i < iArrayLength; i++)
                        {
                            this.arrCheckedDocuments[i] = listView.CheckedItems[i].Text;
                        }
                    }

                    // The flags are reset, then rebuilt by matching item text against the catalog
                    // names, so they follow the current check state.
                    _backupMedinetContent = _backupMedinet = _backupDemographic = false;
                    foreach (ListViewItem li in listViewDB.CheckedItems)
                    {
                        if (li.Text == MedinetContentDatabase)
                        {
                            _backupMedinetContent = true;
                        }
                        if (li.Text == MedinetDatabase)
                        {
                            _backupMedinet = true;
                        }
                        if (li.Text == DemographicDatabase)
                        {
                            _backupDemographic = true;
                        }
                    }


                    // Task weights share 100: content 10, medical 30, demographic 30, documents
                    // 10, and the zip step gets the rest. With all three databases checked, the
                    // zip weighs 100-10-30-30-10 = 20. With only the medical one checked, it
                    // weighs 100-30-10 = 60. The fixed weights sum to at most 80, so the byte
                    // never drops below 20.
                    byte progress = 100;
                    Talmevik.MultiThreadProgressDialog.frmProgressDlg progressDlg = new Talmevik.MultiThreadProgressDialog.frmProgressDlg();

                    if (_backupMedinetContent)
                    {
                        progressDlg.AddTask(new Talmevik.MultiThreadProgressDialog.BaseTask("Backup database " + MedinetContentDatabase, 10, BackupMedinetContent));
                        progress = 100 - 10;
                    }
                    if (_backupMedinet)
                    {
                        progressDlg.AddTask(new Talmevik.MultiThreadProgressDialog.BaseTask("Backup database " + MedinetDatabase, 30, BackupMedinet));
                        progress -= 30;
                    }
                    if (_backupDemographic)
                    {
                        progressDlg.AddTask(new Talmevik.MultiThreadProgressDialog.BaseTask("Backup database " + DemographicDatabase, 30, BackupDemographic));
                        progress -= 30;
                    }

                    // Queued even when no documents are included, because BackupDocuments also
                    // adds the user dictionary.
                    progressDlg.AddTask(new Talmevik.MultiThreadProgressDialog.BaseTask("Backup documents ", 10, BackupDocuments));
                    progress -= 10;

                    // Queued last because it zips the .dat files and the entries added by the
                    // earlier tasks, so it depends on them having run first.
                    progressDlg.AddTask(new Talmevik.MultiThreadProgressDialog.BaseTask("Zip data to file " + destinationFile, progress, ZipDatabases));


                    // Settings are saved and the form closed only when the dialog returns OK.
                    // Otherwise the form stays open and the cursor is reset below.
                    if (progressDlg.ShowDialog(this) == DialogResult.OK)
                    {
                        zip.Dispose();

                        MessageBox.Show(this, "Backup operation has finished successfully", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        SaveDefaultSetting();
                        Close();
                    }
                }
                this.Cursor = Cursors.Default;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }



        }

        /// <summary>
        /// Adds each selected path to the zip as a single file or a whole folder, and passes over
        /// paths that are neither. Errors on one path are swallowed so the remaining paths still go
        /// in.
        /// </summary>
        private void BackupDocuments()
        {
            #region backup documents
            if (_backupDocument)
            {
                foreach (string doc in this.arrCheckedDocuments)
                {
                    try
                    {
                        // check if file or folder
                        if (System.IO.File.Exists(doc))
                        {
                            // Passes an empty string where ZipDatabases passes "Databases".
                            zip.AddFile(doc, "");
                        }
                        else if (System.IO.Directory.Exists(doc))
                        {
                            zip.AddFolder(doc, "");
                        }
                    }
                    catch
                    {

                    }

                }

            }
            // The user dictionary on the local share is added whether or not documents were
            // chosen.
            try
            {
                string filePath = "\\\\" + System.Environment.MachineName + "\\MedinetShare\\Documents\\userdictionary.txt";
                if (System.IO.File.Exists(filePath))
                {
                    zip.AddFile(filePath, "");
                }

            }
            catch
            {

            }
            #endregion

        }
        /// <summary>
        /// zipping database
        /// </summary>
        private void ZipDatabases()
        {
            #region  zip database
            // Adds each .dat file only if its database was selected and the file exists, then
            // writes the archive to destinationPath under destinationFile. Errors are shown and
            // rethrown so the task fails.
            try
            {

                // These paths must match the ones built in BackupMedinetContent, BackupMedinet and
                // BackupDemographic.
                string MedinetContentDataFile = medinetDBPathBackup + "\\" + MedinetContentDatabase + ".dat";
                string MedinetDataFile = medinetDBPathBackup + "\\" + MedinetDatabase + ".dat";
                string demoDataFile = medinetDBPathBackup + "\\" + DemographicDatabase + ".dat";

                if (_backupMedinetContent && System.IO.File.Exists(MedinetContentDataFile))
                {
                    zip.AddFile(MedinetContentDataFile, "Databases");
                }
                if (_backupMedinet && System.IO.File.Exists(MedinetDataFile))
                {
                    zip.AddFile(MedinetDataFile, "Databases");
                }
                // The demographic file is skipped when it has the medical catalog's name, because
                // it would be the same file.
                if (MedinetDatabase != DemographicDatabase)
                {
                    if (_backupDemographic && System.IO.File.Exists(demoDataFile))
                    {
                        zip.AddFile(demoDataFile, "Databases");
                    }
                }

                zip.DoZip(destinationPath, destinationFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }

            #endregion
        }
        /// <summary>
        /// backup database
        /// </summary>
        private void BackupMedinetContent()
        {


            // Writes a full backup of the catalog to its .dat file in the staging folder. INIT
            // overwrites any backup sets already in the file, so the file holds only this backup,
            // and STATS = 10 reports progress every ten percent. The name is bracket-quoted, and
            // the path and backup name have their quotes doubled before being placed in the
            // statement.
            string strSql = "BACKUP DATABASE " + QuoteSqlName(MedinetContentDatabase) + " TO DISK = N'" + QuoteSqlString(medinetDBPathBackup + "\\" + MedinetContentDatabase + ".dat") + "' WITH  INIT,  NOUNLOAD ,  NAME = N'" + QuoteSqlString(MedinetContentDatabase + " Backup") + "',  NOSKIP ,  STATS = 10,  NOFORMAT";
            Talmevik.Common.Utility.SqlConnectionObject.RunNonQuery(strSql);
        }
        private void BackupMedinet()
        {
            // Same statement as for the content catalog, applied to the medical catalog.
            string strSql = "BACKUP DATABASE " + QuoteSqlName(MedinetDatabase) + " TO DISK = N'" + QuoteSqlString(medinetDBPathBackup + "\\" + MedinetDatabase + ".dat") + "' WITH  INIT,  NOUNLOAD ,  NAME = N'" + QuoteSqlString(MedinetDatabase + " Backup") + "',  NOSKIP ,  STATS = 10,  NOFORMAT";
            Talmevik.Common.Utility.SqlConnectionObject.RunNonQuery(strSql);
        }

        private void BackupDemographic()
        {
            // Same statement as for the content catalog, applied to the demographic catalog.
            string strSql = "BACKUP DATABASE " + QuoteSqlName(DemographicDatabase) + " TO DISK = N'" + QuoteSqlString(medinetDBPathBackup + "\\" + DemographicDatabase + ".dat") + "' WITH  INIT,  NOUNLOAD ,  NAME = N'" + QuoteSqlString(DemographicDatabase + " Backup") + "',  NOSKIP ,  STATS = 10,  NOFORMAT";
            Talmevik.Common.Utility.SqlConnectionObject.RunNonQuery(strSql);
        }

        /// <summary>
        /// Wraps an identifier in brackets and doubles any closing bracket, e.g. a]b becomes
        /// [a]]b]. Null becomes [].
        /// </summary>
        private static string QuoteSqlName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes for use inside an N'...' literal, e.g. O'Brien becomes O''Brien.
        /// Null becomes "".
        /// </summary>
        private static string QuoteSqlString(string value)
        {
            return (value ?? "").Replace("'", "''");
        }


        private void btnAddFolder_Click(object sender, EventArgs e)
        {
            string sfolderPath = GetFolderPath();
            if (sfolderPath != "")
            {
                // add a folder, once
                AddItem2Listview(sfolderPath);
            }
        }

        /// <summary>
        /// Removes each selected entry from the document list.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem li in listView.SelectedItems)
            {
                listView.Items.Remove(li);
            }
        }

        /// <summary>
        /// This box serves both as Select All for the list and as the include-documents flag that
        /// btnBackup_Click reads.
        /// </summary>
        private void chkInclude_CheckedChanged(object sender, EventArgs e)
        {
            SelectAllFilesAndFolders(chkInclude.Checked);
        }

        /// <summary>
        /// Runs after a backup that returns OK and compares the form with the stored settings. A
        /// changed value asks the user before saving, while a setting stored empty is saved without
        /// asking. A change takes precedence over a first-time value.
        /// </summary>
        private void SaveDefaultSetting()
        {
            // Detect chagne
            bool changed = false;
            bool created = false;

            string Documents = "";
            foreach (ListViewItem item in listView.Items)
            {
                // Joins all entries, checked or not, with ';', e.g. entries A and B give "A;B".
                Documents = (Documents == "" ? "" : Documents + ";") + item.Text;
            }
            // When the stored list is empty, created is set even if the current list is empty too.
            if (!String.IsNullOrEmpty(ClinNetSetting.BackupSetting.Instance.MNBackupDocuments)
                && ClinNetSetting.BackupSetting.Instance.MNBackupDocuments != Documents)
            {
                changed = true;
            }
            else if (String.IsNullOrEmpty(ClinNetSetting.BackupSetting.Instance.MNBackupDocuments))
            {
                created = true;
            }

            if (ClinNetSetting.BackupSetting.Instance.MNBackupIncludeIn != chkInclude.Checked)
            {
                changed = true;
            }

            if (ClinNetSetting.BackupSetting.Instance.MNBackupOptionFile != optFilename.Checked)
            {
                changed = true;
            }

            // In file-name mode the stored file name is compared. In date mode the stored folder
            // is compared instead.
            if (optFilename.Checked == true)
            {
                destinationFile = txtFileName.Text;
                if (!String.IsNullOrEmpty(ClinNetSetting.BackupSetting.Instance.MNBackupFile)
                    && ClinNetSetting.BackupSetting.Instance.MNBackupFile != destinationFile)
                {
                    changed = true;
                }
                else if (String.IsNullOrEmpty(ClinNetSetting.BackupSetting.Instance.MNBackupFile))
                {
                    created = true;
                }
            }
            else
            {
                destinationFile = "MN_BackupData_" + System.DateTime.Now.ToString("yyyyMMdd") + ".zip";
                if (!String.IsNullOrEmpty(ClinNetSetting.BackupSetting.Instance.MNBackupFolder) && ClinNetSetting.BackupSetting.Instance.MNBackupFolder != txtDirectory.Text)
                {
                    changed = true;
                }
                else if (String.IsNullOrEmpty(ClinNetSetting.BackupSetting.Instance.MNBackupFolder))
                {
                    created = true;
                }
            }

            if (changed == true)
            {
                if (MessageBox.Show("Backup settings have been modified. Would you like to save the changes?", this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // save setting
                    SaveSetting();
                }

            }
            else if (created == true)
            {
                SaveSetting();
            }

        }


        private void btnSaveDefault_Click(object sender, EventArgs e)
        {
            SaveSetting();
        }

        /// <summary>
        /// Writes every option from the form and saves the store. In date mode the stored file name
        /// becomes today's dated name.
        /// </summary>
        private void SaveSetting()
        {
            this.Cursor = Cursors.WaitCursor;


            string Documents = "";
            foreach (ListViewItem item in listView.Items)
            {
                Documents = (Documents == "" ? "" : Documents + ";") + item.Text;
            }
            ClinNetSetting.BackupSetting.Instance.MNBackupIncludeIn = chkInclude.Checked;
            ClinNetSetting.BackupSetting.Instance.MNBackupOptionFile = optFilename.Checked;

            if (optFilename.Checked == true)
            {
                destinationFile = txtFileName.Text;
            }
            else
            {
                destinationFile = "MN_BackupData_" + System.DateTime.Now.ToString("yyyyMMdd") + ".zip";
            }


            ClinNetSetting.BackupSetting.Instance.MNBackupFile = destinationFile;
            ClinNetSetting.BackupSetting.Instance.MNBackupFolder = txtDirectory.Text;
            ClinNetSetting.BackupSetting.Instance.MNBackupDocuments = Documents;

            ClinNetSetting.BackupSetting.Instance.Save();

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Falls back to the folder dialog when the share folder does not exist. The handler does
        /// not use its null arguments.
        /// </summary>
        private void addMedinetDoccumentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!System.IO.Directory.Exists(medinetDocumentPath))
            {
                btnAddFolder_Click(null, null);
                return;
            }
            AddItem2Listview(medinetDocumentPath);
        }

        /// <summary>
        /// Uses the folder read from the registry, or C:\Practice when none is found, and adds its
        /// Letters and LetterTemplates folders. Only Letters is tested for existence, and
        /// BackupDocuments skips any path missing at backup time.
        /// </summary>
        private void addPracticeDocumentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string dbPath = ReadDBPathFromP2K();

            if (dbPath == "")
            {
                dbPath = "C:\\Practice";
            }

            dbPath = dbPath.EndsWith("\\") ? dbPath : dbPath + "\\";
            if (!System.IO.Directory.Exists(dbPath + "Letters"))
            {
                // get from user
                btnAddFolder_Click(null, null);
                return;
            }
            AddItem2Listview(dbPath + "Letters");
            AddItem2Listview(dbPath + "LetterTemplates");
        }

        /// <summary>
        /// Date mode builds the name itself, so the file name box is disabled.
        /// </summary>
        private void optFilenameAs_CheckedChanged(object sender, EventArgs e)
        {
            txtFileName.Enabled = false;
        }

        /// <summary>
        /// Re-enables the box for typing a fixed file name.
        /// </summary>
        private void optFilename_CheckedChanged(object sender, EventArgs e)
        {
            txtFileName.Enabled = true;
        }

        /// <summary>
        /// Reads DatabasePath from the current user's VB program settings key and returns its
        /// directory part with the trailing backslash. Returns "" when the key or the value is
        /// missing.
        /// </summary>
        private string ReadDBPathFromP2K()
        {

            string dbInstalledFolder = "";

            // read from the P2K's setting storage
            Microsoft.Win32.RegistryKey os = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\VB and VBA Program Settings\\Practice\\Practice");
            if (os == null)
            {
                return dbInstalledFolder;
            }

            object path = os.GetValue("DatabasePath");
            if (path == null)
            {
                return dbInstalledFolder;
            }

            string dbValue = path.ToString();


            // Drops the last segment. "D:\Data\prac.mdb" splits into three parts, and removing
            // "prac.mdb" leaves "D:\Data\". A value with no backslash, such as "prac.mdb", gives
            // one part and an empty result, which the caller replaces with C:\Practice.
            string[] lstpath = dbValue.Split(new char[] { '\\' });
            if ((lstpath.Length > 1) || !dbValue.StartsWith("\\"))
            {
                dbInstalledFolder = dbValue.Substring(0, dbValue.Length - lstpath[lstpath.Length - 1].Length);
            }

            return dbInstalledFolder;
        }

        /// <summary>
        /// Releases the designer components before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. btnBackup is the accept button and btnCancel the cancel button, so
        /// Enter starts a backup and Esc closes the form. btnSaveDefault is hidden, so settings are
        /// saved through SaveDefaultSetting after a backup.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmBackup));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkInclude = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.listViewDB = new System.Windows.Forms.ListView();
            this.label5 = new System.Windows.Forms.Label();
            this.btnBackup = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.listView = new System.Windows.Forms.ListView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addMedinetDoccumentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addPracticeDocumentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSaveDefault = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAddFolder = new System.Windows.Forms.Button();
            this.btnAddFile = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnDirectory = new System.Windows.Forms.Button();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.optFilenameAs = new System.Windows.Forms.RadioButton();
            this.optFilename = new System.Windows.Forms.RadioButton();
            this.txtDirectory = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkInclude);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.listViewDB);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.btnBackup);
            this.groupBox1.Controls.Add(this.btnCancel);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.listView);
            this.groupBox1.Controls.Add(this.btnSaveDefault);
            this.groupBox1.Controls.Add(this.btnRemove);
            this.groupBox1.Controls.Add(this.btnAddFolder);
            this.groupBox1.Controls.Add(this.btnAddFile);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new System.Drawing.Point(3, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(574, 360);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // chkInclude
            // 
            this.chkInclude.AutoSize = true;
            this.chkInclude.Checked = true;
            this.chkInclude.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkInclude.Location = new System.Drawing.Point(285, 88);
            this.chkInclude.Name = "chkInclude";
            this.chkInclude.Size = new System.Drawing.Size(70, 17);
            this.chkInclude.TabIndex = 40;
            this.chkInclude.Text = "Select All";
            this.chkInclude.UseVisualStyleBackColor = true;
            this.chkInclude.CheckedChanged += new System.EventHandler(this.chkInclude_CheckedChanged);
            // 
            // label6
            // 
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new System.Drawing.Point(361, 28);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(206, 54);
            this.label6.TabIndex = 38;
            this.label6.Text = "Select the list of databases to be backup. It is strongly recommended you to ensu" +
                "re that the database file is on the list.";
            // 
            // listViewDB
            // 
            this.listViewDB.CheckBoxes = true;
            this.listViewDB.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewDB.Location = new System.Drawing.Point(9, 28);
            this.listViewDB.Name = "listViewDB";
            this.listViewDB.ShowItemToolTips = true;
            this.listViewDB.Size = new System.Drawing.Size(345, 54);
            this.listViewDB.TabIndex = 37;
            this.listViewDB.UseCompatibleStateImageBehavior = false;
            this.listViewDB.View = System.Windows.Forms.View.List;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 12);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(104, 13);
            this.label5.TabIndex = 36;
            this.label5.Text = "Database to backup";
            // 
            // btnBackup
            // 
            this.btnBackup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBackup.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBackup.Location = new System.Drawing.Point(284, 331);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(68, 23);
            this.btnBackup.TabIndex = 35;
            this.btnBackup.Text = "&Next >>";
            this.btnBackup.UseVisualStyleBackColor = true;
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(359, 331);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(68, 23);
            this.btnCancel.TabIndex = 34;
            this.btnCancel.Text = "&Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // label4
            // 
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label4.Location = new System.Drawing.Point(432, 231);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(135, 92);
            this.label4.TabIndex = 32;
            this.label4.Text = "The destination file and folder is where the backup file is placed.";
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(432, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 119);
            this.label1.TabIndex = 31;
            this.label1.Text = "Edit the list of document files to be backup. ";
            // 
            // listView
            // 
            this.listView.CheckBoxes = true;
            this.listView.ContextMenuStrip = this.contextMenuStrip1;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView.Location = new System.Drawing.Point(9, 108);
            this.listView.Name = "listView";
            this.listView.ShowItemToolTips = true;
            this.listView.Size = new System.Drawing.Size(345, 119);
            this.listView.TabIndex = 15;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.List;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addMedinetDoccumentsToolStripMenuItem,
            this.addPracticeDocumentsToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(214, 48);
            // 
            // addMedinetDoccumentsToolStripMenuItem
            // 
            this.addMedinetDoccumentsToolStripMenuItem.Name = "addMedinetDoccumentsToolStripMenuItem";
            this.addMedinetDoccumentsToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.addMedinetDoccumentsToolStripMenuItem.Text = "Add Medinet Doccuments";
            this.addMedinetDoccumentsToolStripMenuItem.Click += new System.EventHandler(this.addMedinetDoccumentsToolStripMenuItem_Click);
            // 
            // addPracticeDocumentsToolStripMenuItem
            // 
            this.addPracticeDocumentsToolStripMenuItem.Name = "addPracticeDocumentsToolStripMenuItem";
            this.addPracticeDocumentsToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.addPracticeDocumentsToolStripMenuItem.Text = "Add Practice Documents";
            this.addPracticeDocumentsToolStripMenuItem.Click += new System.EventHandler(this.addPracticeDocumentsToolStripMenuItem_Click);
            // 
            // btnSaveDefault
            // 
            this.btnSaveDefault.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnSaveDefault.Location = new System.Drawing.Point(9, 331);
            this.btnSaveDefault.Name = "btnSaveDefault";
            this.btnSaveDefault.Size = new System.Drawing.Size(149, 23);
            this.btnSaveDefault.TabIndex = 14;
            this.btnSaveDefault.Text = "Save as Default Settings";
            this.btnSaveDefault.UseVisualStyleBackColor = true;
            this.btnSaveDefault.Visible = false;
            this.btnSaveDefault.Click += new System.EventHandler(this.btnSaveDefault_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRemove.Location = new System.Drawing.Point(359, 202);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(68, 25);
            this.btnRemove.TabIndex = 13;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAddFolder
            // 
            this.btnAddFolder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnAddFolder.Location = new System.Drawing.Point(359, 138);
            this.btnAddFolder.Name = "btnAddFolder";
            this.btnAddFolder.Size = new System.Drawing.Size(68, 25);
            this.btnAddFolder.TabIndex = 12;
            this.btnAddFolder.Text = "Add Folder";
            this.btnAddFolder.UseVisualStyleBackColor = true;
            this.btnAddFolder.Click += new System.EventHandler(this.btnAddFolder_Click);
            // 
            // btnAddFile
            // 
            this.btnAddFile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnAddFile.Location = new System.Drawing.Point(359, 107);
            this.btnAddFile.Name = "btnAddFile";
            this.btnAddFile.Size = new System.Drawing.Size(68, 25);
            this.btnAddFile.TabIndex = 11;
            this.btnAddFile.Text = "Add File";
            this.btnAddFile.UseVisualStyleBackColor = true;
            this.btnAddFile.Click += new System.EventHandler(this.btnAddFile_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnDirectory);
            this.groupBox3.Controls.Add(this.txtFileName);
            this.groupBox3.Controls.Add(this.optFilenameAs);
            this.groupBox3.Controls.Add(this.optFilename);
            this.groupBox3.Controls.Add(this.txtDirectory);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Location = new System.Drawing.Point(9, 231);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(346, 92);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Backup Location";
            // 
            // btnDirectory
            // 
            this.btnDirectory.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnDirectory.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDirectory.Location = new System.Drawing.Point(311, 16);
            this.btnDirectory.Name = "btnDirectory";
            this.btnDirectory.Size = new System.Drawing.Size(27, 25);
            this.btnDirectory.TabIndex = 10;
            this.btnDirectory.Text = "...";
            this.btnDirectory.UseVisualStyleBackColor = true;
            this.btnDirectory.Click += new System.EventHandler(this.btnDirectory_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.BackColor = System.Drawing.SystemColors.Window;
            this.txtFileName.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtFileName.Location = new System.Drawing.Point(92, 45);
            this.txtFileName.MaxLength = 100;
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(246, 20);
            this.txtFileName.TabIndex = 9;
            this.txtFileName.Text = "MN_BackupData_yyyyMMdd.zip";
            // 
            // optFilenameAs
            // 
            this.optFilenameAs.AutoSize = true;
            this.optFilenameAs.Location = new System.Drawing.Point(14, 68);
            this.optFilenameAs.Name = "optFilenameAs";
            this.optFilenameAs.Size = new System.Drawing.Size(328, 17);
            this.optFilenameAs.TabIndex = 8;
            this.optFilenameAs.Text = "Use date/time as file name. Ex. MN_BackupData_20091015.zip";
            this.optFilenameAs.UseVisualStyleBackColor = true;
            this.optFilenameAs.CheckedChanged += new System.EventHandler(this.optFilenameAs_CheckedChanged);
            // 
            // optFilename
            // 
            this.optFilename.AutoSize = true;
            this.optFilename.Checked = true;
            this.optFilename.Location = new System.Drawing.Point(14, 45);
            this.optFilename.Name = "optFilename";
            this.optFilename.Size = new System.Drawing.Size(72, 17);
            this.optFilename.TabIndex = 7;
            this.optFilename.TabStop = true;
            this.optFilename.Text = "File Name";
            this.optFilename.UseVisualStyleBackColor = true;
            this.optFilename.CheckedChanged += new System.EventHandler(this.optFilename_CheckedChanged);
            // 
            // txtDirectory
            // 
            this.txtDirectory.BackColor = System.Drawing.SystemColors.Window;
            this.txtDirectory.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtDirectory.Location = new System.Drawing.Point(48, 19);
            this.txtDirectory.Name = "txtDirectory";
            this.txtDirectory.Size = new System.Drawing.Size(260, 20);
            this.txtDirectory.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Folder";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 92);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(137, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Files and Folders to backup";
            // 
            // frmBackup
            // 
            this.AcceptButton = this.btnBackup;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(581, 366);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBackup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Backup Database";
            this.Load += new System.EventHandler(this.frmBackup_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
    }

}

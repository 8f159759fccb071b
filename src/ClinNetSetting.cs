using System.Configuration;

namespace ClinNetSetting
{
    /// <summary>
    /// The installation paths, read from the appSettings of the program's configuration file.
    /// Either may be empty.
    /// </summary>
    public class ClinNetSetting
    {
        /// <summary>
        /// One shared instance; both values are read from the configuration on every get, so this
        /// instance holds no state of its own.
        /// </summary>
        public static readonly ClinNetSetting Instance = new ClinNetSetting();

        public string MedinetDBInstallationPath
        {
            // AppSettings yields null for a missing key; "?? \"\"" turns that into an empty
            // string, so callers get "" and never null.
            get { return ConfigurationManager.AppSettings["MedinetDBInstallationPath"] ?? ""; }
        }

        public string MedinetInstallationPath
        {
            get { return ConfigurationManager.AppSettings["MedinetInstallationPath"] ?? ""; }
        }
    }

    /// <summary>
    /// The user's backup settings, kept per user by the settings provider and written by Save().
    /// </summary>
    public class BackupSetting : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, so a value set anywhere in the program is the value Save() writes
        /// and Reload() replaces.
        /// </summary>
        public static readonly BackupSetting Instance = new BackupSetting();

        /// <summary>
        /// BackupTests expects the checked document paths joined with ';' in list order.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MNBackupDocuments
        {
            get { return (string)this["MNBackupDocuments"]; }
            set { this["MNBackupDocuments"] = value; }
        }

        /// <summary>
        /// The provider converts the string "True" to bool, so with nothing stored for the user the
        /// getter returns true.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MNBackupIncludeIn
        {
            get { return (bool)this["MNBackupIncludeIn"]; }
            set { this["MNBackupIncludeIn"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MNBackupOptionFile
        {
            get { return (bool)this["MNBackupOptionFile"]; }
            set { this["MNBackupOptionFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MNBackupFile
        {
            get { return (string)this["MNBackupFile"]; }
            set { this["MNBackupFile"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MNBackupFolder
        {
            get { return (string)this["MNBackupFolder"]; }
            set { this["MNBackupFolder"] = value; }
        }
    }
}

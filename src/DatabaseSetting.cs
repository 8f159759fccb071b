using System.Configuration;

namespace Talmevik.Core.Setting
{
    /// <summary>
    /// The SQL Server catalog names, read from the appSettings of the program's configuration file.
    /// A missing name reads as "".
    /// </summary>
    public class DatabaseSetting
    {
        public static readonly DatabaseSetting Instance = new DatabaseSetting();

        public string MNMedicalCatalog
        {
            get { return ConfigurationManager.AppSettings["MNMedicalCatalog"] ?? ""; }
        }

        public string MNMedicalContentCatalog
        {
            get { return ConfigurationManager.AppSettings["MNMedicalContentCatalog"] ?? ""; }
        }

        public string MNDemographicCatalog
        {
            get { return ConfigurationManager.AppSettings["MNDemographicCatalog"] ?? ""; }
        }
    }
}

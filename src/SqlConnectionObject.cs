using System.Configuration;
using System.Data.SqlClient;

namespace Talmevik.Common.Utility
{
    /// <summary>
    /// Runs statements on the SQL Server named by the "Medinet" connection string.
    /// </summary>
    public class SqlConnectionObject
    {
        /// <summary>
        /// Runs the statement with no time-out, since a backup may take an hour. A failure comes
        /// out as a SqlException.
        /// </summary>
        public static int RunNonQuery(string sql)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Medinet"].ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.CommandTimeout = 0;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}

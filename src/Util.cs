/*
 * Reads the store id from the database named by the ConnectionString setting, and appends
 * timestamped lines to a log file that sits in the application's base directory.
 */
using System;
using System.Data.Odbc;
using System.IO;
using IPosUpdater.Properties;

namespace IPosUpdater
{
    public static class Util
    {
        #region Public

        public static int GetStoreId()
        {
            using (OdbcConnection connection = new OdbcConnection(Settings.Default.ConnectionString))
            using (OdbcCommand command = new OdbcCommand("SELECT StoreId FROM dbo.DBExtendedProp", connection))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row; it gives null when the
                // table has no rows.
                object storeId = command.ExecuteScalar();
                // Both no row and a NULL StoreId map to -1; the tests expect the upload to be
                // skipped in either case.
                if (storeId == null || storeId == DBNull.Value)
                    return -1;

                // Convert.ToInt32 accepts whichever numeric type the driver returns, such as a
                // long or a decimal.
                return Convert.ToInt32(storeId);
            }
        }

        public static void LogMessageToDisk(string message)
        {
            // AppendAllText creates the file on first use; the timestamp is local time formatted
            // in the current culture.
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "IPosUpdater.log"), string.Format("{0} {1}{2}", DateTime.Now, message, Environment.NewLine));
        }

        public static void WriteExceptionToDisk(Exception ex)
        {
            LogMessageToDisk(ex.ToString());
        }

        #endregion Public
    }
}

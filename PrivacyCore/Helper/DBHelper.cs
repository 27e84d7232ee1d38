using System;
using System.Data.SQLite;
using System.IO;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// The product's SQLite file at GetDBPath(); the schema shipped as Schema.sql is applied on
    /// every open, creating what is missing.
    /// </summary>
    public static class DBHelper
    {
        public static SQLiteConnection Open()
        {
            string path = PrivacyCore.Instance.GetDBPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', Path.DirectorySeparatorChar)));
            var connection = new SQLiteConnection("Data Source=" + path);
            connection.Open();
            using (var reader = new StreamReader(typeof(DBHelper).Assembly.GetManifestResourceStream("PrivacyCore.Schema.sql")))
            using (var command = new SQLiteCommand(reader.ReadToEnd(), connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>
        /// Runs a query, handing each row to <paramref name="row"/>; a failure is logged.
        /// </summary>
        internal static void Query(string sql, Action<SQLiteCommand> bind, Action<SQLiteDataReader> row)
        {
            try
            {
                using (SQLiteConnection con = Open())
                using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
                {
                    bind(cmd);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                            row(reader);
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}

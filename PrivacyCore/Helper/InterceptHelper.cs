using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using System;
using System.Data.SQLite;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// The user-agent intercept of each browser (UAIntercept table, one row a browser) and the
    /// plugins its Plugins column names by id (Plugins table), in the product's SQLite file.
    /// </summary>
    public class InterceptHelper
    {
        /// <summary>
        /// The browser's intercept, or null when none is stored or the read fails. Plugins is
        /// never null ("" when the row has none), since callers split it.
        /// </summary>
        public UAIntercept GetUAIntercept(Browsers browser)
        {
            try
            {
                using (SQLiteConnection con = DBHelper.Open())
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT UserAgent, Plugins FROM UAIntercept WHERE Browser = @browser", con))
                {
                    // Stored by the enum's number, so the aliases (Chrome/GoogleChrome ...) read one row.
                    cmd.Parameters.AddWithValue("@browser", (int)browser);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                            return null;
                        return new UAIntercept
                        {
                            UserAgent = reader["UserAgent"] as string,
                            Plugins = reader["Plugins"] as string ?? string.Empty
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The plugin with this id, or null when there is none or the read fails.
        /// </summary>
        public Plugin GetPluginByID(int id)
        {
            try
            {
                using (SQLiteConnection con = DBHelper.Open())
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT Id, Name, FileName, Description FROM Plugins WHERE Id = @id", con))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                            return null;
                        return new Plugin
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            Name = reader["Name"] as string,
                            FileName = reader["FileName"] as string,
                            Description = reader["Description"] as string
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return null;
            }
        }
    }
}

using PrivacyCore.Models;
using PrivacyCore.Models.Enum;
using System;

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
            UAIntercept intercept = null;
            // Stored by the enum's number, so the aliases (Chrome/GoogleChrome ...) read one row.
            DBHelper.Query("SELECT UserAgent, Plugins FROM UAIntercept WHERE Browser = @browser",
                cmd => cmd.Parameters.AddWithValue("@browser", (int)browser),
                r => intercept = new UAIntercept
                {
                    UserAgent = r["UserAgent"] as string,
                    Plugins = r["Plugins"] as string ?? string.Empty
                });
            return intercept;
        }

        /// <summary>
        /// The plugin with this id, or null when there is none or the read fails.
        /// </summary>
        public Plugin GetPluginByID(int id)
        {
            Plugin plugin = null;
            DBHelper.Query("SELECT Id, Name, FileName, Description FROM Plugins WHERE Id = @id",
                cmd => cmd.Parameters.AddWithValue("@id", id),
                r => plugin = new Plugin
                {
                    Id = Convert.ToInt32(r["Id"]),
                    Name = r["Name"] as string,
                    FileName = r["FileName"] as string,
                    Description = r["Description"] as string
                });
            return plugin;
        }
    }
}

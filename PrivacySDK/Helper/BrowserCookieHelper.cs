/*
 * Counts and clears cookies, history, cache and related files for Chrome, Firefox, Opera, Internet
 * Explorer and Edge. Counting for Chrome, Opera and Firefox reads a SQLite cookie table through a
 * temporary copy. Counting for IE and Edge counts files in cookie folders. Both skip anything
 * matched by the default cookie whitelist. Clearing goes through ClearBrowserHistoryAndStoredData,
 * which refuses while the browser process runs and then passes each selected BrowserAttribute to a
 * per-browser method that deletes files, folders or SQLite rows while sparing entries on the
 * merged user and default whitelists. The public clear methods count before and after to report
 * how many cookies went away, and record totals in config keys and a registry counter.
 */
using Newtonsoft.Json;
using PrivacyCore;
using PrivacyCore.Models;
using PrivacyCore.Models.Constants;
using PrivacyCore.Models.Enum;
using PrivacySDK.Models.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PrivacyCore.Helper;
using PrivacySDK.Models.Enum;
using Browsers = PrivacyCore.Models.Enum.Browsers;

namespace PrivacySDK.Helper
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BCCD2DB7-4A62-494F-B1B0-DB1BF15BC99B")]
    public class BrowserCookieHelper
    {
        /// <summary>
        /// Get Browser Cookies count
        /// </summary>
        /// <returns></returns>
        public BrowserCookieCount GetCookieCount()
        {
            // A browser is counted only when PrivacySDK.BrowserDetails has an entry for it.
            // Otherwise its field stays 0 and its cookie store is never opened.
            try
            {
                BrowserCookieCount browserCookieCount = new BrowserCookieCount
                {
                    GoogleChrome = PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.GoogleChrome) != null ?
                            GetGoogleChromeCookieCount() : 0,
                    Opera = PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.Opera) != null ?
                            GetOperaCookieCount() : 0,
                    MozillaFirefox = PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.MozillaFirefox) != null ?
                            GetMozillaFirefoxCookieCount() : 0,
                    InternetExplorer = PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.InternetExplorer) != null ?
                            GetIECookieCount() : 0,
                    MicrosoftEdge = PrivacySDK.BrowserDetails.FirstOrDefault(br => br.Browser == PrivacyCore.Models.Enum.Browsers.MicrosoftEdge) != null ?
                            GetEdgeCookieCount() : 0
                };
                // TotalCookies is the plain sum of the five fields. Example: Chrome 120, Firefox
                // 30, Opera 0, IE 5 and Edge 9 give 164. Each per-browser method already catches
                // its own errors and returns 0, so one failing browser does not zero the others.
                browserCookieCount.TotalCookies =
                    browserCookieCount.GoogleChrome +
                    browserCookieCount.MozillaFirefox +
                    browserCookieCount.Opera +
                    browserCookieCount.InternetExplorer +
                    browserCookieCount.MicrosoftEdge;

                return browserCookieCount;
            }
            catch (Exception ex)
            {
                // This catch is reached only by failures outside the per-browser methods, for
                // example a null BrowserDetails making FirstOrDefault throw. It returns an
                // all-default BrowserCookieCount rather than partly filled counts.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new BrowserCookieCount();
            }
        }
        /// <summary>
        /// Get Google Chrome Cookie count
        /// </summary>
        /// <returns></returns>
        public int GetGoogleChromeCookieCount()
        {
            try
            {
                // The count is taken from the last-used Chrome profile's cookies file. If the
                // profile path comes back null, Path.Combine throws and the catch below turns that
                // into 0.
                string dataSource = Path.Combine(PrivacyCore.PrivacyCore.Instance?.BrowserHelper?.GetChromeLastUsedProfilePath(), "cookies");

                // If the profile path lies under a "Local Settings" folder, the path is rebuilt
                // from local app data and the ChromeUserCookiePath constant instead of the profile
                // path.
                if (dataSource.Contains("Local Settings"))
                {
                    dataSource = Path.Combine(PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath(), Constants.CookieLocations.ChromeUserCookiePath);
                }
                // Chrome's table is COOKIES, and whitelist entries are matched against host_key.
                // Rows whose host matches a default whitelist entry are left out of the count.
                return GetCookieCountFromDb(dataSource, "COOKIES", "host_key");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Get Opera Cookie count
        /// </summary>
        /// <returns></returns>
        public int GetOperaCookieCount()
        {
            try
            {
                // Opera's database is found under roaming application data plus a fixed constant,
                // not through any profile lookup like Chrome's.
                string dataSource = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.CookieLocations.OperaCookiePath);
                // The same table and column names as Chrome are used: COOKIES and host_key.
                return GetCookieCountFromDb(dataSource, "COOKIES", "host_key");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Read the default Firefox profile path from profiles.ini
        /// </summary>
        /// <returns></returns>
        private string ReadFirefoxProfile()
        {
            try
            {
                // FirefoxHelper reads INI sections and entries from the file named by ffProfile,
                // so ffProfile has to be set before GetSectionNames is called.
                FirefoxHelper firefoxHelper = new FirefoxHelper();

                string Appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string filepath = string.Format(@"{0}\Mozilla\firefox\profiles.ini", Appdata);
                firefoxHelper.ffProfile = filepath;
                // This stays empty when no section or entry matches. The empty string is then what
                // callers receive.
                string profilePath = "";
                string[] sectionNames = firefoxHelper.GetSectionNames();
                if (sectionNames != null)
                {
                    // With more than two sections, the profile comes from the Default entry of any
                    // section whose name contains "Install". With two or fewer, it comes from the
                    // Path entry of a "Profile" section that also has a Default entry.
                    if (sectionNames.Count() > 2)
                    {
                        // Every matching section overwrites profilePath, so when several sections
                        // qualify, the last one returned by GetSectionNames wins.
                        foreach (string sectionName in sectionNames)
                        {
                            if (sectionName.Contains("Install"))
                            {
                                string[] EntryNames = firefoxHelper.GetEntryNames(sectionName);
                                if (EntryNames != null)
                                {
                                    if (EntryNames.Contains("Default"))
                                    {
                                        foreach (var item in EntryNames)
                                        {
                                            // Here the Default entry's value itself is the profile
                                            // path, read through GetEntryValue and converted to
                                            // string.
                                            if (item == "Default")
                                                profilePath = Convert.ToString(firefoxHelper.GetEntryValue(sectionName, item));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // In this branch a section must both contain "Profile" in its name and
                        // have a Default entry; only then is its Path entry read.
                        foreach (string sectionName in sectionNames)
                        {
                            if (sectionName.Contains("Profile"))
                            {
                                string[] EntryNames = firefoxHelper.GetEntryNames(sectionName);
                                if (EntryNames != null)
                                {
                                    if (EntryNames.Contains("Default"))
                                    {
                                        foreach (var item in EntryNames)
                                        {
                                            // The Path value is taken only inside sections already
                                            // known to have a Default entry. Sections without
                                            // Default are ignored even if they have a Path.
                                            if (item == "Path")
                                                profilePath = Convert.ToString(firefoxHelper.GetEntryValue(sectionName, item));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // ClearFirefoxHistory splits this value on '/' and uses its second part, so it
                // depends on the value containing a '/'.
                return profilePath;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                // Any exception gives the same empty result as finding nothing, so callers cannot
                // tell the two cases apart.
                return "";
            }
        }

        /// <summary>
        /// Get Mozilla Firefox Cookie count
        /// </summary>
        /// <returns></returns>
        public int GetMozillaFirefoxCookieCount()
        {
            try
            {
                // Path.Combine skips empty segments. With an empty profile string, the result is
                // Mozilla\Firefox\cookies.sqlite directly under roaming data.
                string dataSource = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    @"Mozilla\Firefox", ReadFirefoxProfile(), "cookies.sqlite");

                // Firefox stores cookies in moz_cookies. The whitelist is matched against
                // baseDomain rather than host_key.
                return GetCookieCountFromDb(dataSource, "moz_cookies", "baseDomain");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Get File count for IE and Edge cookie 
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        private int GetFileCountWithoutWhitelist(String folderPath)
        {
            // isCount marks whether the current file is still countable. It starts true for every
            // file.
            int count = 0;
            bool isCount = true;
            // Only the default whitelist is used here, not the user list that
            // ReadCookieWhiteListEntries merges in.
            List<string> whitelist = ReadDefaultCookieWhiteListEntry();
            // With an empty or missing default whitelist, no folder is scanned and the method
            // returns 0.
            if (whitelist.Any())
            {
                try
                {
                    // The search is recursive through all subfolders. Any exception, such as an
                    // inaccessible subfolder or an unreadable file, ends the scan; the count
                    // reached so far is returned after logging.
                    foreach (string file in Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
                    {
                        // The enumeration only lists existing files, but a file can disappear
                        // before it is read. This check skips it without counting.
                        if (File.Exists(file))
                        {
                            foreach (string site in whitelist)
                            {
                                // A file is skipped when its text, lowercased, contains any
                                // lowercased whitelist entry. Empty files never match, so they are
                                // always counted. Example: with whitelist [example.com], a file
                                // containing "EXAMPLE.COM/" is skipped and one containing only
                                // "other.net" adds 1. The file is read again for every entry.
                                if (!string.IsNullOrEmpty(File.ReadAllText(file)) && File.ReadAllText(file).ToLower().Contains(site.ToLower()))
                                {
                                    isCount = false;
                                    break;
                                }
                            }
                            if (isCount)
                                count++;
                            // isCount is reset before the next file. Without this, one whitelisted
                            // file would stop every later file from being counted.
                            isCount = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
            return count;
        }

        /// <summary>
        /// Search cookie directories folder for IE and Edge browser
        /// </summary>
        /// <returns></returns>
        private int SearchCookieDirectories(List<String> possiblePaths)
        {
            int count = 0;
            try
            {
                // An empty list returns 0 at once. A null list throws here and the catch also
                // yields 0.
                if (!possiblePaths.Any())
                    return count;
                foreach (string path in possiblePaths)
                {
                    // Paths that do not exist are skipped silently. Each existing folder adds its
                    // own non-whitelisted file count to the running total.
                    if (Directory.Exists(path))
                    {
                        count += GetFileCountWithoutWhitelist(path);
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception escapes, the sum collected for earlier folders is still
                // returned.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
            return count;
        }

        /// <summary>
        /// Get IE Cookie count
        /// </summary>
        /// <returns></returns>
        public int GetIECookieCount()
        {
            try
            {
                // This is the per-user Cookies special folder. It decides which of the two
                // locations completes the list below.
                string UserCookieFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                // The two Flash-related folders under roaming data are always listed.
                // SearchCookieDirectories drops either one that does not exist.
                List<String> filePathList = new List<String> { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                    Constants.CookieLocations.IEFlashSharedPath),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                            Constants.CookieLocations.IEMacromediaFlashPath) };

                // The IECookiePath constant under roaming data is used only when the Cookies
                // special folder does not exist, so exactly one cookie location joins the two
                // Flash folders.
                if (Directory.Exists(UserCookieFilePath))
                {
                    filePathList.Add(UserCookieFilePath);
                }
                else
                {
                    filePathList.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                        Constants.CookieLocations.IECookiePath));
                }

                // The result is the number of non-whitelisted files across the three folders,
                // counted recursively.
                return SearchCookieDirectories(filePathList);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Get Edge Cookie count
        /// </summary>
        /// <returns></returns>
        public int GetEdgeCookieCount()
        {
            try
            {
                // The Edge figure starts from the full IE count. Edge's result therefore covers
                // the IE cookie and Flash folders as well as the five Edge locations below.
                int ieCookieCount = GetIECookieCount();
                // This is plain string concatenation, not Path.Combine, so EdgeCookiePath and the
                // five suffix constants must carry their own separators. A null local app data
                // path adds nothing to the string.
                string edgepath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath() + Constants.CookieLocations.EdgeCookiePath;
                // Each entry is the Edge base path plus one suffix constant. Locations that do not
                // exist contribute 0.
                List<String> edgepathlist = new List<String> {
                  string.Format("{0}{1}",edgepath,Constants.CookieLocations.EdgeOneCookiePath),
                  string.Format("{0}{1}",edgepath, Constants.CookieLocations.EdgeTwoCookiePath),
                  string.Format("{0}{1}",edgepath, Constants.CookieLocations.EdgeBaseCookiePath) ,
                  string.Format("{0}{1}",edgepath, Constants.CookieLocations.EdgeOneUserStore) ,
                  string.Format("{0}{1}",edgepath, Constants.CookieLocations.EdgeTwoUserStore)
                };

                // Example: IE count 5 plus 4 non-whitelisted files in the Edge folders returns 9.
                return (ieCookieCount + SearchCookieDirectories(edgepathlist));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                // A failure anywhere, including inside the IE count, makes the whole Edge figure
                // 0.
                return 0;
            }
        }

        /// <summary>
        /// Read whitelist file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private List<string> ReadWhiteListFile(string filePath)
        {
            // The list starts empty, so a missing file or a read error returns an empty list,
            // never null.
            List<String> CookieWhitelist = new List<String>();
            try
            {
                if (File.Exists(filePath))
                {
                    // Each line of the file is one entry. Blank lines stay in the list as empty
                    // strings.
                    CookieWhitelist = File.ReadAllLines(filePath).ToList();
                    // Entries are lowercased and trimmed so that comparisons later use one form.
                    // Example: "  Example.COM " becomes "example.com".
                    CookieWhitelist = CookieWhitelist.Where(c => c != null)
                        .Select(c => c.ToLower().Trim())
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return CookieWhitelist;
        }

        /// <summary>
        /// Read whitelist entry
        /// </summary>
        /// <returns></returns>
        private List<string> ReadDefaultCookieWhiteListEntry()
        {
            try
            {
                // Only the default whitelist file is read. A null path, for example when Instance
                // is null, makes File.Exists return false and the list empty.
                string filePath = PrivacyCore.PrivacyCore.Instance?.GetDefaultCookieWhitelistPath();

                return ReadWhiteListFile(filePath);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// Get cookie count from database
        /// </summary>
        /// <param name="dataSource">data source path/connection string</param>
        /// <param name="tableName">table name</param>
        /// <param name="columnName">column name to read baseDomain/host name</param>
        /// <returns></returns>
        private int GetCookieCountFromDb(string dataSource, string tableName = "COOKIES", string columnName = "host_key")
        {
            // A null or empty path returns 0 before any temp folder, copy or database work.
            if (String.IsNullOrEmpty(dataSource))
                return 0;

            try
            {
                // Example: ...\Default\Cookies gives file name "Cookies" and an empty extension;
                // ...\cookies.sqlite gives "cookies" and ".sqlite".
                string file = Path.GetFileNameWithoutExtension(dataSource);
                string extension = Path.GetExtension(dataSource);
                string tempPath = string.Empty;
                string type = string.Empty;

                string whereClause;
                // isTable starts at 1, so the count query runs unless the Firefox table check
                // below sets it to 0.
                int cookieCount = 0, isTable = 1;

                #region Copy db file to temp location
                try
                {
                    // The copies are kept in a TempBrowserDB folder under the product's local
                    // folder, which is created on first use.
                    if (!Directory.Exists(PrivacyCore.PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\TempBrowserDB"))
                    {
                        Directory.CreateDirectory(PrivacyCore.PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\TempBrowserDB");
                    }

                    // The tag keeps copies of different browsers' databases apart when they share
                    // a file name. A path containing none of the three words gets an empty tag and
                    // a name ending in "-".
                    if (dataSource.String().ToLower().Contains("google"))
                    {
                        type = "TOG";
                    }
                    else if (dataSource.String().ToLower().Contains("opera"))
                    {
                        type = "TOO";
                    }
                    else if (dataSource.String().ToLower().Contains("firefox"))
                    {
                        type = "TOF";
                    }
                    // Example: a Cookies file on a path containing "google" becomes
                    // TempBrowserDB\Cookies-TOG; cookies.sqlite on a Firefox path becomes
                    // TempBrowserDB\cookies-TOF.sqlite.
                    tempPath = PrivacyCore.PrivacyCore.Instance.GetLocalAppProductFolderPath() + "\\TempBrowserDB\\" + file + "-" + type + extension;
                    // A leftover copy from an earlier run is deleted before copying, so the query
                    // always reads a fresh snapshot.
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                    // Both queries below run against this copy, which leaves the browser's own
                    // database untouched by the count.
                    File.Copy(dataSource, tempPath, true);
                }
                catch (Exception ex)
                {
                    // A failed copy empties tempPath, so both queries below fall back to opening
                    // the original database. The failure is logged only as a warning.
                    tempPath = string.Empty;
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                }

                #endregion

                // This clause is built from the default whitelist only. It is an empty string when
                // that list is empty.
                whereClause = GetDefaultCookieWhereClause(columnName);

                #region Check table existance and temp folder contains file

                // Only Firefox databases are checked for the table first. If moz_cookies is
                // absent, isTable becomes 0 and the method returns 0 instead of hitting a query
                // error.
                if (type == "TOF")
                {
                    using (SQLiteConnection dbConnection = new SQLiteConnection(string.Format("Data Source={0}",
                                                                                                String.IsNullOrWhiteSpace(tempPath) ? dataSource : tempPath)))
                    {

                        // The table name is passed as a parameter to the sqlite_master lookup.
                        // COUNT(*) returns 1 when the table exists and 0 when it does not.
                        using (SQLiteCommand dbCommand = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND tbl_name = @tableName;", dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("@tableName", tableName);
                            dbConnection.Open();
                            isTable = Convert.ToInt32(dbCommand.ExecuteScalar());
                            dbConnection.Close();
                        }

                    }
                }

                // For Chrome and Opera, isTable is still 1 here, so the count query always runs.
                if (isTable == 1)
                {

                    using (SQLiteConnection dbConnection = new SQLiteConnection(string.Format("Data Source={0}",
                                                                                                String.IsNullOrWhiteSpace(tempPath) ? dataSource : tempPath)))
                    {

                        // The table name and clause are inserted as text, not as parameters.
                        // Example: "SELECT COUNT(*) FROM moz_cookies  WHERE (baseDomain not like
                        // '%example.com%'); ". With an empty clause every row is counted.
                        using (SQLiteCommand dbCommand = new SQLiteCommand($"SELECT COUNT(*) FROM {tableName} {whereClause} ", dbConnection))
                        {
                            dbConnection.Open();
                            cookieCount = Convert.ToInt32(dbCommand.ExecuteScalar());
                            dbConnection.Close();
                        }

                    }

                }

                // The copy is removed once counting is done, and a failure here only logs a
                // warning. If a query throws, control skips to the outer catch instead; the copy
                // then stays until the next call for that path deletes it before copying.
                try
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Warn(ex);
                }

                #endregion

                return cookieCount;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Get cookie where clause
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private string GetDefaultCookieWhereClause(string columnName)
        {
            try
            {
                // This builds one AND chain of NOT LIKE tests, wrapped in parentheses and closed
                // with ");". Example for entries example.com and a'b.org on host_key: " WHERE
                // (host_key not like '%example.com%' and host_key not like '%a''b.org%');".
                string whereClause = String.Empty;
                // Only the default whitelist is read. The clause used for deleting comes from the
                // merged list instead.
                List<string> CookieWhitelist = ReadDefaultCookieWhiteListEntry();

                if (CookieWhitelist != null && CookieWhitelist.Any())
                {
                    foreach (String Entry in CookieWhitelist)
                    {
                        // Single quotes are doubled, which is how a quote is written inside an SQL
                        // string literal.
                        string safeEntry = Entry.Replace("'", "''");
                        // The first entry opens the parenthesis; each later one appends "and". A
                        // blank entry gives not like '%%', which is false for every non-null
                        // value, so every such row drops out of the count.
                        whereClause = String.IsNullOrEmpty(whereClause) ? string.Format("({0} not like '%{1}%'", columnName, safeEntry) :
                                                                       string.Format("{0} and {1} not like '%{2}%'", whereClause, columnName, safeEntry);
                    }
                    // The WHERE and the closing parenthesis are added only when at least one entry
                    // produced text. An empty whitelist leaves the clause empty.
                    whereClause = String.IsNullOrEmpty(whereClause) ? whereClause : string.Format(" WHERE {0});", whereClause);
                }
                return whereClause;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Stores the caller's settings object as JSON under the chosen browser's
        /// selection-settings key. On products other than Mobile, it also stores the
        /// save-my-setting flag.
        /// </summary>
        private void SaveSettingsStatusToDB(object SettingsStatusEntity, bool IsSaveMySetting, Browsers browser)
        {
            try
            {
                string keyName = string.Empty;

                // A browser outside these five leaves keyName empty, and UpdateValueByKey is still
                // called with that empty key.
                switch (browser)
                {
                    case Browsers.InternetExplorer:

                        keyName = ConfigKey.ClearDataSelectionSettingIE;
                        break;

                    case Browsers.GoogleChrome:

                        keyName = ConfigKey.ClearDataSelectionSettingCH;
                        break;

                    case Browsers.Opera:

                        keyName = ConfigKey.ClearDataSelectionSettingOpera;
                        break;

                    case Browsers.MicrosoftEdge:

                        keyName = ConfigKey.ClearDataSelectionSettingEdge;
                        break;

                    case Browsers.MozillaFirefox:

                        keyName = ConfigKey.ClearDataSelectionSettingFF;
                        break;

                }

                // The object is serialized with Newtonsoft.Json whatever its type, so its public
                // shape decides what is stored.
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(keyName, JsonConvert.SerializeObject(SettingsStatusEntity));

                // The IsSaveMySetting flag is written as "True" or "False" through
                // Convert.ToString, and only when the product is not Mobile.
                if (PrivacyCore.PrivacyCore.Instance.Product != Products.Mobile)
                {
                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(ConfigKey.IsSaveMySetting, Convert.ToString(IsSaveMySetting));
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Check wether the current browser is open
        /// </summary>
        /// <param name="browserInstanceName"></param>
        /// <returns></returns>
        private bool IsBrowserOpen(string browserInstanceName)
        {
            try
            {
                // One entry of the returned list must equal browserInstanceName apart from case; a
                // partial match is not enough. Any error, including a null Instance, is logged and
                // reported as "not open", which lets clearing go ahead.
                return PrivacyCore.PrivacyCore.Instance.ProcessFileNameFinder.GetAllRunningProcessFilePaths()
                            .Contains(browserInstanceName, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }

        }

        /// <summary>
        /// Read cookiewhitelist entires
        /// </summary>
        /// <returns></returns>
        private List<string> ReadCookieWhiteListEntries()
        {
            List<String> CookieWhitelist = new List<String>();
            try
            {
                // This method merges two whitelists: the user's file, found through
                // WhitelistHelper, and the default file.
                string filePath = PrivacyCore.PrivacyCore.Instance?.WhitelistHelper.GetCookieWhitelistPath();
                string DefaultfilePath = PrivacyCore.PrivacyCore.Instance?.GetDefaultCookieWhitelistPath();

                // The default list is merged whether or not the user whitelist file exists.
                if (File.Exists(filePath))
                {
                    // Lines of the user file may hold extra fields after '|'. Only the part before
                    // the first '|' is kept, so "example.com|something" becomes "example.com".
                    CookieWhitelist = File.ReadAllLines(filePath).ToList();
                    CookieWhitelist = CookieWhitelist.Where(c => c != null)
                        .Select(c => c.Split('|').FirstOrDefault())
                        .ToList();
                }

                if (File.Exists(DefaultfilePath))
                {
                    List<string> DefaultListEntry = File.ReadAllLines(DefaultfilePath).ToList();
                    // Union removes exact duplicates only. Lowercasing comes afterwards, so
                    // "Example.com" and "example.com" can both end up in the list as two equal
                    // entries.
                    CookieWhitelist = CookieWhitelist.Union(DefaultListEntry).ToList();
                }

                // Every entry from both sources is lowercased and trimmed, which matches how
                // ReadWhiteListFile normalizes the default list.
                CookieWhitelist = CookieWhitelist.Where(c => c != null)
                    .Select(c => c.ToLower().Trim())
                    .ToList();


            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            // An error part way through returns whatever had been gathered by then, which may not
            // yet be lowercased.
            return CookieWhitelist;
        }

        /// <summary>
        /// Check given file present present in cookie whitelist
        /// </summary>
        /// <param name="CookieWhitelist"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool IsCookieFilePresentInWhitelist(List<string> CookieWhitelist, FileInfo file)
        {
            try
            {
                // The whole file is read as text for each check. A read failure lands in the catch
                // and returns false, and callers then go on to delete the file.
                string filecontent = File.ReadAllText(file.FullName.ToString());

                bool isPresent = false;
                foreach (string site in CookieWhitelist)
                {
                    // Blank whitelist entries are skipped here, unlike in the SQL clauses, so they
                    // never protect a file.
                    if (string.IsNullOrEmpty(site))
                        continue;

                    // Everything before the entry's last dot becomes the name used in the
                    // file-name pattern. Example: example.com gives "example", and "co.uk" gives
                    // "co".
                    int dotIndex = site.LastIndexOf(".");
                    string sitename = dotIndex >= 0 ? site.Substring(0, dotIndex) : site;
                    // The pattern matches file names such as example[1].xml or
                    // user@example[2].xml. The name is inserted without escaping, so any dots left
                    // in it act as regex wildcards.
                    string regexpattern = "w*(" + sitename + "[[0-9]*].xml)$";
                    // A file is kept if its name matches the pattern or its content contains the
                    // entry. The content test is ordinal and case-sensitive against the lowercased
                    // entry.
                    if (Regex.IsMatch(Path.GetFileName(file.FullName), regexpattern) ||
                        (filecontent.Contains(site)))
                    {
                        isPresent = true;
                        break;
                    }
                }
                return isPresent;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Clear folder contents while checking cookies with whitelist
        /// </summary>
        /// <param name="folder"></param>
        private void ClearFolder(DirectoryInfo folder, List<string> cookieWhiteList = null)
        {
            // A folder that does not exist is a silent no-op.
            if (!folder.Exists)
                return;

            // The whitelist is read once at the top-level call and handed down to every recursive
            // call, so a deep tree reads the whitelist files only once.
            List<string> CookieWhitelist = cookieWhiteList ?? ReadCookieWhiteListEntries();

            try
            {
                // Only files are deleted. The folder and its subfolders remain in place even when
                // they end up empty.
                foreach (FileInfo file in folder.GetFiles())
                {
                    bool isPresent = IsCookieFilePresentInWhitelist(CookieWhitelist, file);

                    if (!isPresent)
                    {
                        try
                        {
                            // A file that cannot be deleted, for example because it is in use or
                            // read-only, is logged and skipped so the rest of the folder is still
                            // processed.
                            file.Delete();
                        }
                        catch (Exception ex)
                        {
                            PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
                        }
                    }

                }

                // Subfolders are handled after the files of this folder, depth first, all with the
                // same whitelist.
                foreach (DirectoryInfo subFolder in folder.GetDirectories())
                {
                    ClearFolder(subFolder, CookieWhitelist);
                }
            }
            catch (Exception ex)
            {
                // An exception from listing this folder stops work on it. A parent's loop over
                // sibling folders carries on, since each recursive call catches its own errors.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Delete folder/file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="IsFolder"></param>
        /// <param name="isToRead"></param>
        private void DeleteFolderAndFile(string path, bool IsFolder, bool isToRead = true)
        {
            try
            {
                // For folders, isToRead has no effect: ClearFolder always applies the merged
                // whitelist.
                if (IsFolder)
                {
                    ClearFolder(new DirectoryInfo(path));
                }
                else
                {
                    if (File.Exists(path))
                    {
                        // With isToRead false the file is deleted without any whitelist check.
                        // Callers use this for SQLite files such as History, Web Data, Login Data
                        // and formhistory.sqlite.
                        if (isToRead)
                        {
                            FileInfo file = new FileInfo(path);
                            // The merged whitelist is read fresh on every single-file call.
                            // Clearing many separate files reads the whitelist files once per
                            // file.
                            List<string> CookieWhitelist = ReadCookieWhiteListEntries();

                            bool isPresent = IsCookieFilePresentInWhitelist(CookieWhitelist, file);

                            if (!isPresent)
                            {
                                // A file whose name or content matches a whitelist entry is left
                                // in place.
                                File.Delete(path);
                            }
                        }
                        else
                        {
                            File.Delete(path);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Get cookie where clause for cookie whitelist entries
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private string GetCookieWhereClause(string columnName)
        {
            try
            {
                string whereClause = String.Empty;
                // Built the same way as GetDefaultCookieWhereClause but from the merged user and
                // default list. It ends with ")" and no trailing semicolon.
                List<string> CookieWhitelist = ReadCookieWhiteListEntries();

                if (CookieWhitelist != null && CookieWhitelist.Any())
                {
                    foreach (String Entry in CookieWhitelist)
                    {
                        // Quotes are doubled so that an entry such as a'b.org becomes a valid
                        // string literal.
                        string safeEntry = Entry.Replace("'", "''");
                        whereClause = String.IsNullOrEmpty(whereClause) ? string.Format("({0} not like '%{1}%'", columnName, safeEntry) :
                                                                       string.Format("{0} and {1} not like '%{2}%'", whereClause, columnName, safeEntry);
                    }
                    // Example with entries example.com and test.org on baseDomain: " WHERE
                    // (baseDomain not like '%example.com%' and baseDomain not like '%test.org%')".
                    whereClause = String.IsNullOrEmpty(whereClause) ? whereClause : string.Format(" WHERE {0})", whereClause);
                }
                return whereClause;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Delete cookies from database
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="tableName"></param>
        /// <param name="columName"></param>
        private void DeleteCookiesFromDb(string dataSource, string tableName, string columName = "host_key")
        {
            // A missing path or table name returns before any database access.
            if (string.IsNullOrEmpty(dataSource) || string.IsNullOrEmpty(tableName))
                return;
            try
            {
                // An empty merged whitelist gives an empty clause, and the DELETE then removes
                // every row in the table.
                string whereClause = GetCookieWhereClause(columName);

                // Deletion runs on the database file itself, not on a temporary copy as counting
                // does. Any open or execution failure is logged and nothing is deleted.
                using (SQLiteConnection dbConnection = new SQLiteConnection(string.Format("Data Source={0}", dataSource)))
                {
                    // Example statement: "DELETE FROM Cookies  WHERE (host_key not like
                    // '%example.com%') ". Rows whose column contains any whitelist entry survive.
                    using (SQLiteCommand dbCommand = new SQLiteCommand($"DELETE FROM {tableName} {whereClause} ", dbConnection))
                    {
                        dbConnection.Open();
                        dbCommand.ExecuteNonQuery();
                        dbCommand.Dispose();
                        dbConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Google chrome clear cookies
        /// </summary>
        private void ChromeHTTPCookieClear()
        {
            try
            {
                // The path is built from the profile name under Google\Chrome\User Data. This is
                // separate from the profile path that GetGoogleChromeCookieCount uses.
                var GoogleLastUsedProfileName = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeLastUsedProfileName();
                string dataSource = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath() + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Cookies";
                // Under a "Local Settings" local app data path, the path is rebuilt with an
                // Application Data segment inserted before Google.
                if (dataSource.Contains("Local Settings"))
                {
                    dataSource = Path.Combine(PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath(), @"Application Data\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Cookies");
                }
                // The table is Cookies, and the whitelist column defaults to host_key.
                DeleteCookiesFromDb(dataSource, "Cookies");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Delete Firefox Places DB
        /// </summary>
        /// <param name="path"></param>
        private void DeleteFFPlacesDB(string path)
        {
            try
            {
                // A missing places database is a silent no-op.
                if (!File.Exists(path))
                    return;

                using (SQLiteConnection dbConnection = new SQLiteConnection("Data Source=" + path))
                {
                    // One open connection serves all five deletes. Each runs in its own try, so a
                    // missing table only skips that one step.
                    dbConnection.Open();

                    /************ Remove History part *************/
                    try
                    {
                        // All visit records are removed without any whitelist check.
                        using (SQLiteCommand dbCommand = new SQLiteCommand("DELETE FROM moz_historyvisits;", dbConnection))
                        {
                            dbCommand.ExecuteNonQuery();
                            dbCommand.Dispose();
                        }

                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }

                    /************** Remove URL part ***************/
                    try
                    {
                        // All rows of moz_hosts are removed.
                        using (SQLiteCommand dbCommand = new SQLiteCommand("DELETE FROM moz_hosts;", dbConnection))
                        {
                            dbCommand.ExecuteNonQuery();
                            dbCommand.Dispose();
                        }

                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }

                    try
                    {
                        // All rows of moz_inputhistory are removed.
                        using (SQLiteCommand dbCommand = new SQLiteCommand("DELETE FROM moz_inputhistory;", dbConnection))
                        {
                            dbCommand.ExecuteNonQuery();
                            dbCommand.Dispose();

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }

                    try
                    {
                        // All rows of moz_keywords are removed before moz_places is trimmed.
                        using (SQLiteCommand dbCommand = new SQLiteCommand("DELETE FROM moz_keywords;", dbConnection))
                        {
                            dbCommand.ExecuteNonQuery();
                            dbCommand.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }

                    try
                    {
                        // Only places whose foreign_count is 0 are removed; places with a non-zero
                        // foreign_count stay in the database.
                        using (SQLiteCommand dbCommand = new SQLiteCommand("DELETE FROM moz_places WHERE foreign_count=0;", dbConnection))
                        {
                            dbCommand.ExecuteNonQuery();
                            dbCommand.Dispose();
                        }

                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                    dbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Delete firefox cookies from DB
        /// </summary>
        /// <param name="path"></param>
        private void DeleteFFCookiesDB(string path)
        {
            try
            {
                // Firefox cookies are deleted from moz_cookies, with the whitelist matched against
                // baseDomain.
                DeleteCookiesFromDb(path, "moz_cookies", "baseDomain");
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clear Google Chrome history and cookies
        /// </summary>
        /// <param name="Attributes"></param>
        private void ClearChromeHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                // Every Chrome path below is the User Data folder plus this profile name.
                var GoogleLastUsedProfileName = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeLastUsedProfileName();

                string FilePath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                // This initial value is the profile's Cache folder. It is reassigned by almost
                // every attribute branch.
                string DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Cache";

                // Under a "Local Settings" path, the Application Data subfolder is appended before
                // the per-attribute paths are built.
                if (FilePath.Contains("Local Settings"))
                    FilePath = Path.Combine(FilePath, @"Application Data\");

                // Attributes run in list order, each in its own try, so a failing attribute does
                // not stop the others.
                foreach (var attribute in Attributes)
                {
                    try
                    {
                        switch (attribute)
                        {
                            // Journal, session, top-sites and shortcut files go through the
                            // whitelist check. History is deleted outright with isToRead false.
                            case BrowserAttribute.AddressBarHistory:
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History Provider Cache";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History";
                                DeleteFolderAndFile(DirectoryPath, false, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Top Sites";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\TopSites.json";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Top Sites-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Current Session";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Current Tabs";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Shortcuts";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Shortcuts-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                break;

                            // Web Data and its journal are deleted whole, without the whitelist
                            // check.
                            case BrowserAttribute.Autocomplete:
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Web Data";
                                DeleteFolderAndFile(DirectoryPath, false, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Web Data-journal";
                                DeleteFolderAndFile(DirectoryPath, false, false);
                                break;

                            case BrowserAttribute.BrowserCache:
                                DeleteFolderAndFile(DirectoryPath, true);

                                DeleteFolderAndFile(DirectoryPath, true);

                                // Each cache-like folder here is emptied file by file through
                                // ClearFolder, so whitelisted files survive and the folders
                                // themselves stay.
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Cache";
                                DeleteFolderAndFile(DirectoryPath, true);


                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Application Cache\Cache";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History Provider Cache";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\IndexedDB";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Local Storage";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Pepper Data";
                                DeleteFolderAndFile(DirectoryPath, true);
                                break;

                            case BrowserAttribute.FlashCookies:
                                // The Pepper Flash shared-objects folder lives inside the profile.
                                // The next two paths sit one level above local app data, under
                                // Roaming\Macromedia\Flash Player.
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Pepper Data\Shockwave Flash\WritableRoot\#SharedObjects";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = Directory.GetParent(FilePath).FullName + @"\Roaming\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = Directory.GetParent(FilePath).FullName + @"\Roaming\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(DirectoryPath, true);

                                break;

                            case BrowserAttribute.HTTPCookies:
                                // The Safe Browsing cookies journal sits directly under User Data,
                                // not inside the profile.
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\Safe Browsing Cookies-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                // Cookie rows are deleted from the profile's Cookies database,
                                // keeping hosts that match the merged whitelist.
                                ChromeHTTPCookieClear();

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Cookies-journal";
                                // The clear time is stored under CookiesLastCleared, converted
                                // from the current local time by Extensions.LocalToEpochNoNull.
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extensions.LocalToEpochNoNull(DateTime.Now)));
                                break;

                            case BrowserAttribute.MicrosoftSilverlight:
                                // This path comes from the localappdata environment variable: its
                                // parent folder plus LocalLow\Microsoft\Silverlight\is.
                                string filepath = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName
                                            + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(filepath, true, true);
                                break;

                            case BrowserAttribute.TemporaryInternetFiles:
                                // Local Storage and Session Storage are emptied through
                                // ClearFolder, so whitelisted files stay.
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Local Storage";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Session Storage";
                                DeleteFolderAndFile(DirectoryPath, true);

                                break;

                            case BrowserAttribute.WebsiteHistory:
                                // Session, tab, journal, top-sites and shortcut files are checked
                                // against the whitelist. History below is deleted outright.
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Current Session";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Current Tabs";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Login Data-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Favicons-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Top Sites.json";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\TopSites.json";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Top Sites-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History-journal";
                                DeleteFolderAndFile(DirectoryPath, false);

                                // Deleted whole with isToRead false, like in the AddressBarHistory
                                // branch.
                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History";
                                DeleteFolderAndFile(DirectoryPath, false, false);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History Provider Cache";
                                DeleteFolderAndFile(DirectoryPath, false, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Shortcuts";
                                DeleteFolderAndFile(DirectoryPath, false, true);

                                DirectoryPath = FilePath + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\Shortcuts-journal";
                                DeleteFolderAndFile(DirectoryPath, false, true);
                                break;
                            default:
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                #region Clear History
                try
                {
                    // When WebsiteHistory or Autocomplete is chosen, History is deleted again,
                    // this time through the LocalApplicationData special folder and with the
                    // whitelist check. If it is already gone, File.Exists makes this a no-op.
                    if (Attributes.Contains(BrowserAttribute.WebsiteHistory) || Attributes.Contains(BrowserAttribute.Autocomplete))
                    {
                        ////Clear Address bar history
                        string filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                        + @"\Google\Chrome\User Data\" + GoogleLastUsedProfileName + @"\History";
                        DeleteFolderAndFile(filePath, false, true);
                    }
                    // TotalCookieClears counts clearing runs, not cookies. It rises by one when
                    // HTTPCookies or FlashCookies is selected.
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        // Convert.ToInt32 turns a missing value into 0, so the first run stores 1.
                        // A non-numeric value throws and is logged, leaving the counter unchanged.
                        int clearcount = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        // A negative stored value fails this check and stays as it is. Example:
                        // stored 4 becomes 5.
                        if (clearcount >= 0)
                        {
                            clearcount += 1;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper.SaveHKCUKeyValue("TotalCookieClears", clearcount.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
                #endregion
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

        }

        /// <summary>
        /// Clear Firefox History and Cookies
        /// </summary>
        /// <param name="Attributes"></param>
        private void ClearFirefoxHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                // The profile string read from profiles.ini drives every Firefox path below.
                String firefoxProfile = ReadFirefoxProfile();
                string Appdata = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                // The string is split on '/' and its second part is taken as the folder name under
                // Profiles. Without a '/' the index throws, and the outer catch logs it so nothing
                // is cleared.
                string[] ProfilePath = firefoxProfile.Split('/');

                // DirectoryPath points into local app data and serves the cache folders.
                // RoamingProfilePath points into roaming data and serves places, form history,
                // session backups and cookies.
                string DirectoryPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Appdata, @"Mozilla\"), @"firefox\"), @"Profiles"), ProfilePath[1]);
                string UrlPath = string.Empty;
                string RoamingProfilePath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\"), @"firefox\"), @"Profiles"), ProfilePath[1]);

                UrlPath = RoamingProfilePath;

                foreach (var attribute in Attributes)
                {
                    try
                    {
                        switch (attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                                // places.sqlite keeps its file, and only rows are deleted.
                                // formhistory.sqlite below is removed as a whole file.
                                DeleteFFPlacesDB(RoamingProfilePath + @"\places.sqlite");

                                //To Delete Recently Closed Tabs
                                UrlPath = RoamingProfilePath + @"\sessionstore-backups";
                                DeleteFolderAndFile(UrlPath, true, true);

                                //To Delete Autocomplete History 
                                UrlPath = RoamingProfilePath + @"\formhistory.sqlite";
                                DeleteFolderAndFile(UrlPath, false, false);

                                break;

                            case BrowserAttribute.Autocomplete:
                                // Autocomplete also empties the cache, startup cache and thumbnail
                                // folders under the local profile.
                                UrlPath = DirectoryPath + @"\cache2\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\OfflineCache\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\startupCache";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\thumbnails";
                                DeleteFolderAndFile(UrlPath, true, true);

                                //To Delete Autocomplete History 
                                DeleteFFPlacesDB(RoamingProfilePath + @"\places.sqlite");

                                // search.sqlite is deleted whole. search.json below goes through
                                // the whitelist check first.
                                DeleteFolderAndFile(RoamingProfilePath + @"\search.sqlite", false, false);

                                DeleteFolderAndFile(RoamingProfilePath + @"\search.json", false, true);

                                DeleteFolderAndFile(RoamingProfilePath + @"\formhistory.sqlite", false, false);
                                break;

                            case BrowserAttribute.BrowserCache:
                                // Each cache folder, including safebrowsing, is emptied file by
                                // file through ClearFolder.
                                UrlPath = DirectoryPath + @"\cache2\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\OfflineCache\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\startupCache\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\thumbnails\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\safebrowsing\";
                                DeleteFolderAndFile(UrlPath, true, true);
                                break;

                            case BrowserAttribute.FlashCookies:
                                // Flash data is looked up one level above local app data, under
                                // Roaming\Macromedia\Flash Player.
                                UrlPath = Directory.GetParent(Appdata).FullName + @"\Roaming\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = Directory.GetParent(Appdata).FullName + @"\Roaming\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(UrlPath, true, true);
                                break;

                            case BrowserAttribute.HTTPCookies:
                                UrlPath = RoamingProfilePath;
                                // The trailing ';' closes the Data Source value once the path is
                                // put into the connection string.
                                string dbPath = UrlPath + @"\cookies.sqlite;";
                                // Rows are deleted from moz_cookies in the roaming profile,
                                // keeping those whose baseDomain matches the merged whitelist.
                                DeleteFFCookiesDB(dbPath);
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extensions.LocalToEpochNoNull(DateTime.Now)));
                                break;

                            case BrowserAttribute.MicrosoftSilverlight:
                                // The Silverlight path is built as in the other browsers: the
                                // parent of localappdata plus LocalLow\Microsoft\Silverlight\is.
                                string filepath = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName
                                            + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(filepath, true, true);
                                break;

                            case BrowserAttribute.TemporaryInternetFiles:
                                // Thumbnails, session backups and cache folders are emptied, with
                                // whitelisted files kept.
                                UrlPath = DirectoryPath + @"\thumbnails";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = RoamingProfilePath + @"\sessionstore-backups";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\cache2\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\startupCache\";
                                DeleteFolderAndFile(UrlPath, true, true);

                                UrlPath = DirectoryPath + @"\thumbnails\";
                                DeleteFolderAndFile(UrlPath, true, true);
                                break;

                            case BrowserAttribute.WebsiteHistory:
                                //To Delete History 
                                DeleteFFPlacesDB(RoamingProfilePath + @"\places.sqlite");

                                //To Delete Autocomplete History 
                                UrlPath = RoamingProfilePath + @"\formhistory.sqlite";
                                DeleteFolderAndFile(UrlPath, false, false);


                                //To Delete Recently Closed Tabs
                                UrlPath = RoamingProfilePath + @"\sessionstore-backups";
                                DeleteFolderAndFile(UrlPath, true, true);


                                break;
                            default:
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                #region Clear History and Cookies
                try
                {
                    // When Autocomplete is chosen, formhistory.sqlite is deleted once more after
                    // the loop. If it is already gone, this does nothing.
                    if (Attributes.Contains(BrowserAttribute.Autocomplete))
                    {
                        DeleteFolderAndFile(RoamingProfilePath + @"\formhistory.sqlite", false, false);
                    }
                    // Same run counter as for Chrome: it rises by one when HTTPCookies or
                    // FlashCookies is selected, and a negative stored value is left alone.
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int clearcount = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (clearcount >= 0)
                        {
                            clearcount += 1;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", clearcount.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
                #endregion
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

        }

        /// <summary>
        /// Clear Opera History and Cookies
        /// </summary>
        /// <param name="Attributes"></param>
        private void ClearOperaHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                // Cache folders are built from the local app data path, and profile files from the
                // appdata environment variable.
                string Filepath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                string Appdata = Environment.GetEnvironmentVariable("appdata");
                // This starts as the Cache folder and is reassigned only in the BrowserCache
                // branch.
                string DirectoryPath = Filepath + @"\Opera Software\Opera Stable\Cache";
                string UrlPath = Filepath + @"\Opera Software\Opera Stable\";


                foreach (var attribute in Attributes)
                {
                    try
                    {
                        switch (attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                                // History is deleted whole. Its journal, provider cache and
                                // current session go through the whitelist check.
                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History";
                                DeleteFolderAndFile(UrlPath, false, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History-journal";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History Provider Cache";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Current Session";
                                DeleteFolderAndFile(UrlPath, false);

                                break;

                            case BrowserAttribute.Autocomplete:
                                // Web Data and its journal are deleted whole, without the
                                // whitelist check.
                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Web Data";
                                DeleteFolderAndFile(UrlPath, false, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Web Data-journal";
                                DeleteFolderAndFile(UrlPath, false, false);
                                break;

                            case BrowserAttribute.BrowserCache:
                                DeleteFolderAndFile(DirectoryPath, true);

                                // Media Cache and Cache are emptied through ClearFolder. Local
                                // Storage is emptied too, and the History Provider Cache file is
                                // checked against the whitelist.
                                DirectoryPath = Filepath + @"\Opera Software\Opera Stable\Media Cache";
                                DeleteFolderAndFile(DirectoryPath, true);

                                DirectoryPath = Filepath + @"\Opera Software\Opera Stable\Cache";
                                DeleteFolderAndFile(DirectoryPath, true);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Local Storage";
                                DeleteFolderAndFile(UrlPath, true);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History Provider Cache";
                                DeleteFolderAndFile(UrlPath, false);

                                break;

                            case BrowserAttribute.FlashCookies:
                                // Opera's Flash cleanup also empties Chrome's Pepper Flash folder
                                // for the last-used Chrome profile, then the roaming Macromedia
                                // folders.
                                string googlelastuserprofilename = PrivacyCore.PrivacyCore.Instance.BrowserHelper.GetChromeLastUsedProfileName();

                                UrlPath = Filepath + @"\Google\Chrome\User Data\" + googlelastuserprofilename + @"\Pepper Data\Shockwave Flash\WritableRoot\#SharedObjects";
                                DeleteFolderAndFile(UrlPath, true);

                                UrlPath = Appdata + @"\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(UrlPath, true);

                                UrlPath = Appdata + @"\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(UrlPath, true);

                                break;

                            case BrowserAttribute.HTTPCookies:
                                // Login Data and its journal are deleted whole here, next to the
                                // cookie databases.
                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Current Session";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Login Data";
                                DeleteFolderAndFile(UrlPath, false, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Login Data-journal";
                                DeleteFolderAndFile(UrlPath, false, false);

                                // Opera's cookie databases are cleared row by row, keeping hosts
                                // on the merged whitelist.
                                OperaHTTPCookieClear();

                                // The clear time is recorded the same way as for the other
                                // browsers.
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extensions.LocalToEpochNoNull(DateTime.Now)));
                                break;

                            case BrowserAttribute.MicrosoftSilverlight:
                                string filepath = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName
                                            + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(filepath, true, true);
                                break;

                            case BrowserAttribute.TemporaryInternetFiles:
                                // Session Storage is handled twice: first as a folder emptied
                                // through ClearFolder, then as a single-file path, which does
                                // nothing when no file by that name exists.
                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Local Storage";
                                DeleteFolderAndFile(UrlPath, true);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Session Storage";
                                DeleteFolderAndFile(UrlPath, true);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Session Storage";
                                DeleteFolderAndFile(UrlPath, false);

                                break;

                            case BrowserAttribute.WebsiteHistory:
                                // Session, login, history, favicon and state files are removed.
                                // Only Login Data, its journal and History skip the whitelist
                                // check.
                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Current Session";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Login Data";
                                DeleteFolderAndFile(UrlPath, false, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Login Data-journal";
                                DeleteFolderAndFile(UrlPath, false, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History";
                                DeleteFolderAndFile(UrlPath, false, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History-journal";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\History Provider Cache";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Favicons-journal";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Last Session";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\Local State";
                                DeleteFolderAndFile(UrlPath, false);

                                UrlPath = Appdata + @"\Opera Software\Opera Stable\default_partner_content";
                                DeleteFolderAndFile(UrlPath, false);

                                break;
                            default:
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                #region clear cookies count
                try
                {
                    // Same run counter as for the other browsers, raised only when HTTPCookies or
                    // FlashCookies is selected.
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int clearcount = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (clearcount >= 0)
                        {
                            clearcount += 1;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", clearcount.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }

                #endregion
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Delete opera cookies from DB
        /// </summary>
        private void OperaHTTPCookieClear()
        {
            // Files are looked up under roaming Opera Software\Opera Stable, read from the appdata
            // environment variable.
            string appdata = Environment.GetEnvironmentVariable("appdata");
            List<String> files = new List<String>();
            files.Add("Cookies");
            files.Add("Cookies-journal");
            files.Add("Extension Cookies");
            files.Add("Extension Cookies-journal");

            // Each name serves as both the database file and the table to clear. When the file or
            // table does not exist, the DELETE fails inside DeleteCookiesFromDb, which logs it,
            // and the loop moves on.
            foreach (string file in files)
            {
                try
                {
                    string dataSource = string.Format(@"{0}\Opera Software\Opera Stable\{1}", appdata, file);
                    DeleteCookiesFromDb(dataSource, file);
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }
            }
        }

        /// <summary>
        /// Clear Internet Explorer cache and cookies
        /// </summary>
        /// <param name="Attributes"></param>
        private void ClearIEHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                // Every IE path below starts from the local app data path.
                string dirPath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                string filepath = string.Empty;
                // isdone lets the shared history work run only once when more than one of
                // AddressBarHistory, WebsiteHistory and Autocomplete is selected.
                bool isdone = false;

                foreach (var attribute in Attributes)
                {
                    try
                    {
                        switch (attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                            case BrowserAttribute.WebsiteHistory:
                            case BrowserAttribute.Autocomplete:
                                if (!isdone)
                                {
                                    // The History special folder is emptied, then rundll32 runs
                                    // InetCpl.cpl's ClearMyTracksByProcess with the given
                                    // arguments. WaitForExit blocks this thread until that process
                                    // ends.
                                    DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.History), true);
                                    Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn").WaitForExit();

                                    filepath = dirPath + @"\Microsoft\WebsiteCache";
                                    DeleteFolderAndFile(filepath, true);

                                    filepath = dirPath + @"\Microsoft\Windows\History\history.ie5";
                                    DeleteFolderAndFile(filepath, true);
                                    isdone = true;
                                }
                                break;

                            case BrowserAttribute.BrowserCache:
                                // The WebCache folder is emptied through ClearFolder, then the
                                // WebCacheV24.dat file is checked on its own against the
                                // whitelist.
                                filepath = dirPath + @"\Microsoft\Windows\WebCache";
                                DeleteFolderAndFile(filepath, true);

                                filepath = dirPath + @"\Microsoft\Windows\WebCache\WebCacheV24.dat";
                                DeleteFolderAndFile(filepath, false);

                                filepath = dirPath + @"\Microsoft\CryptnetUrlCache\Content";
                                DeleteFolderAndFile(filepath, true);

                                filepath = dirPath + @"\Microsoft\CryptnetUrlCache\MetaData";
                                DeleteFolderAndFile(filepath, true);

                                filepath = dirPath + @"\Microsoft\Windows\Temporary Internet Files";
                                DeleteFolderAndFile(filepath, true);

                                // The InternetCache special folder is emptied as well, with
                                // whitelisted files kept.
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), true);

                                break;

                            case BrowserAttribute.FlashCookies:
                                // Flash data is looked up one level above local app data, under
                                // Roaming\Macromedia\Flash Player.
                                filepath = Directory.GetParent(dirPath).FullName + @"\Roaming\Macromedia\Flash Player\#SharedObjects";

                                DeleteFolderAndFile(filepath, true);

                                filepath = Directory.GetParent(dirPath).FullName + @"\Roaming\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(filepath, true);

                                break;

                            case BrowserAttribute.HTTPCookies:
                                //Deleting all cookies files
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), true);

                                filepath = Directory.GetParent(dirPath).FullName + @"\Roaming\Microsoft\Windows\Cookies";
                                DeleteFolderAndFile(filepath, true);

                                // The rundll32 cleanup runs here again, even if the history branch
                                // already ran it in this call.
                                Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn").WaitForExit();
                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extensions.LocalToEpochNoNull(DateTime.Now)));
                                break;

                            case BrowserAttribute.MicrosoftSilverlight:
                                string localSilverlightfilepath = Directory.GetParent(Environment.GetEnvironmentVariable("localappdata")).FullName
                                          + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(localSilverlightfilepath, true, true);
                                break;

                            case BrowserAttribute.TemporaryInternetFiles:
                                // Temporary Internet Files and the roaming Recent folder are
                                // emptied, and then the rundll32 cleanup runs.
                                filepath = dirPath + @"\Microsoft\Windows\Temporary Internet Files";
                                DeleteFolderAndFile(filepath, true);

                                filepath = Directory.GetParent(dirPath).FullName + @"\Roaming\Microsoft\Recent";
                                DeleteFolderAndFile(filepath, true);

                                Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn").WaitForExit();

                                break;
                            default:
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                #region clear count
                try
                {
                    // When WebsiteHistory is chosen, a second pass after the loop empties more IE
                    // folders: history, recovery, DOMStore, imagestore and download history.
                    if (Attributes.Contains(BrowserAttribute.WebsiteHistory))
                    {
                        filepath = dirPath + @"\Microsoft\Windows\History\history.ie5";
                        DeleteFolderAndFile(filepath, true);

                        filepath = dirPath + @"\Microsoft\Windows\History";
                        DeleteFolderAndFile(filepath, true);

                        filepath = dirPath + @"\Microsoft\Internet Explorer\Recovery\High\Last Active";
                        DeleteFolderAndFile(filepath, true);

                        filepath = dirPath + @"\Microsoft\Internet Explorer\DOMStore";
                        DeleteFolderAndFile(filepath, true);

                        filepath = dirPath + @"\Microsoft\Internet Explorer\imagestore";
                        DeleteFolderAndFile(filepath, true);

                        filepath = dirPath + @"\Microsoft\Internet Explorer\Recovery";
                        DeleteFolderAndFile(filepath, true);

                        filepath = dirPath + @"\Microsoft\Windows\IEDownloadHistory";
                        DeleteFolderAndFile(filepath, true);
                    }
                    // Same run counter as the other browsers, raised by one for HTTPCookies or
                    // FlashCookies.
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int clearcount = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (clearcount >= 0)
                        {
                            clearcount += 1;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", clearcount.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }

                #endregion
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clear Microsoft Edge history and cookies
        /// </summary>
        /// <param name="Attributes"></param>
        private void ClearEdgeHistory(List<BrowserAttribute> Attributes)
        {
            try
            {
                string filepath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
                string Appdata = Environment.GetEnvironmentVariable("appdata");
                // Most Edge paths hang off this package folder. The #!001 and #!002 variants are
                // handled next to the plain AC path.
                string edgestorage = filepath + @"\Packages\Microsoft.MicrosoftEdge_8wekyb3d8bbwe";
                string Storagepath = string.Empty;
                bool isdone = false;

                foreach (var attribute in Attributes)
                {
                    try
                    {
                        switch (attribute)
                        {
                            case BrowserAttribute.AddressBarHistory:
                            case BrowserAttribute.WebsiteHistory:
                            case BrowserAttribute.Autocomplete:
                                // As in ClearIEHistory, the history work runs once per call
                                // however many of the three history attributes are selected.
                                if (!isdone)
                                {
                                    DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.History), true);
                                    Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn").WaitForExit();

                                    Storagepath = filepath + @"\Microsoft\Windows\History\history.ie5";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AppData\User\Default\Indexed DB\";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\MicrosoftEdge\User\Default\Recovery\Active";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\MicrosoftEdge\User\Default\ImageStore";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\#!001\MicrosoftEdge\User\Default\DOMStore";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\#!002\MicrosoftEdge\User\Default\DOMStore";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\#!001\MicrosoftEdge\History";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\#!002\MicrosoftEdge\History";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\MicrosoftEdge\History";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = edgestorage + @"\AC\MicrosoftEdge\User\Default\Recovery\Active";
                                    DeleteFolderAndFile(Storagepath, true);

                                    Storagepath = filepath + @"\Microsoft\WebsiteCache";
                                    DeleteFolderAndFile(Storagepath, true);

                                    isdone = true;
                                }
                                break;

                            case BrowserAttribute.BrowserCache:
                                // Edge cache, app cache and DOMStore folders are emptied, followed
                                // by the shared WebCache and InternetCache folders.
                                Storagepath = edgestorage + @"\AC\#!001\MicrosoftEdge\Cache";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\#!002\MicrosoftEdge\Cache";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\#!001\MicrosoftEdge\User\Default\AppCache";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\#!002\MicrosoftEdge\User\Default\AppCache";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\MicrosoftEdge\Cache";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\MicrosoftEdge\User\Default\DOMStore";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = filepath + @"\Microsoft\Windows\WebCache";
                                DeleteFolderAndFile(Storagepath, true);

                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), true);

                                break;

                            case BrowserAttribute.FlashCookies:
                                // Edge's Flash cleanup uses the roaming appdata environment
                                // variable directly.
                                Storagepath = Appdata + @"\Macromedia\Flash Player\#SharedObjects";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = Appdata + @"\Macromedia\Flash Player\macromedia.com";
                                DeleteFolderAndFile(Storagepath, true);

                                break;

                            case BrowserAttribute.HTTPCookies:
                                // The shared Cookies special folder is emptied first, then the
                                // three Edge package cookie folders, with whitelisted files kept
                                // throughout.
                                DeleteFolderAndFile(Environment.GetFolderPath(Environment.SpecialFolder.Cookies), true);

                                Storagepath = edgestorage + @"\AC\#!001\MicrosoftEdge\Cookies";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\#!002\MicrosoftEdge\Cookies";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = edgestorage + @"\AC\MicrosoftEdge\Cookies";
                                DeleteFolderAndFile(Storagepath, true);

                                PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey("CookiesLastCleared", Convert.ToString(Extensions.LocalToEpochNoNull(DateTime.Now)));
                                break;

                            case BrowserAttribute.MicrosoftSilverlight:
                                // This path is local app data itself with
                                // LocalLow\Microsoft\Silverlight\is appended, unlike the
                                // parent-based path used for the other browsers.
                                string localSilverlightfilepath = filepath + @"\LocalLow\Microsoft\Silverlight\is";
                                DeleteFolderAndFile(localSilverlightfilepath, true, true);
                                break;

                            case BrowserAttribute.TemporaryInternetFiles:
                                Storagepath = edgestorage + @"\Microsoft\Windows\Temporary Internet Files";
                                DeleteFolderAndFile(Storagepath, true);

                                Storagepath = Directory.GetParent(filepath).FullName + @"\Roaming\Microsoft\Recent";
                                // The roaming Recent folder is located one level above local app
                                // data.
                                DeleteFolderAndFile(Storagepath, true);

                                Process.Start("rundll32.exe", "InetCpl.cpl,ClearMyTracksByProcess –s –v –qn").WaitForExit();

                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                    }
                }

                #region clear count
                try
                {
                    if (Attributes.Contains(BrowserAttribute.HTTPCookies) || Attributes.Contains(BrowserAttribute.FlashCookies))
                    {
                        int clearcount = Convert.ToInt32(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("TotalCookieClears"));
                        if (clearcount >= 0)
                        {
                            clearcount += 1;
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("TotalCookieClears", clearcount.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                }

                #endregion
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clear selected browser data
        /// </summary>
        /// <param name="Attributes"></param>
        /// <param name="browserexe"></param>
        /// <returns></returns>
        public bool ClearBrowserHistoryAndStoredData(List<BrowserAttribute> Attributes, string browserexe)
        {
            try
            {
                // A null or empty attribute list returns false with nothing done.
                if (Attributes == null || Attributes.Count < 1)
                    return false;

                // Names are compared exactly and case-sensitively. Any other string falls through
                // every branch, and the method returns true with nothing cleared.
                if (browserexe == "chrome.exe")
                {
                    // A running browser makes the method return false before anything is deleted.
                    // Callers that count before and after then see no change.
                    if (IsBrowserOpen(browserexe))
                        return false;
                    ClearChromeHistory(Attributes);
                }
                else if (browserexe == "firefox.exe")
                {
                    if (IsBrowserOpen(browserexe))
                        return false;
                    ClearFirefoxHistory(Attributes);
                }
                else if (browserexe == "opera.exe")
                {
                    if (IsBrowserOpen(browserexe))
                        return false;
                    ClearOperaHistory(Attributes);
                }
                else if (browserexe == "iexplore.exe")
                {
                    if (IsBrowserOpen(browserexe))
                        return false;
                    ClearIEHistory(Attributes);
                }
                else if (browserexe == "microsoftedge.exe")
                {
                    if (IsBrowserOpen(browserexe))
                        return false;
                    ClearEdgeHistory(Attributes);
                }
                // true means only that the browser was not running; failures inside the clear
                // methods are logged there and do not change this result.
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Update cookie count in config
        /// </summary>
        /// <param name="cookieclearedcount"></param>
        public void UpdateCookieDataAfterClearing(int cookieclearedcount)
        {
            try
            {
                int totalCookieCleared, cookieClearedByDay, cookieClearedByWeek;

                // A missing or non-numeric stored value leaves its counter at 0 through TryParse.
                // Example: stored total 150, today empty and week 40, with 10 cleared, become 160,
                // 10 and 50.
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.TotalCookiesCleared), out totalCookieCleared);
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearedToday), out cookieClearedByDay);
                int.TryParse(PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.GetValue(ConfigKey.CookieClearedByWeek), out cookieClearedByWeek);

                // The same cleared count is added to all three counters. Nothing here resets the
                // day or week values.
                totalCookieCleared += cookieclearedcount; //adding current cleared count to total
                cookieClearedByDay += cookieclearedcount; //adding current cleared count to cleared by days
                cookieClearedByWeek += cookieclearedcount; //adding current cleared count to cleared by week

                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(ConfigKey.TotalCookiesCleared, Convert.ToString(totalCookieCleared));
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(ConfigKey.CookieClearedToday, Convert.ToString(cookieClearedByDay));
                PrivacyCore.PrivacyCore.Instance?.ConfigHelper.UpdateValueByKey(ConfigKey.CookieClearedByWeek, Convert.ToString(cookieClearedByWeek));
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }

        /// <summary>
        /// Clear Selected browser data for chosen browser
        /// </summary>
        /// <param name="attributes"></param>
        /// <param name="browser"></param>
        /// <param name="issavemysetting"></param>
        /// <param name="settingsstatusentity"></param>
        /// <returns></returns>
        public int ClearSelectedContent(List<BrowserAttribute> attributes, Browsers browser, object settingsstatusentity, bool issavemysetting)
        {
            try
            {
                // Settings are saved first, so they are stored even when the browser is open and
                // nothing is cleared.
                SaveSettingsStatusToDB(settingsstatusentity, issavemysetting, browser);
                int countBefore = 0, countAfter = 0;

                // A browser outside the switch leaves both counts at 0, so the method returns 0.
                switch (browser)
                {
                    case Browsers.GoogleChrome:
                        // The counts before and after use the same counting methods as
                        // GetCookieCount, so whitelisted cookies are left out of both.
                        countBefore = GetGoogleChromeCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "chrome.exe");
                        countAfter = GetGoogleChromeCookieCount();
                        break;

                    case Browsers.MozillaFirefox:
                        countBefore = GetMozillaFirefoxCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "firefox.exe");
                        countAfter = GetMozillaFirefoxCookieCount();
                        break;

                    case Browsers.Opera:
                        countBefore = GetOperaCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "opera.exe");
                        countAfter = GetOperaCookieCount();
                        break;

                    case Browsers.InternetExplorer:
                        countBefore = GetIECookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "iexplore.exe");
                        countAfter = GetIECookieCount();
                        break;

                    case Browsers.MicrosoftEdge:
                        // Edge's before and after counts include the IE cookie folders, so cookie
                        // files removed there show up in Edge's result too.
                        countBefore = GetEdgeCookieCount();
                        ClearBrowserHistoryAndStoredData(attributes, "microsoftedge.exe");
                        countAfter = GetEdgeCookieCount();
                        break;
                }

                // The result is never negative. For example, 120 cookies before and 80 after gives
                // 40. If the count after clearing is equal or higher (say 120 before, 125 after),
                // nothing was cleared and 0 is returned.
                return countBefore - countAfter <= 0 ? 0 : countBefore - countAfter;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Clear selected browser data for all browsers
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public int ClearSelectedContentForAllBrowsers(List<BrowserAttribute> attributes)
        {
            try
            {
                // clearedCookies collects the before-minus-after difference for each browser that
                // was cleared.
                int clearedCookies = 0;
                int cookieCount = 0;
                int chromeCookieCount = GetGoogleChromeCookieCount();
                // A browser is cleared only when its cookie count is above 0. A browser with no
                // counted cookies keeps its history and cache, whatever attributes are selected.
                if (chromeCookieCount > 0)
                {
                    ClearBrowserHistoryAndStoredData(attributes, "chrome.exe");
                    cookieCount = GetGoogleChromeCookieCount();
                    // Differences are summed per browser without clamping. Example: Chrome 10 to 4
                    // and Firefox 5 to 7 give 6 + (-2) = 4.
                    clearedCookies += (chromeCookieCount - cookieCount);
                }

                int firefoxCookieCount = GetMozillaFirefoxCookieCount();
                if (firefoxCookieCount > 0)
                {
                    ClearBrowserHistoryAndStoredData(attributes, "firefox.exe");
                    cookieCount = GetMozillaFirefoxCookieCount();
                    clearedCookies += (firefoxCookieCount - cookieCount);
                }

                int operaCookieCount = GetOperaCookieCount();
                if (operaCookieCount > 0)
                {
                    ClearBrowserHistoryAndStoredData(attributes, "opera.exe");
                    cookieCount = GetOperaCookieCount();
                    clearedCookies += (operaCookieCount - cookieCount);
                }

                int ieCookieCount = GetIECookieCount();
                if (ieCookieCount > 0)
                {
                    ClearBrowserHistoryAndStoredData(attributes, "iexplore.exe");
                    cookieCount = GetIECookieCount();
                    clearedCookies += (ieCookieCount - cookieCount);
                }

                // Edge is counted after IE has been cleared, so IE files already deleted above no
                // longer appear in Edge's before count.
                int edgeCookieCount = GetEdgeCookieCount();
                if (edgeCookieCount > 0)
                {
                    ClearBrowserHistoryAndStoredData(attributes, "microsoftedge.exe");
                    cookieCount = GetEdgeCookieCount();
                    clearedCookies += (edgeCookieCount - cookieCount);
                }
                // Only the final sum is clamped at 0.
                if (clearedCookies >= 0)
                    return clearedCookies;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Clear cookies at scheduler level
        /// </summary>
        /// <param name="browserexe"></param>
        /// <returns></returns>
        public int ClearCookiesOnScheduler(string browserexe)
        {
            // clearCount stays 0 if anything throws before the subtraction.
            int clearCount = 0;

            try
            {
                // Any name other than chrome.exe, firefox.exe, iexplore.exe or opera.exe is
                // counted as Edge.
                int cookiecount = browserexe == "chrome.exe" ? GetGoogleChromeCookieCount() : (browserexe == "firefox.exe" ? GetMozillaFirefoxCookieCount() :
                                (browserexe == "iexplore.exe" ? GetIECookieCount() : (browserexe == "opera.exe" ? GetOperaCookieCount() : GetEdgeCookieCount())));
                int cookievalafterclear = 0;

                // HTTPCookies and Autocomplete are not in this list, so this call never clears
                // cookie databases or the cookie folders that the HTTPCookies branches empty.
                List<BrowserAttribute> attributes = new List<BrowserAttribute>();
                attributes.Add(BrowserAttribute.AddressBarHistory);
                attributes.Add(BrowserAttribute.BrowserCache);
                attributes.Add(BrowserAttribute.FlashCookies);
                attributes.Add(BrowserAttribute.MicrosoftSilverlight);
                attributes.Add(BrowserAttribute.TemporaryInternetFiles);
                attributes.Add(BrowserAttribute.WebsiteHistory);

                // The boolean result is ignored. A running browser still leads to a
                // before-and-after comparison, which then finds no change.
                ClearBrowserHistoryAndStoredData(attributes, browserexe);
                // The same name-to-counter choice as above is used, so before and after come from
                // the same method.
                cookievalafterclear = browserexe == "chrome.exe" ? GetGoogleChromeCookieCount() : (browserexe == "firefox.exe" ? GetMozillaFirefoxCookieCount() :
                                (browserexe == "iexplore.exe" ? GetIECookieCount() : (browserexe == "opera.exe" ? GetOperaCookieCount() : GetEdgeCookieCount())));

                // The difference is clamped at 0. Example: 12 before and 9 after adds 3, while 12
                // before and 14 after adds 0.
                clearCount += (cookiecount - cookievalafterclear <= 0 ? 0 : cookiecount - cookievalafterclear);
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }

            return clearCount;
        }
    }
}

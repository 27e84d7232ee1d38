/*
 * Finds the default browser profile folder by reading profiles.ini through the Win32
 * GetPrivateProfileString API. ReadFirefoxProfile first stores the ini location in ffProfile. It
 * then lists the sections with GetSectionNames, lists the keys of each relevant section with
 * GetEntryNames and reads single values with GetEntryValue. All three readers use whatever file
 * ffProfile names at call time, so it must be set before they are called. Each reader retries with
 * a doubled buffer until the API result shows nothing was cut off, and each logs exceptions and
 * returns null or an empty string instead of throwing.
 */
using PrivacyCore;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace PrivacySDK.Helper
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and an AutoDual class interface, so COM clients can reach
    /// its public members, including the ffProfile field, through both early and late binding.
    /// </summary>
    [Guid("4855F1B7-E5B4-45B6-A4ED-8A16FA750EAB")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class FirefoxHelper
    {
        /// <summary>
        /// Three declarations bind the same kernel32 export. With no CharSet given they use ANSI
        /// marshalling, which is why results are decoded as ASCII bytes. The int overloads let 0 be
        /// passed in place of the section or key name, which asks the API to list names instead of
        /// reading one value.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string Section, string Key, string Value, StringBuilder Result, int Size, string FileName);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string Section, int Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(int Section, string Key, string Value, [MarshalAs(UnmanagedType.LPArray)] byte[] Result, int Size, string FileName);

        /// <summary>
        /// Full path of the ini file that every reader below works on. ReadFirefoxProfile
        /// overwrites it, and a caller using the readers directly must set it first.
        /// </summary>
        public string ffProfile;

        public string[] GetSectionNames()
        {
            try
            {
                // The API never reports the size it needs: when the list does not fit, it
                // truncates and returns bufferSize minus 2. Any result below that means the whole
                // list arrived, and a result at that limit doubles the buffer (500, 1000, 2000
                // ...).
                int bufferSize = 500;
                byte[] bytes;
                int bytesReturned;
                while (true)
                {
                    bytes = new byte[bufferSize];
                    // With 0 as the section argument the API copies every section name, each ended
                    // by a NUL, with one more NUL after the last.
                    bytesReturned = GetPrivateProfileString(0, "", "", bytes, bufferSize, ffProfile);
                    if (bytesReturned < (bufferSize - 2))
                    {
                        // The count covers the names and their separators but not the final NUL,
                        // so dropping one more byte removes the separator after the last name
                        // before splitting. For sections General and Profile0 the count is 17, and
                        // the 16 decoded bytes split into exactly those two names. A count of 0
                        // leaves an empty string, which splits into one empty element.
                        string[] result = System.Text.Encoding.ASCII.GetString(bytes, 0, bytesReturned - (bytesReturned > 0 ? 1 : 0)).Split(Convert.ToChar(0));
                        return result;
                    }
                    bufferSize *= 2;
                }
            }
            catch (Exception ex)
            {
                // Failure is logged and reported as null, which ReadFirefoxProfile checks before
                // using the list.
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return null;
            }
        }

        public string[] GetEntryNames(string section)
        {
            try
            {
                int bufferSize = 500;
                byte[] bytes;
                int bytesReturned;
                while (true)
                {
                    bytes = new byte[bufferSize];
                    // Passing 0 as the key lists every key name of the given section in the same
                    // NUL-separated form, decoded and split as in GetSectionNames.
                    bytesReturned = GetPrivateProfileString(section, 0, "", bytes, bufferSize, ffProfile);
                    if (bytesReturned < (bufferSize - 2))
                    {
                        string[] result = System.Text.Encoding.ASCII.GetString(bytes, 0, bytesReturned - (bytesReturned > 0 ? 1 : 0)).Split(Convert.ToChar(0));
                        return result;
                    }
                    bufferSize *= 2;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return null;
            }
        }

        public object GetEntryValue(string section, string entry)
        {
            try
            {
                int bufferSize = 250;
                StringBuilder returnString;
                while (true)
                {
                    returnString = new StringBuilder(bufferSize);
                    // For a single value the API returns the characters copied without the
                    // terminator and reports a cut-off value as bufferSize minus 1, so the loop
                    // doubles from 250 until the result falls below that limit.
                    if (GetPrivateProfileString(section, entry, "", returnString, bufferSize, ffProfile) < bufferSize - 1)
                    {
                        // A missing key yields the empty default passed above rather than null.
                        return returnString.ToString();
                    }
                    bufferSize *= 2;
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                // On failure the empty string is returned, so the caller cannot tell it apart from
                // a missing key.
                return "";
            }
        }

        /// <summary>
        /// Points ffProfile at profiles.ini under the current user's roaming application-data
        /// folder. Returns the stored Path of the default profile, or an empty string when none is
        /// found or anything throws.
        /// </summary>
        public string ReadFirefoxProfile()
        {
            try
            {
                string ffPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                ffProfile = Path.Combine(ffPath, "Mozilla\\firefox\\profiles.ini");

                string[] ffPaths = null;
                string ffPathDef = string.Empty;
                string[] entries = null;

                string[] sections = GetSectionNames();
                if (sections != null)
                {
                    // Files with more than two sections are searched by section kind; smaller
                    // files fall through to the loop that takes any profile's Path. Values are
                    // returned as stored, without joining them to the ini file's folder.
                    if (sections.Count() > 2)
                    {
                        ffPaths = new string[sections.Count()];
                        int i = 0;
                        foreach (string sect in sections)
                        {
                            // Section names are matched by substring, so a name containing both
                            // words is treated as an install section. The first install section
                            // with a Default key ends the search at once, so its value wins over
                            // any profile section read earlier.
                            if (sect.Contains("Install"))
                            {
                                entries = GetEntryNames(sect);
                                if (entries != null && entries.Contains("Default"))
                                {
                                    foreach (string entry in entries)
                                    {
                                        if (entry == "Default")
                                        {
                                            ffPathDef = Convert.ToString(GetEntryValue(sect, entry));
                                            return ffPathDef;

                                        }
                                    }
                                }
                            }
                            else if (sect.Contains("Profile"))
                            {
                                // A profile section counts as the default when it has a Default
                                // key at all, whatever its value. Its Path replaces ffPathDef, so
                                // with several such sections the last one read wins unless an
                                // install section follows.
                                string[] entry = GetEntryNames(sect);

                                if (entry != null && entry.Contains("Default"))
                                {
                                    foreach (string en in entry)
                                    {
                                        if (en == "Path")
                                        {
                                            ffPathDef = Convert.ToString(GetEntryValue(sect, en));
                                        }
                                    }
                                }
                                else if (entry != null)
                                {
                                    foreach (string en in entry)
                                    {
                                        if (en == "Path")
                                        {
                                            ffPaths[i] = Convert.ToString(GetEntryValue(sect, en));
                                        }
                                    }
                                }
                            }
                            i++;
                        }
                    }
                    else
                    {
                        // With two sections or fewer, each section whose name contains Profile
                        // overwrites ffPathDef with its Path, so the last one in the file is
                        // returned whether or not it is marked Default.
                        foreach (string sect in sections)
                        {
                            if (sect.Contains("Profile"))
                            {
                                if (GetEntryNames(sect) != null)
                                {
                                    foreach (string entry in GetEntryNames(sect))
                                    {
                                        if (entry == "Path")
                                        {
                                            ffPathDef = Convert.ToString(GetEntryValue(sect, entry));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when no install section supplied a Default value; an empty result means
                // no matching Path was found.
                return ffPathDef;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return string.Empty;
            }
        }
    }
}

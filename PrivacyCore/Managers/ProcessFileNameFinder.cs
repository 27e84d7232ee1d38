using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PrivacyCore.Managers
{
    public class ProcessFileNameFinder
    {
        /// <summary>
        /// The executable file name (such as "chrome.exe") of every running process whose main
        /// module can be read.
        /// </summary>
        public List<string> GetAllRunningProcessFilePaths()
        {
            var files = new List<string>();
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    files.Add(Path.GetFileName(process.MainModule.FileName));
                }
                catch (System.Exception)
                {
                    // Processes of other users or that ended meanwhile have no readable module.
                }
                finally
                {
                    process.Dispose();
                }
            }
            return files;
        }
    }
}

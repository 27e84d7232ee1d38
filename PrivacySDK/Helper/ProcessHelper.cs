/*
 * Manages a filter helper process and the app's start-at-boot setting for COM callers. StartFilter
 * finds the filter executable through registry values that depend on the current product and
 * launches it hidden. It remembers the process id in a static field shared by all instances, so
 * later calls can check whether the filter still runs and relaunch it if not. StopFilter asks the
 * filter to close by setting a named event. ExecuteAppStartAtSystemBootSettingFunctionality
 * switches boot start on or off, through a Run registry value on Windows XP or Vista and through a
 * scheduled task otherwise. Failures are logged and reported as false or ignored.
 */
using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models.Enum;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PrivacySDK.Helper
{
    [Guid("4818E701-30BD-4199-9931-10E5EF98C28D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ProcessHelper
    {
        /// <summary>
        /// Id of the filter started by this process, shared by all instances. 0 means none has been
        /// started yet. StopFilter never clears it, so after a stop StartFilter goes through the
        /// running-check branch.
        /// </summary>
        private static int FilterProcessID { get; set; }

        /// <summary>
        /// Read once when the type is first used, so PrivacyCore.Instance must already be usable
        /// then. It lets the running check accept a filter process that was launched elsewhere.
        /// </summary>
        private static string FilterProcessName = PrivacyCore.PrivacyCore.Instance.GetNetFilterAppName();

        /// <summary>
        /// This Used To Start NetFilter
        /// </summary>
        public bool StartFilter()
        {
            try
            {
                // For the product tested here the executable sits in a fixed subfolder of the
                // per-user install location. Every other product stores the full path in a
                // machine-wide value named after the app plus Filter.
                string filterLocationPath = PrivacyCore.PrivacyCore.Instance.Product == Products.AVGO
                    ? PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("InstallLocation").String().Trim('"') + "\\NetFilter\\PrivacyGuardianFilter.exe"
                    : PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue(PrivacyCore.PrivacyCore.Instance.GetAppName() + "Filter").String();

                if (FilterProcessID == 0) // When Process Is not Availble
                {
                    // Stored registry paths may be wrapped in quotes, which File.Exists would not
                    // accept, so the quotes are stripped first.
                    filterLocationPath = string.IsNullOrEmpty(filterLocationPath) ? string.Empty : filterLocationPath.Trim('"');
                    if (!string.IsNullOrEmpty(filterLocationPath))
                    {
                        if (Path.IsPathRooted(filterLocationPath) && File.Exists(filterLocationPath))
                        {
                            // Disposing the Process object only releases this side's handle, and
                            // the filter keeps running. Its id is saved first so later calls can
                            // find it.
                            using (Process filter = Process.Start(new ProcessStartInfo()
                            {
                                CreateNoWindow = true,
                                UseShellExecute = false,
                                WindowStyle = ProcessWindowStyle.Hidden,
                                Arguments = "--pn=" + PrivacyCore.PrivacyCore.Instance.Product.String() + " --test=false",
                                FileName = filterLocationPath
                            }))
                                FilterProcessID = filter.Id;
                            // Pauses half a second after the launch before returning true; nothing
                            // here checks that the filter is ready.
                            Thread.Sleep(500);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else // When Process Is Availble
                {
                    bool isProcessAvailable = false;
                    try
                    {
                        // The filter counts as running when any process has the saved id or the
                        // configured name. If listing processes throws, the error is swallowed and
                        // the filter is treated as stopped, which starts another copy.
                        Process[] netFilterProcess = Process.GetProcesses();

                        if (netFilterProcess.Any(pr => pr.Id == FilterProcessID) || netFilterProcess.Any(pr => pr.ProcessName == FilterProcessName))
                        {
                            isProcessAvailable = true;
                        }
                    }
                    catch (Exception) { }

                    if (!isProcessAvailable)
                    {
                        // If this start throws, the outer catch logs the error and the method
                        // returns false.
                        using (Process filter = Process.Start(new ProcessStartInfo()
                        {
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            Arguments = "--pn=" + PrivacyCore.PrivacyCore.Instance.Product.String() + " --test=false",
                            FileName = filterLocationPath
                        }))
                            FilterProcessID = filter.Id;
                        Thread.Sleep(500);
                    }
                }

                // True means the filter was launched or found running; it does not confirm that a
                // launched filter stayed up.
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// This Used To Stop NetFilter
        /// </summary>
        public bool StopFilter()
        {
            try
            {
                string filterLocationPath = PrivacyCore.PrivacyCore.Instance.Product == Products.AVGO
                    ? PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue("InstallLocation").String().Trim('"') + "\\NetFilter\\PrivacyGuardianFilter.exe"
                    : PrivacyCore.PrivacyCore.Instance.RegistryHelper.GetHKLMKeyValue(PrivacyCore.PrivacyCore.Instance.GetAppName() + "Filter").String();
                filterLocationPath = string.IsNullOrEmpty(filterLocationPath) ? string.Empty : filterLocationPath.Trim('"');

                // Stopping requires the resolved executable to exist on disk, as starting does.
                // Otherwise no signal is sent and the result is false.
                if (!string.IsNullOrEmpty(filterLocationPath) && Path.IsPathRooted(filterLocationPath) && File.Exists(filterLocationPath))
                {
                    // Stopping is a signal, not a kill: the filter waits on this named event and
                    // closes itself once it is set. The event is created here if it does not exist
                    // yet and closed again once set, and the call returns true without waiting for
                    // the exit.
                    using (EventWaitHandle closeEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PrivacyCore.PrivacyCore.Instance.GetEventWaitForNFClose()))
                        closeEvent.Set();
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                PrivacyCore.PrivacyCore.Instance.LogHelper.Logger.Error(ex);
                return false;
            }
        }

        public void ExecuteAppStartAtSystemBootSettingFunctionality(bool isTrue)
        {
            try
            {
                string machineConfiguration = string.Empty;
                // The machine description is read only for this product. For every other product
                // it stays empty, both IndexOf checks return -1, and the scheduled-task branch
                // runs.
                if (PrivacyCore.PrivacyCore.Instance.Product == Products.AVGIS)
                {
                    machineConfiguration = PrivacyCore.PrivacyCore.Instance?.CommonHelper.GetMachineConfiguration();
                }

                if (machineConfiguration.IndexOf("Windows XP", StringComparison.InvariantCultureIgnoreCase) > -1 || machineConfiguration.IndexOf("Vista", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    // On Windows XP or Vista the Run key is used. The 32-bit view under
                    // Wow6432Node is preferred, with a fallback to the native key when that subkey
                    // does not exist, and both are opened for writing under HKLM.
                    Microsoft.Win32.RegistryKey runKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                    if (runKey == null)
                    {
                        runKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    }
                    // Enabling stores a quoted path to a shortcut in the install folder. Disabling
                    // writes a single space instead of deleting the value.
                    runKey.SetValue("CalriVo", isTrue ? "\"" + PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String().Trim('"') + "\\CalriVoStart.lnk\"" : " ");
                    runKey.Close();
                }
                else
                {
                    string installLocation = PrivacyCore.PrivacyCore.Instance.Product == Products.AVGO ?
                        PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("InstallLocation").String() :
                        PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").String();

                    // Enabling imports the task definition from an XML file in the install folder,
                    // and disabling deletes the task by the same name; /f overwrites an existing
                    // task or skips the confirmation. For an app folder A and start file B, the
                    // task is \Microsoft\Windows\A\B, created from the install folder's B.xml.
                    string schtaskString = isTrue ?
                        "/K schtasks /create /xml \"" + installLocation.Replace("\"", "") + "\\" + PrivacyCore.PrivacyCore.Instance?.GetFileNameForSystemStart() + ".xml\" /TN \\Microsoft\\Windows\\" + PrivacyCore.PrivacyCore.Instance?.GetAppFolderName() + @"\" + PrivacyCore.PrivacyCore.Instance?.GetFileNameForSystemStart() + " /f" :
                        "/C schtasks /delete /TN \\Microsoft\\Windows\\" + PrivacyCore.PrivacyCore.Instance?.GetAppFolderName() + @"\" + PrivacyCore.PrivacyCore.Instance?.GetFileNameForSystemStart() + " /f";

                    Process process = new Process();

                    // The runas verb takes effect only when the start goes through the shell,
                    // where it requests elevation for cmd.exe and its schtasks child.
                    process.StartInfo = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = "cmd.exe",
                        Verb = "runas",
                        Arguments = schtaskString,
                    };
                    process.Start();
                    // /C makes cmd exit after the delete, so waiting is safe. /K keeps cmd open
                    // after the create, so that process is killed after half a second instead,
                    // which relies on schtasks having finished by then.
                    if (!isTrue)
                    {
                        process.WaitForExit();
                        process.Close();
                    }
                    else
                    {
                        Thread.Sleep(500);
                        process.Kill();
                        process.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers get no sign that the boot setting was left
                // unchanged.
                PrivacyCore.PrivacyCore.Instance?.LogHelper?.Logger?.Error(ex);
            }
        }
    }
}

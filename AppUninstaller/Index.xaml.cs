/*
 * Runs a three-tab uninstall window: tab 0 collects optional feedback, tab 1 confirms the
 * uninstall, and tab 2 shows removal progress. The window is its own binding source, so the
 * progress bar, status text, error hint, tab enabling and remaining-character counter are all
 * driven by the properties below through PropertyChanged. The constructor estimates how many steps
 * removal will take, and that total is the progress denominator. OnUninstall starts RemoveFiles on
 * a BackgroundWorker, which adds to a step counter and publishes it as CurrentProgressCount
 * through getProgressPercentage. When progress reaches 100 the application shuts down with exit
 * code 0; a failure or a cancel exits with 1.
 */
using AppUninstaller.Helper;
using PrivacyCore;
using PrivacyCore.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace AppUninstaller
{
    /// <summary>
    /// Interaction logic for Index.xaml
    /// </summary>
    public partial class Index : Window, INotifyPropertyChanged
    {
        #region Private members

        /// <summary>
        /// Step budget for the install folder: the folder size figure minus the number of kept
        /// entries in InstallDirFiles. It is set in the constructor and later tops up the counter
        /// when fewer files are deleted than estimated.
        /// </summary>
        private int InstallFolderSize = 0;
        /// <summary>
        /// Step budget for the local app data folder. It is set in the constructor and used the
        /// same way as InstallFolderSize.
        /// </summary>
        private int TempFolderSize = 0;
        /// <summary>
        /// Progress denominator: both folder budgets plus 20 fixed steps. It stays 0 if the
        /// constructor fails before it is assigned.
        /// </summary>
        private int TotalFileSize { get; set; }
        /// <summary>
        /// Install location read from HKLM with quote characters stripped. The null-conditional
        /// chain gives null when the core instance or its registry helper is null. Field
        /// initializers run before the constructor body, so an exception here is not caught by the
        /// constructor's try.
        /// </summary>
        string InstallDir = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation").ToString().Replace("\"", "");
        string LocalAppDir = PrivacyCore.PrivacyCore.Instance?.GetLocalAppProductFolderPath();
        /// <summary>
        /// Localized prefix that is put in front of every status line RemoveFiles writes while it
        /// deletes things.
        /// </summary>
        string Removing = Convert.ToString(App.languageDictionary["Removing"]);
        /// <summary>
        /// Keys still accepted in the feedback box once it holds 2000 characters: editing,
        /// navigation and modifier keys, plus V and C so that paste and copy shortcuts can reach
        /// RichTextBox_PreviewKeyDown's second check.
        /// </summary>
        Key[] allowedKeys = new Key[] { Key.Back, Key.Delete, Key.Tab, Key.Prior, Key.Next,
                Key.Left, Key.Right, Key.Up, Key.Down, Key.Insert, Key.Delete, Key.LeftShift,
                Key.RightShift, Key.LeftCtrl, Key.RightCtrl, Key.LeftAlt, Key.RightAlt, Key.Home,
                Key.End, Key.V,Key.C};

        /// <summary>
        /// Analytics screen name for the current tab. The SelectedTabIndex setter sets it, and
        /// every event callout here sends it.
        /// </summary>
        private string screenName;
        /// <summary>
        /// Name fragments that protect files from deletion in the install folder. RemoveFiles skips
        /// any path that contains one of them, and the constructor subtracts their count (6) from
        /// the install folder budget.
        /// </summary>
        string[] InstallDirFiles = new string[6] { "AppUninstaller", "PrivacyAppHelper", "Newtonsoft.Json", "NLog", "PrivacyCore", "System.Data.SQLite" };
        #endregion

        #region Dependency Properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so that XAML bindings to this window refresh. Every property
        /// setter below calls it after storing its value.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Visibility showError = Visibility.Hidden;
        public Visibility ShowError
        {
            get => showError;
            set
            {
                showError = value;
                OnPropertyChanged(nameof(ShowError));
            }
        }

        private double currentProgressCount;
        public double CurrentProgressCount
        {
            get { return currentProgressCount; }
            set
            {
                currentProgressCount = value;
                OnPropertyChanged(nameof(CurrentProgressCount));
            }
        }

        /// <summary>
        /// Current status line shown during removal.
        /// </summary>
        private string fileDeleting;
        public string FileDeleting
        {
            get { return fileDeleting; }
            set
            {
                // Each status line is also appended to App.message, so the log records every step
                // the user was shown.
                App.message = App.message + Environment.NewLine + value;
                fileDeleting = value;
                OnPropertyChanged(nameof(FileDeleting));
            }
        }

        /// <summary>
        /// Active tab. Setting it reports a screen view for the new tab before storing the value.
        /// </summary>
        private int selectedTabIndex;
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                // The screen name depends on both the index and isSkipped, so callers must set
                // IsSkipped before changing the tab. For example, a skip sets IsSkipped = true and
                // then index 1, which gives the skipped-confirm screen name. An index outside 0 to
                // 2 reports an empty screen name.
                screenName = string.Empty;
                if (value == 0)
                    screenName = Helper.Helper.uninstaller006;
                else if (value == 1 && !isSkipped)
                    screenName = Helper.Helper.uninstaller007;
                else if (value == 1 && isSkipped)
                    screenName = Helper.Helper.uninstaller009;
                else if (value == 2)
                    screenName = Helper.Helper.uninstaller008;

                PrivacyCore.PrivacyCore.Instance?.GAHelper?.ScreenviewCallout(screenName,
                                                   new Dictionary<string, string>(),
                                                   Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        private bool feedbackTabEnabled = false;
        public bool FeedbackTabEnabled
        {
            get => feedbackTabEnabled;
            set
            {
                feedbackTabEnabled = value;
                OnPropertyChanged(nameof(FeedbackTabEnabled));
            }
        }

        private bool uninstallTabEnabled = false;
        public bool UninstallTabEnabled
        {
            get => uninstallTabEnabled;
            set
            {
                uninstallTabEnabled = value;
                OnPropertyChanged(nameof(UninstallTabEnabled));
            }
        }

        private bool isSkipped;
        public bool IsSkipped
        {
            get { return isSkipped; }
            set
            {
                isSkipped = value;
                OnPropertyChanged(nameof(IsSkipped));
            }
        }

        private bool closeVisible = true;
        public bool CloseVisible
        {
            get => closeVisible;
            set
            {
                closeVisible = value;
                OnPropertyChanged(nameof(CloseVisible));
            }
        }

        /// <summary>
        /// Counter text shown under the feedback box. It starts at the 2000-character limit and is
        /// recomputed in RichTextBox_KeyUp.
        /// </summary>
        private string remainingCharacters = "2000";
        public string RemainingCharacters
        {
            get => remainingCharacters;
            set
            {
                remainingCharacters = value;
                OnPropertyChanged(nameof(RemainingCharacters));
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each getter builds a new RelayCommand that wraps one private handler, so a binding gets
        /// a fresh command every time it reads the property.
        /// </summary>
        public RelayCommand MinimizeCommand
        {
            get
            {
                return new RelayCommand(() => MinimizeAction());
            }
        }

        public RelayCommand<string> SubmitCommand
        {
            get
            {
                return new RelayCommand<string>((param) => OnSubmit(param));
            }
        }

        public RelayCommand BackButtonCommand
        {
            get
            {
                return new RelayCommand(() => BackButtonAction());
            }
        }

        public RelayCommand UnInstallCommand
        {
            get
            {
                return new RelayCommand(() => OnUninstall());
            }
        }

        public RelayCommand ContactUsCommand
        {
            get
            {
                return new RelayCommand(() => OnContactUS());
            }
        }
        #endregion

        /// <summary>
        /// Sets up bindings and the first screen, then sizes the progress budget for RemoveFiles.
        /// </summary>
        public Index()
        {
            try
            {
                // DataContext is set before InitializeComponent so that bindings created from the
                // XAML already resolve against this window.
                this.DataContext = this;
                InitializeComponent();
                // Assigning through the property reports the first screen view and sets screenName
                // before any button handler can use it.
                SelectedTabIndex = 0;

                // Second argument true is passed for the install folder; the six kept entries are
                // subtracted because RemoveFiles never deletes them.
                InstallFolderSize = PrivacyCore.PrivacyCore.Instance.GetFolderTotalSize(InstallDir, true) - InstallDirFiles.Length;

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("InstallFolderSize - {0}", InstallFolderSize);

                TempFolderSize = TempFolderSize + PrivacyCore.PrivacyCore.Instance.GetFolderTotalSize(LocalAppDir, true);

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("TempFolderSize - {0}", TempFolderSize);

                // The 20 fixed steps are the non-file steps RemoveFiles counts. Example: an
                // install budget of 10 and a temp budget of 5 give 35, so each step is about 2.86
                // percent.
                TotalFileSize = InstallFolderSize + TempFolderSize + 20;

                // Puts the localized placeholder into the feedback box. OnSubmit and the focus
                // handlers compare the trimmed text against this same string.
                new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text = Convert.ToString(App.languageDictionary["YourFeedback"]);
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex,"Index - CTOR");
            }
        }

        #region Private methods

        /// <summary>
        /// Handles the feedback-tab buttons. "feedback" sends the box text and "skip" goes straight
        /// on. Both end on tab 1, and any exception also lands there as a skip.
        /// </summary>
        private void OnSubmit(string param)
        {
            try
            {
                // The parameter is normalised, so " Feedback " matches, and null or whitespace
                // becomes empty, which matches neither branch.
                param = string.IsNullOrWhiteSpace(param) ? string.Empty : param.ToLower().Trim();

                if (param == "feedback")
                {
                    string str = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text;
                    // Submission is refused when the box is empty or still holds the placeholder.
                    // Trimming drops surrounding whitespace and line breaks before the comparison.
                    if (!string.IsNullOrWhiteSpace(str) && str.Trim() != Convert.ToString(App.languageDictionary["YourFeedback"]))
                    {
                        // remove special characters
                        str = str.Trim().Replace("<", "").Replace(">", "");

                        // The send button is disabled before the send call, so a slow send cannot
                        // be started twice from this tab.
                        FeedbackTabEnabled = true;
                        btnSendFeedback.IsEnabled = false;

                        Helper.Helper.SendFeedback(str);

                        PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                                    Helper.Helper.Screen,
                                                                    Helper.Helper.GeneralClick,
                                                                    screenName + "__uninstaller send feedback",
                                                                    string.Empty,
                                                                    new Dictionary<string, string>(),
                                                                     Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));

                        // IsSkipped is cleared before the tab change so that the setter reports
                        // the feedback-sent version of the confirm screen.
                        IsSkipped = false;
                        SelectedTabIndex = 1;
                    }
                    else
                        ShowError = Visibility.Visible;
                }
                else if (param == "skip")
                {
                    PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                       Helper.Helper.Screen,
                                                       Helper.Helper.GeneralClick,
                                                       screenName + "__uninstaller skip to uninstall",
                                                       string.Empty,
                                                       new Dictionary<string, string>(),
                                                        Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                    IsSkipped = true;
                    SelectedTabIndex = 1;
                    FeedbackTabEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // On failure the user is still moved to the confirm tab as if feedback were
                // skipped, so the uninstall can go on.
                IsSkipped = true;
                SelectedTabIndex = 1;
                FeedbackTabEnabled = true;
                App.UpdateMessageFromException(ex, "OnSubmit");
            }
        }

        /// <summary>
        /// Opens the localized support page in a browser. The launch and its analytics run in a
        /// thread-pool task so the UI thread is not held up.
        /// </summary>
        private void OnContactUS()
        {
            try
            {
                string NavigateUri = "http" + "://vendor.example/" + Convert.ToString(App.languageDictionary["LanguageCode"]) + "/support/contact";
                Task.Factory.StartNew(() =>
                {
                    // An exception thrown inside the task would not reach the outer catch, so the
                    // task logs its own.
                    try
                    {
                        BrowserHelper.LaunchBrowserForSearch(NavigateUri);

                        PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                       Helper.Helper.Screen,
                                                       Helper.Helper.GeneralClick,
                                                       screenName + "__contact support",
                                                       string.Empty,
                                                       new Dictionary<string, string>(),
                                                        Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                    }
                    catch (Exception ex)
                    { App.UpdateMessageFromException(ex,"OnContactUS"); }
                });
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex,"OnContactUS"); }
        }

        /// <summary>
        /// Records the minimize event with the current screen name, then minimizes the window.
        /// </summary>
        private void MinimizeAction()
        {
            try
            {
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                           Helper.Helper.System,
                                                           Helper.Helper.Minimize,
                                                           screenName + "__minimize",
                                                           string.Empty,
                                                           new Dictionary<string, string>(),
                                                            Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                WindowState = WindowState.Minimized;
            }
            catch (Exception ex)
            {
                App.UpdateMessageFromException(ex,"MinimizeAction");
            }
        }

        /// <summary>
        /// Moves back one tab. On tab 0 it does nothing and sends no event. The event is sent with
        /// the screen being left, before the setter changes screenName.
        /// </summary>
        private void BackButtonAction()
        {
            try
            {
                if (SelectedTabIndex != 0)
                {
                    PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                               Helper.Helper.Screen,
                                                               Helper.Helper.GeneralClick,
                                                               screenName + "__back button",
                                                               string.Empty,
                                                               new Dictionary<string, string>(),
                                                                Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                    SelectedTabIndex -= 1;
                }
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex,"BackButtonAction"); }
        }

        /// <summary>
        /// Starts the removal. It reports the click, hides the close control, switches to tab 2 and
        /// enables it, then runs RemoveFiles on a BackgroundWorker thread.
        /// </summary>
        private void OnUninstall()
        {
            try
            {
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                              Helper.Helper.Screen,
                                                              Helper.Helper.GeneralClick,
                                                              screenName + "__uninstall",
                                                              string.Empty,
                                                              new Dictionary<string, string>(),
                                                               Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                CloseVisible = false;
                SelectedTabIndex = 2;
                UninstallTabEnabled = true;

                // Progress reaches the UI through CurrentProgressCount bindings, not through
                // BackgroundWorker progress events.
                var worker = new BackgroundWorker() { WorkerReportsProgress = true };
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex,"OnUninstall"); }
        }

        /// <summary>
        /// Runs on the worker thread. Any exception RemoveFiles lets through is logged here.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                RemoveFiles();
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex,"worker_DoWork"); }
        }

        /// <summary>
        /// Does the uninstall in a fixed order on the worker thread: instance check, stopping the
        /// filter process, uninstall callouts, driver removal, certificate and scheduled-task
        /// removal, install and local files, the HKLM key, then shortcuts. Each step adds to count,
        /// and count is turned into a percentage against TotalFileSize.
        /// </summary>
        private void RemoveFiles()
        {
            int count = 0;
            CurrentProgressCount = 0;
            // Helper executable in the install folder. The instance check and the driver removal
            // both run it, and both only when the file exists.
            string exePath = InstallDir + "\\" + "PrivacyAppHelper.exe";

            try
            {
                FileDeleting = Convert.ToString(App.languageDictionary["CheckEllaLioAlreadyRunning"]).Replace("#AppName", PrivacyCore.PrivacyCore.Instance?.GetProductName());
 
                try
                {
                    if (File.Exists(exePath))
                    PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(exePath, "", "", "--op=checkappinstance --an=" + App._product);
                }
                catch (Exception ex)
                {
                 App.UpdateMessageFromException(ex,"RemoveFiles");
                }
				finally
				{
					// This runs in finally, so the 5 steps and the 4 seconds of pauses happen even
					// when the check throws or the helper is missing.
					count = count + 2;
                    CurrentProgressCount = getProgressPercentage(count);
                    Thread.Sleep(2500);
                    count = count + 3;
                    CurrentProgressCount = getProgressPercentage(count);
                    FileDeleting = Convert.ToString(App.languageDictionary["AppClosed"])?.Replace("#AppName", PrivacyCore.PrivacyCore.Instance?.GetProductName());
                    Thread.Sleep(1500);
				}

                try
                {
                    // Only the file name of the filter path (quotes removed) is used, as the image
                    // name for taskkill. /f forces the kill and /t also ends the process's child
                    // tree.
                    string srvName = Path.GetFileName(PrivacyCore.PrivacyCore.Instance?.GetFilterPath().Replace("\"",""));
                    PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile("cmd.exe", "", "", "/C taskkill /f /im " + srvName + " /t");
                    Thread.Sleep(2000);
                }
                catch(Exception ex)
                { App.UpdateMessageFromException(ex, "StopNetFilter");  }

                // Logs the running count and percentage. The same SCORE CHECK line is repeated
                // after each stage so that the log shows how the counter moved.
                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                // Submit API call
                try
                { Helper.Helper.SubmitPixelUrl("uninstall"); }
                catch (Exception ex)
                { App.UpdateMessageFromException(ex,"RemoveFiles"); }

                try
                {
                    try { Helper.Helper.InstallEllaLioAPICallout_V2("uninstall");         }
                    catch (Exception ex) { App.UpdateMessageFromException(ex, "RemoveFiles"); }
                }
                finally
                {
                    // Each uninstall callout step counts once in finally, whether the callout
                    // succeeded or not.
                    count = count + 1;
                    CurrentProgressCount = getProgressPercentage(count);
                }

                try
                {
                    try
                    {
                        PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout("Welcome",
                                                                     "System",
                                                                     "uninstall",
                                                                     Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("app_version")),
                                                                     string.Empty,
                                                                     new Dictionary<string, string>(),
                                                                      Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
                    }
                    catch (Exception ex)
                    { App.UpdateMessageFromException(ex, "RemoveFiles"); }
                }
                finally
                {
                    count = count + 1;
                    CurrentProgressCount = getProgressPercentage(count);
                }

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                Thread.Sleep(100);
                // The driver removal is skipped when the helper is missing, but its 9 steps are
                // still counted below so the total can still reach 100.
                if (File.Exists(exePath))
                {
                    PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(exePath, "", "", "--op=uninstalldriver --an=" + App._product);
                    FileDeleting = Removing + ": VPN Driver, NetFilter, Chromenativebat, Operanativebat, Firefoxnativebat";
                }
                count = count + 9;
                CurrentProgressCount = getProgressPercentage(count);

                Thread.Sleep(500);

                Thread.Sleep(100);
                // Removes the product's certificate from the machine's root store. This call and
                // the next are not wrapped in their own try, so an exception from them goes to the
                // outer catch and ends the program with exit code 1.
                PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile("certutil.exe", "", "", "-delstore root \"EllaLio 2\"");

                FileDeleting = Removing + " certutil.exe -delstore root " + "EllaLio 2";
                count = count + 1;
                CurrentProgressCount = getProgressPercentage(count);

                Thread.Sleep(100);
                // Deletes the product's scheduled task; /f skips the confirmation prompt.
                PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile("cmd.exe", "", "", "/C schtasks /delete /TN \\Microsoft\\Windows\\EllaLio\\EllaLioStart /f");

                FileDeleting = Removing + " schtasks /delete /TN \\Microsoft\\Windows\\EllaLio\\EllaLioStart /f";
                count = count + 1;
                CurrentProgressCount = getProgressPercentage(count);
                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                // Counts install files actually deleted, for the top-up check after the loop.
                long countedFiles = 0;
                if (Directory.Exists(InstallDir))
                {
                    IEnumerable<string> allFiles = System.IO.Directory.EnumerateFiles(InstallDir, "*", System.IO.SearchOption.AllDirectories);
                    foreach (string item in allFiles)
                    {
                        try
                        {
                            // The 50 ms pause per file spaces out the status and progress updates.
                            Thread.Sleep(50);

                            // The match is a substring test on the whole path, so a folder whose
                            // path contains one of the kept names protects every file under it.
                            // For example, "...\\NLog.config" is kept because it contains "NLog".
                            // Only files are deleted; the folders themselves stay.
                            if (InstallDirFiles.All(f => !item.Contains(f)))
                            {
                                File.Delete(item);
                                FileDeleting = Removing + " " + item;
                                countedFiles++;
                                count = count + 1;
                                CurrentProgressCount = getProgressPercentage(count);
                            }
                        }
                        catch (Exception ex)
                        { App.UpdateMessageFromException(ex,"RemoveFiles"); }
                    }
                }
                else
                {
                    // With no install folder, the whole budget is counted at once so the
                    // percentage still adds up.
                    count = count + InstallFolderSize;
                    countedFiles = countedFiles + InstallFolderSize;
                    CurrentProgressCount = getProgressPercentage(count);
                }
                // Tops up missed steps when fewer files were deleted than budgeted, for example
                // because a deletion failed. With a budget of 10 and 7 deleted, 3 steps are added.
                // A surplus is never taken back.
                if (InstallFolderSize > countedFiles)
                {
                    count = count + (InstallFolderSize - (int)countedFiles);
                    CurrentProgressCount = getProgressPercentage(count);
                }

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                // Reset so the local folder is checked against its own budget.
                countedFiles = 0;
                if (Directory.Exists(LocalAppDir))
                {
                    IEnumerable<string> allLocalFiles = System.IO.Directory.EnumerateFiles(LocalAppDir, "*", System.IO.SearchOption.AllDirectories);
                    foreach (string item in allLocalFiles)
                    {
                        try
                        {
                            Thread.Sleep(50);

                            File.Delete(item);
                            FileDeleting = Removing + " " + item;
                        }
                        catch(Exception ex)
                        { App.UpdateMessageFromException(ex,"RemoveFiles"); }

                        // Unlike the install loop, every file counts here, even when its deletion
                        // failed.
                        countedFiles++;
                        count = count + 1;
                        CurrentProgressCount = getProgressPercentage(count);

                    }
                    try
                    {
                        // The recursive delete removes the emptied subfolders and anything the
                        // loop could not delete one file at a time.
                        Directory.Delete(LocalAppDir, true);
                    }
                    catch(Exception ex)
                    { App.UpdateMessageFromException(ex,"RemoveFiles"); }
                }
                else
                {
                    // Same as the install branch: a missing folder counts its whole budget.
                    count = count + TempFolderSize;
                    countedFiles = countedFiles + TempFolderSize;
                    CurrentProgressCount = getProgressPercentage(count);
                }
                if (TempFolderSize > countedFiles)
                {
                    count = count + (TempFolderSize - (int)countedFiles);
                    CurrentProgressCount = getProgressPercentage(count);
                }

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                Thread.Sleep(100);
                if (App.HKLM != null)
                {
                    // RegistryKey.Name is a full path starting with HKEY_LOCAL_MACHINE\, while
                    // DeleteSubKey expects a path relative to LocalMachine. DeleteSubKey throws if
                    // the key still has subkeys; that lands in the outer catch, which then skips
                    // the shortcuts and ends the program with exit code 1.
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(App.HKLM.Name.Replace("HKEY_LOCAL_MACHINE\\", ""));
                    FileDeleting = Removing + " " + App.HKLM.Name;
                }
                // The registry step counts even when App.HKLM is null and nothing is deleted.
                count = count + 1;
                CurrentProgressCount = getProgressPercentage(count);

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                // RemoveShortcuts catches its own exceptions, so the last fixed step below is
                // always counted.
                RemoveShortcuts();

                count = count + 1;
                CurrentProgressCount = getProgressPercentage(count);

                App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                FileDeleting = string.Empty;
                // When no exception reaches the outer catch and both budgets are non-negative,
                // count ends at 20 + max(budget, files counted) for each folder, which is at least
                // TotalFileSize. Example: 20 + 10 + 5 = 35 of 35 gives 100.
                if (CurrentProgressCount >= 100)
                {
                    FileDeleting = Convert.ToString(App.languageDictionary["UninstallProcessFinished"]);
                    Thread.Sleep(1500);
                }

                // Shutdown has to run on the UI thread, and this method runs on the worker thread,
                // so it goes through Dispatcher.Invoke.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (CurrentProgressCount >= 100)
                    {
                        // The timer is stopped and the log written before exiting with code 0, so
                        // the last SCORE CHECK lines are included in the log.
                        App.dt?.Stop();
                        App.UpdateLog();
                        Application.Current.Shutdown(0);
                    }
                    else
                    {
                        App.message = App.message + Environment.NewLine + "SCORE CHECK - " + String.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                    }
                }));
            }
            catch (Exception ex)
            {
                // The exception is logged first, then the status line is cleared.
                App.UpdateMessageFromException(ex,"RemoveFiles");
                FileDeleting = string.Empty;
                // A failed removal still ends the program, as a cancelled one does, so the window
                // is not left open with no way to close it.
                this.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown(1)));
            }
        }

        /// <summary>
        /// Removes the Start Menu program folder, the pinned taskbar shortcut and the desktop
        /// shortcut named after the product's shortcut name. Each removal is attempted separately.
        /// </summary>
        void RemoveShortcuts()
        {
            try
            {
                string ShortCutProductName = PrivacyCore.PrivacyCore.Instance?.GetShortcutAppName();
                FileDeleting = Removing + " " + ShortCutProductName + ".lnk";

                // Start Menu Programs subfolder named after the product. Its files are deleted one
                // by one.
                String ShortCutPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\" + ShortCutProductName;
                if (Directory.Exists(ShortCutPath))
                {
                    string[] shortCutFiles = Directory.GetFiles(ShortCutPath);
                    foreach (string item in shortCutFiles)
                    {
                        try
                        {

                            File.Delete(item);
                        }
                        catch(Exception ex)
                        { App.UpdateMessageFromException(ex,"RemoveShortcuts"); }
                    }
                    // This delete is not recursive, so it throws if a file or subfolder remains.
                    // The outer catch then skips the taskbar and desktop shortcuts.
                    Directory.Delete(ShortCutPath);
                }

                // Folder for shortcuts pinned to the taskbar in the roaming profile. Only the
                // product's .lnk file is removed from it.
                String TaskBarPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar";
                if (Directory.Exists(TaskBarPath))
                {
                    try
                    {
                        if (File.Exists(TaskBarPath + "\\" + ShortCutProductName + ".lnk"))
                            File.Delete(TaskBarPath + "\\" + ShortCutProductName + ".lnk");
                    }
                    catch (Exception ex)
                    { App.UpdateMessageFromException(ex, "RemoveShortcuts"); }
                }

                // Only the current user's desktop is checked.
                String DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (File.Exists(DesktopPath + "\\" + ShortCutProductName + ".lnk"))
                {
                    try
                    {
                        File.Delete(DesktopPath + "\\" + ShortCutProductName + ".lnk");
                    }
                    catch(Exception ex)
                    { App.UpdateMessageFromException(ex,"RemoveShortcuts"); }
                }
            }
            catch(Exception ex)
            { App.UpdateMessageFromException(ex,"RemoveShortcuts"); }
        }

        /// <summary>
        /// Turns a step count into a percentage of TotalFileSize. Example: 18 steps of 35 gives
        /// 1800 / 35, about 51.43. Because delta is a double, a TotalFileSize of 0 gives infinity
        /// or NaN instead of an exception.
        /// </summary>
        private double getProgressPercentage(int count)
        {
            double delta = 0;

            try
            {
                delta = (count * 100);
                delta = delta / TotalFileSize;
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex,"getProgressPercentage"); }
            
            return delta;
        }
        #endregion

        /// <summary>
        /// DragMove lets the user drag the window by its body. It throws if the left button is no
        /// longer pressed, which the catch logs.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex,"Window_MouseLeftButtonDown"); }

        }

        /// <summary>
        /// Reports the exit, shows a wait cursor, then pauses 2 seconds on the UI thread before
        /// shutting down with exit code 1. The window does not respond during that pause.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                                                       Helper.Helper.System,
                                                                       Helper.Helper.Exit,
                                                                       screenName + "__exit",
                                                                       string.Empty,
                                                                       new Dictionary<string, string>(),
                                                                        Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));

                    Thread.Sleep(2000);
                    Application.Current.Shutdown(1);
                }));
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex, "btnCancel_Click"); }
        }

        /// <summary>
        /// Hides the error hint and clears the placeholder so the user starts with an empty box.
        /// Text the user typed is left as it is. Each focus also sends an analytics event.
        /// </summary>
        private void RichTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowError = Visibility.Hidden;
                string str = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text;
                if (str?.Trim() == Convert.ToString(App.languageDictionary["YourFeedback"]))
                {
                    new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text = string.Empty;
                }

                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName,
                                    Helper.Helper.Screen,
                                    Helper.Helper.GeneralClick,
                                    screenName + "__uninstaller feedback box",
                                    string.Empty,
                                    new Dictionary<string, string>(),
                                     Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsProduction")));
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex, "RichTextBox_GotFocus"); }
        }

        /// <summary>
        /// Puts the placeholder back when the box is left empty or holds only whitespace.
        /// </summary>
        private void RichTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text;
                if (string.IsNullOrWhiteSpace(str?.Trim()))
                {
                    new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text = Convert.ToString(App.languageDictionary["YourFeedback"]);
                }
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex, "RichTextBox_LostFocus"); }
        }

        /// <summary>
        /// Enforces the 2000-character limit after a key is handled, for example after a paste, and
        /// updates the counter. If the trimmed text is longer, the untrimmed text is cut to its
        /// first 2000 characters and read again. Example: pasting 2100 characters leaves 2000 and
        /// shows "0"; typing 150 shows "1850".
        /// </summary>
        private void RichTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string str = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text;
                if (str.Trim().Length > 2000)
                {
                    new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text = str?.Substring(0, 2000);
                    str = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text;
                }
                RemainingCharacters = Convert.ToString(2000 - str.Trim().Length);
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex, "RichTextBox_KeyUp"); }
        }

        /// <summary>
        /// While removal is running (tab 2 below 100 percent), closing is refused and the window is
        /// restored to Normal so it stays visible.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (SelectedTabIndex == 2 && CurrentProgressCount < 100)
                {
                    e.Cancel = true;
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex, "Window_Closing"); }
        }

        /// <summary>
        /// Blocks most typing once the limit is reached, so that RichTextBox_KeyUp rarely has to
        /// cut text back.
        /// </summary>
        private void RichTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // An empty box lets every key through. The placeholder is shorter than the limit,
                // so it does not trigger blocking either.
                string str = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd).Text.Trim();
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Once the trimmed text holds 2000 or more characters, keys outside allowedKeys are
                    // swallowed. With exactly Ctrl or Shift held, only V and Insert get through.
                    // Text that still lands past the limit is cut back in RichTextBox_KeyUp.
                    if (str?.Length >= 2000)
                    {
                        if (!allowedKeys.Contains(e.Key))
                        {
                            e.Handled = true;
                        }
                        else if (Keyboard.Modifiers == (ModifierKeys.Control) ||
                                    Keyboard.Modifiers == (ModifierKeys.Shift))
                        {
                            if (e.Key != Key.V && e.Key != Key.Insert)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { App.UpdateMessageFromException(ex, "RichTextBox_PreviewKeyDown"); }
        }
    }
}

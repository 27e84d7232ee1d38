/*
 * Runs a windowed or silent installer. In windowed mode, a tab wizard (language, existing version,
 * EULA, install folder, progress) collects the user's choices. Reaching the last tab starts
 * InstallationProcess on a BackgroundWorker. In silent mode the window is hidden and the
 * constructor calls InstallationProcess directly. InstallationProcess copies the extracted folders
 * under tempDirAppPath, runs helper operations and prerequisite installers, writes registry
 * values, shortcuts and a startup entry, deletes the temp folders and shuts the application down.
 * Progress is the shared counter count, turned into a percentage against TotalFileSize. Status and
 * click lines build up in message, which a five-second timer and Window_Closing append to a log
 * file.
 */
#region Using statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;

using Microsoft.Win32;

using PrivacyCore;
using PrivacyCore.Helper;
using PrivacyCore.Models;

using AppInstaller.Helper;

using IWshRuntimeLibrary;
using File = System.IO.File;
#endregion

namespace AppInstaller
{
    public partial class Index : Window, INotifyPropertyChanged
    {

        #region Protected Handlers

        /// <summary>
        /// Raises PropertyChanged for the given name, so bindings reread the value once the
        /// constructor sets DataContext to this window. With no subscribers, the null-conditional
        /// call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Variable declaration

        /// <summary>
        /// True only while the constructor fills the language combo box. During that time
        /// ComboBoxSelectLanguage_SelectionChanged ignores the initial selection instead of
        /// reloading the dictionary and sending a language-change event.
        /// </summary>
        private bool isApplicationLaunch;
        /// <summary>
        /// Holds the result of the last NavigateToNextPage check. Only the "BrowseNext" parameter
        /// runs Validations; every other parameter sets this to true.
        /// </summary>
        private bool isValid;
        /// <summary>
        /// Set once in the constructor from App.CheckAppExists and read throughout. It picks the
        /// version-info tab over the browse tab and skips the browse tab on the way forward. It
        /// also triggers the running-instance check, makes LocateFiles keep the existing .sdf and
        /// cookie whitelist files, and stops MakeRegistryEntries from rewriting InstallLocation.
        /// </summary>
        private bool isAppExists;

        private bool IsSilent = false;

        /// <summary>
        /// Comes from App.LanguageCode in windowed mode and from the combo box when the user
        /// changes it. It stays 0 in silent mode, which makes MakeRegistryEntries skip
        /// InstallerLanguage.
        /// </summary>
        private int languageCode; //For saving language code which is selected by user.
        /// <summary>
        /// Running progress units. LocateFiles adds 1 per processed file and ProgressBarProcessing
        /// adds fixed step sizes. GetProgressPercentage divides it by TotalFileSize.
        /// </summary>
        private int count; //For managing progress bar functionality
        /// <summary>
        /// SelectedTabIndex plus one, used only to build screenName.
        /// </summary>
        private int tabID; //Swtich case based on selectedtabindex
        /// <summary>
        /// Folder that holds instErrorLog.txt. UpdateInstallerProcessLog writes only when this
        /// folder already exists.
        /// </summary>
        private string localAppDataTempDirPath;
        private string installerLogFilePath; //for installer log file path

        /// <summary>
        /// Started by the constructor. Each tick flushes message to the log file, and
        /// Window_Closing stops it before the final flush.
        /// </summary>
        private DispatcherTimer dt;
        /// <summary>
        /// Install folder. It starts from App.destination, then may come from the text box on lost
        /// focus, the folder dialog, the HKLM InstallLocation value on upgrades, or
        /// SetDefaultPathToInstallApp. CreateInstallAppDirectory may append the product name before
        /// INSTDIR is copied into it.
        /// </summary>
        private string selectedPathToInstallApp;

        //For Pattern regex for validation
        //for Win Explorer path
        private string pattern = @"^(?:[\w]\:)|^(?:[\w]\:)(\\[a-zA-Z\-\s0-9\.\(\)])";

        /// <summary>
        /// Keys RichTextBoxFeedback_PreviewKeyDown still accepts once the feedback reaches 2000
        /// characters: editing, navigation and modifier keys, plus V and C so copy and paste
        /// shortcuts get through.
        /// </summary>
        private Key[] allowedKeys= new Key[]
                             {
                                Key.Back, Key.Delete, Key.Tab, Key.Prior, Key.Next,
                                Key.Left, Key.Right, Key.Up, Key.Down,
                                Key.Insert, Key.Delete, Key.LeftShift, Key.RightShift,
                                Key.LeftCtrl, Key.RightCtrl,Key.LeftAlt, Key.RightAlt,
                                Key.Home, Key.End, Key.V, Key.C
                             };
        //For consolidated progress bar calculation
        private int LAPDDirFileSize = 0;
        /// <summary>
        /// These per-folder totals and DeleteFileSize are filled by GetTempFolderTotalSize and
        /// summed into TotalFileSize. They stay 0 in silent mode, where that method is never
        /// called.
        /// </summary>
        private int INSTDirFileSize = 0;
        private int EULADirFileSize = 0;
        private int DeleteFileSize = 0;
        /// <summary>
        /// Fixed allowance added to TotalFileSize for the steps that advance progress through
        /// ProgressBarProcessing rather than by copying files.
        /// </summary>
        private int OtherProcessingWork = 25;

        //Variables declared for copy files from source to destination
        private string localAppDataPath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath();
        /// <summary>
        /// Root of the extracted payload: App.source when given, otherwise the temp folder under
        /// local app data plus the product name. Its LAPD, INSTDIR and EULA subfolders are copied
        /// out, and every top-level subfolder is deleted at the end of InstallationProcess.
        /// </summary>
        private string tempDirAppPath = !string.IsNullOrEmpty(App.source) ? App.source : PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath() + @"\temp\" + App.ProductName;
        /// <summary>
        /// Reassigned before each LocateFiles call in InstallationProcess, so these hold only the
        /// most recent source and destination pair.
        /// </summary>
        private string sourcePath = string.Empty;
        private string destinationPath = string.Empty;
        /// <summary>
        /// Prerequisite installer file names. SqlCeName and VCRedistName pick between the 64-bit
        /// and 32-bit names.
        /// </summary>
        private static readonly string SqlCeName64 = "SSCERuntime_x64-ENU.exe";
        private static readonly string SqlCeName32 = "SSCERuntime_x86-ENU.exe";
        private static readonly string VCRedist86 = "vc_redist.x86.exe";
        private static readonly string VCRedist64 = "vc_redist.x64.exe";

        /// <summary>
        /// Set by InstallationProcess from Helper.CheckSoftwaresInstall. When false, the matching
        /// installer is run from tempDirAppPath.
        /// </summary>
        public bool IsSqlCeInstalled = false;
        public bool IsVCRedistInstalled = false;

        public static string batchFilePath = string.Empty;

        //For command line argument
        private ProcessStartInfo info;
        private Process process;

        private string firstPageLabelText;
        /// <summary>
        /// Bound to the close button. SelectedTabIndex hides it on the installing tab and shows it
        /// on every other tab.
        /// </summary>
        private bool isCloseBtnVisible = true;
        private int selectedTabIndex;
        private bool isSelectLanguageTabEnable = true;
        private bool isVersionInfoTabEnable;
        private bool isVersionInfoTabVisible;
        private bool isEulaTabEnable;
        private bool isBrowseTabEnable;
        private bool isBrowseInstallDirectoryTabVisible;
        private bool isInstallingAppTabEnable;
        /// <summary>
        /// Filled from HKLM DisplayVersion in windowed mode only. SetPageLocalization puts it into
        /// the AppAlreadyInstall text, and InstallationProcess compares it with
        /// App.LatestAppVersion on upgrades.
        /// </summary>
        private string appWithExistingVersion;
        /// <summary>
        /// Percentage bound to the progress bar, computed by GetProgressPercentage and topped up to
        /// 100 at the end of a successful install.
        /// </summary>
        private double currentProgressCount;
        private string fileInstalling;
        /// <summary>
        /// Log text gathered since the last flush. FileInstalling, navigation, clicks and SCORE
        /// CHECK lines are appended here, and UpdateInstallerProcessLog writes it out and then
        /// clears it.
        /// </summary>
        private string message { get; set; }
        /// <summary>
        /// Denominator for GetProgressPercentage. Only GetTempFolderTotalSize sets it, so it keeps
        /// its default of 0 when that method is not called.
        /// </summary>
        private int TotalFileSize { get; set; }

        /// <summary>
        /// Message shown on the browse tab. Validations sets it on failure, and picking a folder or
        /// applying the default path clears it.
        /// </summary>
        private string errorText;

        //For Localization
        private string appAlreadyInstall;
        private string youAreAboutToInstallApp;
        private string whereDoYouWantApp;
        private string installingApp;
        /// <summary>
        /// Hidden until an empty or placeholder feedback is sent. Focusing the feedback box hides
        /// it again.
        /// </summary>
        private Visibility showError = Visibility.Hidden;

        /// <summary>
        /// Shown next to the feedback box. RichTextBoxFeedback_KeyUp rewrites it as 2000 minus the
        /// trimmed text length.
        /// </summary>
        private string remainingCharacters = "2000";

        //For GA
        string screenName;

        /// <summary>
        /// Category and action values passed to GAHelper.EventActionCallout. GAOnHeaderButtonEvent
        /// picks among them per button.
        /// </summary>
        string eventCategoryScreen = "Screen";
        string eventCategorySystem = "System";

        string eventActionGenClick = "General Click";
        string eventActionExit = "Exit";
        string eventActionMinimize = "Minimize";
        /// <summary>
        /// Set just before each callout, usually as screenName plus a double-underscore suffix,
        /// e.g. screenName + "__browse" for a browse click.
        /// </summary>
        string eventLabel;
        #endregion

        #region Properties
        private static bool Is64BitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public string SqlCeName
        {
            // Chooses by operating-system bitness, not process bitness. A 32-bit process on 64-bit
            // Windows still gets the x64 installer name.
            get { return Is64BitOS ? SqlCeName64 : SqlCeName32; }
        }

        public string VCRedistName
        {
            get { return Is64BitOS ? VCRedist64 : VCRedist86; }
        }

        public string FirstPageLabelText
        {
            get => firstPageLabelText;
            set
            {
                firstPageLabelText = value;
                OnPropertyChanged(nameof(FirstPageLabelText));
            }
        }
        /// <summary>
        /// Determine whether Close button should be visible or not
        /// </summary>
        public bool IsCloseBtnVisible
        {
            get => isCloseBtnVisible;
            set
            {
                isCloseBtnVisible = value;
                OnPropertyChanged(nameof(IsCloseBtnVisible));
            }
        }
        /// <summary>
        /// Determines selected tab index.
        /// Navigate to selected tab index
        /// Also checks whether which tab should be enabled or disabled
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                try
                {
                    selectedTabIndex = value;
                    OnPropertyChanged(nameof(SelectedTabIndex));
                    // screenName is rebuilt on every tab change from tabID; index 0 uses tabID 1.
                    // The screen-view callout for the new tab goes out before the enable flags
                    // below change.
                    tabID = value + 1;
                    screenName = "installer00" + tabID.String();
                    PrivacyCore.PrivacyCore.Instance?.GAHelper?.ScreenviewCallout(screenName, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
                    // Four of the tab-enable flags are cleared here, and the case for the new
                    // index turns one of them back on. IsInstallingAppTabEnable is not part of
                    // this reset.
                    IsCloseBtnVisible = true;
                    IsSelectLanguageTabEnable = false;
                    IsVersionInfoTabEnable = false;
                    IsEulaTabEnable = false;
                    IsBrowseTabEnable = false;

                    switch (selectedTabIndex)
                    {
                        case 0:
                            IsSelectLanguageTabEnable = true;
                            break;
                        case 1:
                            IsVersionInfoTabEnable = true;
                            break;
                        case 2:
                            IsEulaTabEnable = true;
                            // The EULA is reloaded on each visit, so a language chosen on the
                            // first tab selects the matching file.
                            LoadEulaFile();
                            break;
                        case 3:
                            IsBrowseTabEnable = true;
                            // Each visit fills the path text box from selectedPathToInstallApp, or
                            // from the Program Files default when that is empty.
                            SetDefaultPathToInstallApp();
                            break;
                        case 4:
                            // The close button is hidden on the installing tab. NavigateToNextPage
                            // starts the install worker right after this index is set.
                            IsCloseBtnVisible = false;
                            IsInstallingAppTabEnable = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception here, including one from the callout or from loading the EULA,
                    // is logged and the remaining steps are skipped. The new index has already
                    // been stored and announced.
                    Helper.Helper.WriteException(ex, "SelectedTabIndex - PROP", App.TempPath);
                }
            }
        }
        /// <summary>
        /// To Enable or Disable Navigation to SelectLanguage
        /// </summary>
        public bool IsSelectLanguageTabEnable
        {
            get => isSelectLanguageTabEnable;
            set
            {
                isSelectLanguageTabEnable = value;
                // Uses a string literal instead of nameof, so the text must keep matching the
                // property name for bindings to refresh.
                OnPropertyChanged("IsSelectLanguageTabEnable");
            }
        }
        /// <summary>
        /// To Enable or Disable Navigation to VersionInfo
        /// </summary>
        public bool IsVersionInfoTabEnable
        {
            get => isVersionInfoTabEnable;
            set
            {
                isVersionInfoTabEnable = value;
                OnPropertyChanged(nameof(IsVersionInfoTabEnable));
            }
        }
        /// <summary>
        /// For Determining Whether to show version Info Tab or not
        /// </summary>
        public bool IsVersionInfoTabVisible
        {
            get => isVersionInfoTabVisible;
            set
            {
                isVersionInfoTabVisible = value;
                OnPropertyChanged(nameof(IsVersionInfoTabVisible));
            }
        }
        /// <summary>
        /// To Enable or Disable Navigation to Eula
        /// </summary>
        public bool IsEulaTabEnable
        {
            get => isEulaTabEnable;
            set
            {
                isEulaTabEnable = value;
                OnPropertyChanged(nameof(IsEulaTabEnable));
            }
        }
        /// <summary>
        /// To Enable or Disable Navigation to BrowseTabEnable
        /// </summary>
        public bool IsBrowseTabEnable
        {
            get => isBrowseTabEnable;
            set
            {
                isBrowseTabEnable = value;
                OnPropertyChanged(nameof(IsBrowseTabEnable));
            }
        }
        /// <summary>
        /// For Determining Whether to show Browse Install Directory Tab or not
        /// </summary>
        public bool IsBrowseInstallDirectoryTabVisible
        {
            get => isBrowseInstallDirectoryTabVisible;
            set
            {
                isBrowseInstallDirectoryTabVisible = value;
                OnPropertyChanged(nameof(IsBrowseInstallDirectoryTabVisible));
            }
        }
        /// <summary>
        /// To Enable or Disable Navigation to InstallingApp
        /// </summary>
        public bool IsInstallingAppTabEnable
        {
            get => isInstallingAppTabEnable;
            set
            {
                isInstallingAppTabEnable = value;
                OnPropertyChanged(nameof(IsInstallingAppTabEnable));
            }
        }

        public string AppWithExistingVersion
        {
            get => appWithExistingVersion;
            set
            {
                appWithExistingVersion = value;
                OnPropertyChanged(nameof(AppWithExistingVersion));
            }
        }
        /// <summary>
        /// For Current Progress Count for Progress Bar
        /// </summary>
        public double CurrentProgressCount
        {
            get => currentProgressCount;
            set
            {
                currentProgressCount = value;
                OnPropertyChanged(nameof(CurrentProgressCount));
            }
        }

        public string FileInstalling
        {
            get => fileInstalling;
            set
            {
                // Each status line is also appended to message, so the next timer tick writes it
                // to the installer log.
                message = message + Environment.NewLine + value;
                fileInstalling = value;
                OnPropertyChanged(nameof(FileInstalling));
            }
        }
        /// <summary>
        /// For Error text
        /// </summary>
        public string ErrorText
        {
            get => errorText;
            set
            {
                errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }
        /// <summary>
        /// For Localization
        /// </summary>
        public string AppAlreadyInstall
        {
            get => appAlreadyInstall;
            set
            {
                appAlreadyInstall = value;
                // Like IsSelectLanguageTabEnable, this raises the change by a literal name that
                // must match the property.
                OnPropertyChanged("AppAlreadyInstall");
            }
        }

        public string YouAreAboutToInstallApp
        {
            get => youAreAboutToInstallApp;
            set
            {
                youAreAboutToInstallApp = value;
                OnPropertyChanged(nameof(YouAreAboutToInstallApp));
            }
        }

        public string WhereDoYouWantApp
        {
            get => whereDoYouWantApp;
            set
            {
                whereDoYouWantApp = value;
                OnPropertyChanged(nameof(WhereDoYouWantApp));
            }
        }

        public string InstallingApp
        {
            get => installingApp;
            set
            {
                installingApp = value;
                OnPropertyChanged(nameof(InstallingApp));
            }
        }

        public Visibility ShowError
        {
            get => showError;
            set
            {
                showError = value;
                OnPropertyChanged(nameof(ShowError));
            }
        }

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

        #region Event handlers
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Command Handlers

        /// <summary>
        /// Each of these expression-bodied properties builds a new RelayCommand on every read. The
        /// XAML binds to them by name.
        /// </summary>
        public RelayCommand<string> HeaderButtonEventCommand => new RelayCommand<string>(HeaderButtonEvent);

        public RelayCommand<string> NavigateToNextPageCommand => new RelayCommand<string>(NavigateToNextPage);

        public RelayCommand BrowseBtnClickCommand => new RelayCommand(BrowseBtnClick);

        public RelayCommand BackBtnClickCommand => new RelayCommand(BackBtnClick);

        public RelayCommand SendFeedbackBtnClickCommand => new RelayCommand(SendFeedbackBtnClick);
        #endregion

        #region Constructor

        public Index()
        {
            try
            {
                //Initialize defaults
                this.isApplicationLaunch = true;
                this.isValid = true;

                // A destination given on the command line pre-fills the install folder.
                // SetDefaultPathToInstallApp then keeps it instead of applying the Program Files
                // default.
                if (!string.IsNullOrEmpty(App.destination))
                    selectedPathToInstallApp = App.destination;
                else
                    selectedPathToInstallApp = string.Empty;

                // The install path from the command line and isAppExists are captured before
                // InitializeComponent, because the Initialized handler may already read them in
                // silent mode.
                isAppExists = ((App)Application.Current).CheckAppExists();
                InitializeComponent();
                // Set after InitializeComponent, so the bindings declared in XAML resolve against
                // this window's properties.
                DataContext = this;

                if (!App.IsInstallSilently)
                {
                    //Check whether App exists or not
                    if (isAppExists)
                    {
                        // An existing install shows the version-info tab and hides the browse tab,
                        // because upgrades reuse the registered install location.
                        IsBrowseInstallDirectoryTabVisible = false;
                        IsVersionInfoTabVisible = true;
                    }
                    else
                    {
                        IsBrowseInstallDirectoryTabVisible = true;
                        IsVersionInfoTabVisible = false;
                    }

                    // Read before SetPageLocalization, which substitutes this version into the
                    // AppAlreadyInstall text.
                    AppWithExistingVersion = PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("DisplayVersion").String();

                    SetPageLocalization();

                    // The list and initial selection are set while isApplicationLaunch is still
                    // true, so the SelectionChanged handler does not treat them as a user choice.
                    ComboBoxSelectLanguage.ItemsSource = PrivacyCore.PrivacyCore.Instance?.GetLanguages();
                    ComboBoxSelectLanguage.SelectedItem = App.LanguageName;
                    languageCode = App.LanguageCode;
                    // Puts the localized placeholder into the feedback box. GotFocus removes it,
                    // and LostFocus restores it when the box is left empty.
                    new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = Convert.ToString(Helper.Dictionary.LanguageDictionary["YourFeedback"]);

                    isApplicationLaunch = false;

                }

                // The log folder and first log line are set in both modes. The timer then flushes
                // message every five seconds while the dispatcher is free to run it.
                localAppDataTempDirPath = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetLocalAppDataPath() + @"\temp";
                message = "Parameters passed by NSIS: " + App.arguments;
                dt = new DispatcherTimer();
                dt.Interval = TimeSpan.FromSeconds(5);
                dt.Tick += new EventHandler(dt_Tick);
                dt.Start();

                // In windowed mode, a background task starts listening for the foreground signal
                // and the first tab is shown, which sends its screen-view callout. In silent mode,
                // InstallationProcess runs synchronously on the UI thread, so the constructor
                // returns only after it does.
                if (!App.IsInstallSilently)
                {
                    //Check whether to launch install Application
                    Task.Factory.StartNew(() => ShowWindowToForegroundEventWait());

                    //Launch first page of application
                    SelectedTabIndex = 0;
                }
                else
                {
                    //Launch Installtion process for silent installer
                    InstallationProcess();
                }
            }
            catch (Exception ex)
            {
                // A failure during setup is logged, and every step after the failing one is
                // skipped.
                Helper.Helper.WriteException(ex, "Index - CTOR", App.TempPath);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// To Move the Window
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer pressed,
            // and that case lands in this catch.
            try
            {
                //Drag Window
                this.DragMove();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "Window_MouseLeftButtonDown", App.TempPath);
            }
        }
        /// <summary>
        /// For language Selection
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void ComboBoxSelectLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Acts only when SelectedItem is a different object from SelectionBoxItem, and
                // only after construction has cleared isApplicationLaunch.
                if (!(ComboBoxSelectLanguage.SelectedItem == ComboBoxSelectLanguage.SelectionBoxItem))
                {
                    if (!isApplicationLaunch)
                    {
                        // The selected item is a Language enum value. Its integer is the code
                        // passed to SetLanguageDictionary and later stored as InstallerLanguage.
                        languageCode = (int)(PrivacyCore.Models.Enum.Language)ComboBoxSelectLanguage.SelectedItem;
                        ((App)Application.Current).ResetLanguageDictionary();
                        ((App)Application.Current).SetLanguageDictionary(languageCode);
                        // The dictionary is reset and reloaded before SetPageLocalization, so the
                        // page texts are read in the new language. That call also resets the
                        // feedback box to the new placeholder.
                        SetPageLocalization();
                        this.GAOnLanguageChanged(languageCode);
                        message = message + Environment.NewLine + "Language Selected: " + ComboBoxSelectLanguage.SelectedItem;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "ComboBoxSelectLanguage_SelectionChanged", App.TempPath);
            }
        }
        /// <summary>
        /// Async Launch of Background worker in GUI application 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">DoWorkEventArgs</param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread from the BackgroundWorker that NavigateToNextPage
            // starts on the installing tab. This keeps the window responsive while
            // InstallationProcess sleeps and copies.
            try
            {
                //Invoking Installation process to perform installation on installGUI nullsoft package
                InstallationProcess();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "backgroundWorker_DoWork", App.TempPath);
            }
        }
        /// <summary>
        /// For validating backspace from textbox containing file path
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void txtFilePath_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // A typed path becomes the install folder only when the box loses focus.
                // Validations reads the text box directly, while copying uses
                // selectedPathToInstallApp.
                selectedPathToInstallApp = txtFilePath.Text.Trim();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "txtFilePath_LostFocus", App.TempPath);
            }
        }
        /// <summary>
        /// To Set Focus on send feedback textbox
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void RichTextBoxFeedback_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowError = Visibility.Hidden;
                // The text is trimmed because a full-document TextRange ends with a paragraph
                // break. Only the exact placeholder text is cleared, so real feedback stays.
                var strData = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
                if (strData?.Trim() == Convert.ToString(Helper.Dictionary.LanguageDictionary["YourFeedback"]))
                {
                    new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = string.Empty;
                }

                // Focusing the box is also sent as a click on the feedback box.
                eventLabel = screenName + "__installer feedback box";
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));

            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "RichTextBoxFeedback_GotFocus", App.TempPath);
            }
        }
        /// <summary>
        /// To Set Focus out of send feedback textbox
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void RichTextBoxFeedback_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var strData = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
                // An empty or whitespace-only box gets the localized placeholder back, which
                // SendFeedbackBtnClick then treats as no feedback.
                if (string.IsNullOrEmpty(strData?.Trim()))
                {
                    new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = Convert.ToString(Helper.Dictionary.LanguageDictionary["YourFeedback"]);
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "RichTextBoxFeedback_LostFocus", App.TempPath);
            }
        }
        /// <summary>
        /// To Create Remaining Characters 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">KeyEventArgs</param>
        private void RichTextBoxFeedback_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                var strData = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
                // Text over the limit is cut to the first 2000 characters of the untrimmed text
                // and reread. For example, pasting 2050 characters leaves 2000 and shows 0
                // remaining.
                if (strData?.Trim().Length > 2000)
                {
                    new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = strData?.Substring(0, 2000);
                    strData = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text;
                }
                // A 120-character message, for example, shows 1880.
                RemainingCharacters = Convert.ToString(2000 - strData?.Trim().Length);
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "RichTextBoxFeedback_KeyUp", App.TempPath);
            }
        }
        /// <summary>
        /// To Create Remaining Characters 
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">KeyEventArgs</param>
        private void RichTextBoxFeedback_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var strData = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text.Trim();
                // The key filter applies only when the box holds non-blank text of at least 2000
                // trimmed characters. Below that, every key passes.
                if (!string.IsNullOrWhiteSpace(strData))
                {
                    if (strData?.Length >= 2000)
                    {
                        // At or above 2000 characters, only keys in allowedKeys pass. While only Ctrl
                        // or only Shift is held, just V and Insert pass. That lets a paste
                        // through, and KeyUp then trims anything over the limit. Mixed modifiers
                        // such as Ctrl+Shift do not reach the inner branch.
                        if (!allowedKeys.Contains(e.Key))
                        {
                            // Marking the key handled stops it before the RichTextBox processes
                            // it.
                            e.Handled = true;
                        }
                        else if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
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
            {
                Helper.Helper.WriteException(ex, "RichTextBoxFeedback_PreviewKeyDown", App.TempPath);
            }
        }

        /// <summary>
        /// To write installer process log after a defined tick
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Flushes the accumulated log text on each five-second tick.
                UpdateInstallerProcessLog();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "dt_Tick", App.TempPath);
            }
        }

        /// <summary>
        /// To Write all process log detail before closing installer process
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">CancelEventArgs</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The timer is stopped first, so no tick can flush between the closing line and
                // the final write.
                dt?.Stop();
                message = message + Environment.NewLine + "Application closing";
                UpdateInstallerProcessLog();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "Window_Closing", App.TempPath);
            }
        }

        /// <summary>
        /// To track GA for combobox language button
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void ComboBoxSelectLanguage_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                // Opening the language list is sent as a click with the language-dropdown label.
                eventLabel = screenName + "__language-dropdown";
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));

            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "ComboBoxSelectLanguage_DropDownOpened", App.TempPath);
            }
        }
        #endregion

        #region Methods

        private void ShowWindowToForegroundEventWait()
        {
            try
            {
                // Opens or creates the named auto-reset event. A signal releases one wait and the
                // event resets itself, so each signal raises the window once.
                EventWaitHandle wait = new EventWaitHandle(false, EventResetMode.AutoReset, "TO-GLOBAL_SetForegroundInstaller");
                WaitHandle[] waitHandles = new WaitHandle[] { wait };
                // WaitAny with no timeout blocks this thread-pool thread until the event is set.
                // With a single handle, a signal returns index 0.
                var signaledIndex = WaitHandle.WaitAny(waitHandles);

                if (signaledIndex == 0)
                {
                    // Window changes must run on the UI thread, so they are queued through the
                    // Dispatcher. Minimizing and restoring, activating, then switching Topmost on
                    // and off brings the window in front without leaving it always on top.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Application.Current.MainWindow.ShowInTaskbar = true;
                        Application.Current.MainWindow.WindowState = WindowState.Minimized;
                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                        Application.Current.MainWindow.Focus();
                        Application.Current.MainWindow.Topmost = true;
                        Application.Current.MainWindow.Topmost = false;
                    }));
                    // A fresh task waits again, so the listener keeps handling signals rather than
                    // stopping after the first one.
                    Task.Factory.StartNew(() => ShowWindowToForegroundEventWait());
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "ShowWindowToForegroundEventWait", App.TempPath);
            }
        }
        /// <summary>
        /// Setting page wise localized content to texfield and other controls.
        /// When user changes the language, it will updates alongwith.
        /// </summary>
        private void SetPageLocalization()
        {
            try
            {
                // Each text is read from the current language dictionary and its placeholder
                // replaced, e.g. "#product" with App.ProductName. Setting the properties raises
                // PropertyChanged, so the bound labels update.
                FirstPageLabelText = Convert.ToString(Helper.Dictionary.LanguageDictionary["YouAreAboutToInstallAppSelectLanguage"]);
                FirstPageLabelText = FirstPageLabelText.Replace("#product", App.ProductName);

                AppAlreadyInstall = Convert.ToString(Helper.Dictionary.LanguageDictionary["AppAlreadyInstall"]);
                // "#appwithversion" takes the registered version and "#appnewversion" takes the
                // version being installed.
                AppAlreadyInstall = AppAlreadyInstall.Replace("#appwithversion", AppWithExistingVersion);
                AppAlreadyInstall = AppAlreadyInstall.Replace("#appnewversion", App.LatestAppVersion);

                YouAreAboutToInstallApp = Convert.ToString(Helper.Dictionary.LanguageDictionary["YouAreAboutToInstallApp"]);
                YouAreAboutToInstallApp = YouAreAboutToInstallApp.Replace("#product", App.ProductName);

                WhereDoYouWantApp = Convert.ToString(Helper.Dictionary.LanguageDictionary["WhereDoYouWantApp"]);
                WhereDoYouWantApp = WhereDoYouWantApp.Replace("#product", App.ProductName);

                InstallingApp = Convert.ToString(Helper.Dictionary.LanguageDictionary["InstallingApp"]);
                InstallingApp = InstallingApp.Replace("#product", App.ProductName);

                // The feedback box is reset to the placeholder in the current language, which
                // discards any text already typed.
                new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text = Convert.ToString(Helper.Dictionary.LanguageDictionary["YourFeedback"]);
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "SetPageLocalization", App.TempPath);
            }
        }

        /// <summary>
        /// Method to manage header events (Minimize, Close)
        /// </summary>
        /// <param name="param">parameter</param>
        private void HeaderButtonEvent(string param)
        {
            try
            {
                // The click is logged and sent to GAHelper before acting, so the close event goes
                // out before shutdown.
                message = message + Environment.NewLine + $"On Tab - {SelectedTabIndex} " + param + " button clicked";
                this.GAOnHeaderButtonEvent(param);

                // The handled parameters are "Minimize", "Closewindow" and "EulaCancel". Any other
                // value is only logged and sent.
                switch (param)
                {
                    case "Minimize":
                        WindowState = WindowState.Minimized;
                        break;
                    case "Closewindow":
                    case "EulaCancel":
                        {
                            // Closing shows the wait cursor and blocks the UI thread for two
                            // seconds, then shuts down with exit code 0. ExitApplication uses exit
                            // code 1 after a completed install.
                            Mouse.OverrideCursor = Cursors.Wait;
                            System.Threading.Thread.Sleep(2000);
                            Application.Current.Shutdown(0);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "HeaderButtonEvent", App.TempPath);
            }
        }
        /// <summary>
        /// For Validating text path
        /// </summary>
        /// <returns>returns boolean value regarding file path validation</returns>
        private bool Validations()
        {
            // valid starts true, and only the three failure branches clear it. If an exception is
            // thrown, it is logged and true is returned.
            var valid = true;
            try
            {
                // An empty or whitespace-only path fails with the SelectPathToInstallApp text,
                // with "#product" filled in.
                if (!string.IsNullOrWhiteSpace(txtFilePath.Text.Trim()))
                {
                    // pattern needs only a word character followed by a colon at the start.
                    // "D:\Apps" passes, while a path starting with "\\" fails with
                    // InvalidDirectory.
                    if (Regex.IsMatch(txtFilePath.Text, pattern))
                    {
                        //Ensure that path end with app name and add same if it is not there.
                        var dirs = txtFilePath.Text.Split('\\');
                        
                        string directoryString = string.Empty;

                        // Segments are rejoined without empty parts and without any segment equal
                        // to the product name (trimmed, case-insensitive). For "D:\Apps\Foo\" with
                        // product Foo, the parts "D:", "Apps", "Foo" and "" give "D:\Apps". So
                        // only the parent must exist, and the product folder itself need not exist
                        // yet.
                        for (int i = 0; i < dirs.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(dirs[i]))
                            {
                                if (dirs[i].ToLower().Trim() != App.ProductName.ToLower())
                                {
                                    //Create string of path to validate
                                    directoryString = directoryString == string.Empty ? dirs[i] : directoryString + @"\" + dirs[i];
                                }
                            }
                        }

                        //Validate directory existance
                        if (!Directory.Exists(directoryString))
                        {
                            valid = false;
                            ErrorText = Convert.ToString(Helper.Dictionary.LanguageDictionary["DirectoryNotExists"]);
                        }
                    }
                    else
                    {
                        valid = false;
                        ErrorText = Convert.ToString(Helper.Dictionary.LanguageDictionary["InvalidDirectory"]);
                    }
                }
                else
                {
                    valid = false;
                    ErrorText = Convert.ToString(Helper.Dictionary.LanguageDictionary["SelectPathToInstallApp"]).Replace("#product", App.ProductName);
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "Validations", App.TempPath);
            }
            return valid;
        }
        /// <summary>
        /// For creation of install app directory with app name it it doesn't exists
        /// </summary>
        private void CreateInstallAppDirectory()
        {
            try
            {
                // The check is a plain case-insensitive suffix on the string. "C:\Program Files
                // (x86)" becomes "C:\Program Files (x86)\Foo" and is created. A path already
                // ending in the product name is left as is, and LocateFiles creates its folders
                // while copying.
                if (!selectedPathToInstallApp.ToLower().EndsWith(App.ProductName.ToLower()))
                {
                    selectedPathToInstallApp = selectedPathToInstallApp + @"\" + App.ProductName;
                    Directory.CreateDirectory(selectedPathToInstallApp);
                }

            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "CreateInstallAppDirectory", App.TempPath);
            }
        }
        /// <summary>
        /// For navigating to next page with some execution process when required
        /// </summary>
        /// <param name="param">parameter details</param>
        private void NavigateToNextPage(string param)
        {
            try
            {
                message = message + Environment.NewLine + param + " button clicked.";
                this.GAOnNavigateToNextPage(param);

                //Validations to check path
                if (param == "BrowseNext")
                    isValid = Validations();
                else
                    isValid = true;

                // A failed path check leaves the tab unchanged; Validations has already set
                // ErrorText.
                if (isValid)
                {
                    //Navifate to Version Info page if app exists on click of next
                    if (SelectedTabIndex == 0 && !IsVersionInfoTabVisible)
                    {
                        // From the first tab with no version-info tab (a fresh install), forward
                        // skips index 1 and lands on the EULA at index 2.
                        this.SelectedTabIndex = this.SelectedTabIndex + 2;
                    }
                    else if (SelectedTabIndex == 2 && isAppExists)
                    {
                        // On an upgrade the browse tab is skipped. The install folder is the HKLM
                        // InstallLocation value with the quotes that MakeRegistryEntries writes
                        // removed, and the index jumps from 2 to 4.
                        selectedPathToInstallApp = Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKLMKeyValue("InstallLocation")).Replace("\"", "");
                        this.SelectedTabIndex = this.SelectedTabIndex + 2;
                    }
                    else
                    {
                        // Every other forward move advances one tab, e.g. language to version info
                        // on an upgrade, or EULA to browse on a fresh install.
                        this.SelectedTabIndex = this.SelectedTabIndex + 1;
                    }

                    //Start tracking progress bar only tab index = 4
                    if (SelectedTabIndex == 4)
                    {
                        // Reaching index 4 by either route starts the install on a
                        // BackgroundWorker. Progress reaches the window through
                        // CurrentProgressCount, not through the worker's ReportProgress.
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                        worker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "NavigateToNextPage", App.TempPath);
            }
        }
        /// <summary>
        /// For Loading Eula file as per culture selected by user
        /// </summary>
        private void LoadEulaFile()
        {
            try
            {
                // The file name comes from the dictionary's LanguageCode: code X looks for
                // eula.X.txt under EULA, then falls back to eula.en.txt. If neither exists, the
                // box keeps its current text.
                string eula = this.tempDirAppPath + @"\EULA\eula." + Convert.ToString(Helper.Dictionary.LanguageDictionary["LanguageCode"]) + ".txt";

                if (!File.Exists(eula))
                    eula = this.tempDirAppPath + @"\EULA\eula.en.txt";

                if (!string.IsNullOrEmpty(eula) && File.Exists(eula))
                {
                    TextRange richTextBox = new TextRange(this.RichTextBox.Document.ContentStart, this.RichTextBox.Document.ContentEnd);

                    // The box is cleared before appending, so repeated visits do not stack copies
                    // of the text.
                    richTextBox.Text = string.Empty;

                    using (StreamReader reader = new StreamReader(eula, System.Text.Encoding.UTF8))
                    {
                        this.RichTextBox.AppendText(reader.ReadToEnd());
                    }
                    message = message + Environment.NewLine + "Loaded Eula file";
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "LoadEulaFile", App.TempPath);
            }
        }

        /// <summary>
        /// For the process installation which is performed after check on UI layer which is not required for some other applications.
        /// For specifically installatio which requires to display installation process while performing and with some other properties required to install 
        /// softwares.
        /// </summary>
        private void InstallationProcess()
        {
            try
            {
                //Reset count for further each time installation process, because it is excuting twice need to clean
                count = 0;
                this.CurrentProgressCount = 0;

                // Helper operations run through PrivacyAppHelper.exe in the extracted INSTDIR
                // folder, not the installed copy. Each call is skipped once that file is missing.
                string appHelperExe = this.tempDirAppPath + @"\INSTDIR\PrivacyAppHelper.exe";
                // Upgrades first run the helper's running-instance check. Progress advances by 5
                // and the thread waits two seconds whether or not the check succeeded.
                if (isAppExists)
                {
                    FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["CheckingAppIsAlreadyRunning"])?.Replace("#product", App.ProductName);
                    // SCORE CHECK lines record count and the resulting percentage after each step,
                    // so the log shows how progress built up.
                    message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                    try
                    {
                        if (File.Exists(appHelperExe))
                            PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(appHelperExe, string.Empty, string.Empty, "--op=checkappinstance --an=" + App._product);
                    }
                    catch (Exception ex)
                    {
                        Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                    }
                    finally
                    {
                        ProgressBarProcessing(5);
                        System.Threading.Thread.Sleep(2000);
                        message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                    }
                    FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["AppClosed"])?.Replace("#product", App.ProductName);
                }
                bool isNewInstalled;
                // A missing or unparsable IsNewInstalled value leaves isNewInstalled false.
                bool.TryParse(Convert.ToString(PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("IsNewInstalled")), out isNewInstalled);
                // For a fresh install, the install time is stored as epoch seconds, and
                // epochForNextIPM as the current UTC time plus 300 seconds (time T becomes T +
                // 300).
                if (App.GUIDCreated | isNewInstalled)
                {
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("epochAtInstall", App.currentDatetime.LocalToEpochNoNull());
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("epochForNextIPM", (DateTime.UtcNow.AddSeconds(300) - new DateTime(1970, 1, 1)).TotalSeconds);
                }

                // Steps for the one product matched through the Products enum. Each block logs its
                // own failure, so the rest of the install continues.
                if (App.ProductName == PrivacyCore.Models.Enum.Products.EllaLio.String())
                {
                    //Adding install callout
                    try
                    {
                        // The install API callout is sent before any payload files are copied.
                        Helper.Helper.InstallEllaLioAPICallout_V2("install", null);
                    }
                    catch (Exception ex)
                    {
                        Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                    }

                    //send hasSeenReleaseNotes in registry
                    try
                    {
                        // A fresh install sends the fresh-install event with cm1 set to "1" and
                        // marks the release notes as seen.
                        if (App.GUIDCreated | isNewInstalled)
                        {
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            dictionary.Add("cm1", "1");
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout("Welcome", eventCategorySystem, "fresh install", App.appVersion, string.Empty, dictionary, App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
                            PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("hasSeenReleaseNotes", "true");
                        }
                        else
                        {
                            // On an upgrade, both strings must parse as System.Version. "2.1.0"
                            // against "2.0.5" compares as 1, which resets hasSeenReleaseNotes to
                            // false and refreshes EpochAtDWSUnlocked only if that value already
                            // exists. A parse failure jumps to the catch and skips the install
                            // event too.
                            Version latestAppVersion = new Version(App.LatestAppVersion);
                            Version appWithExistingVersion = new Version(AppWithExistingVersion);

                            int versionComparison = latestAppVersion.CompareTo(appWithExistingVersion);
                            if (versionComparison > 0)
                            {
                                try
                                {
                                    // A failure to update the config value is ignored, so the
                                    // registry updates below still run.
                                    PrivacyCore.PrivacyCore.Instance?.ConfigHelper?.UpdateValueByKey(Constants.ConfigKey.DWSNewIntalled, "false");
                                }
                                catch (Exception)
                                { }
                                PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("hasSeenReleaseNotes", "false");
                                if (PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.GetHKCUKeyValue("EpochAtDWSUnlocked") != null)
                                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKCUKeyValue("EpochAtDWSUnlocked", App.currentDatetime.LocalToEpochNoNull());
                            }
                            // Equal or older versions skip the reset but still send the install
                            // event.
                            PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout("Welcome", eventCategorySystem, "install", App.appVersion, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
                        }
                    }
                    catch (Exception ex)
                    {
                        Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                    }
                }
                // Only windowed installs compute TotalFileSize. In silent mode
                // ProgressBarProcessing changes nothing, so the step sizes below matter only for
                // the visible bar.
                if (!App.IsInstallSilently)
                {
                    //Calculation Total File Size to copy and to manage overall process
                    try
                    {
                        //To avoid core getting stuck
                        System.Threading.Thread.Sleep(50);
                        FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["ExtractingRequiredFiles"]);
                        GetTempFolderTotalSize();
                    }
                    catch (Exception ex)
                    {
                        Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                    }
                    finally
                    {
                        // The finally blocks advance progress even when a step failed, so the bar
                        // keeps moving.
                        ProgressBarProcessing(1);
                        System.Threading.Thread.Sleep(100);
                    }
                    message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                }

                //Installation of sqlCE
                try
                {
                    //To avoid core getting stuck
                    System.Threading.Thread.Sleep(100);

                    FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["CheckingSoftwareIfAlreadyInstalled"])?.Replace("#software", "SQL CE");
                    // The SQL CE installer from tempDirAppPath runs only when the check reports it
                    // missing. Progress advances by 5 either way.
                    IsSqlCeInstalled = Helper.Helper.CheckSoftwaresInstall("SqlCE");

                    if (!IsSqlCeInstalled)
                    {
                        //For avoid core getting stuck
                        System.Threading.Thread.Sleep(100);
                        FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["InstallingSoftware"])?.Replace("#software", "SQL CE");

                        Helper.Helper.InstallSoftwares("SqlCE", tempDirAppPath, SqlCeName);

                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                }
                finally
                {
                    ProgressBarProcessing(5);
                }

                message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                //Installation of VC++
                try
                {
                    // VC++ is handled only when the core asks for it. Unlike the SQL CE step, its
                    // 5 units are added just before installing, so nothing is added when it is
                    // already present or not required.
                    if (PrivacyCore.PrivacyCore.Instance.IsToInstallVCPlus())
                    {
                        //To avoid core getting stuck
                        System.Threading.Thread.Sleep(100);

                        FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["CheckingSoftwareIfAlreadyInstalled"])?.Replace("#software", "VC++");
                        IsVCRedistInstalled = Helper.Helper.CheckSoftwaresInstall("VC++");

                        if (!IsVCRedistInstalled)
                        {
                            //For avoid core getting stuck
                            System.Threading.Thread.Sleep(100);
                            FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["InstallingSoftware"])?.Replace("#software", "VC++");
                            ProgressBarProcessing(5);
                            Helper.Helper.InstallSoftwares("VC++", tempDirAppPath, VCRedistName);

                            System.Threading.Thread.Sleep(2000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                }

                //Copying files from source location in LocalLow directory
                sourcePath = tempDirAppPath + @"\LAPD";
                // LAPD is copied to the product folder under local app data. On upgrades,
                // LocateFiles keeps the .sdf and cookie whitelist files already there.
                destinationPath = localAppDataPath + @"\" + App.ProductName;
                LocateFiles(sourcePath, destinationPath);

                //Process to check machine datetime is in correct format
                try
                {
                    //For avoid core getting stuck
                    System.Threading.Thread.Sleep(500);
                    // The date-time conversion and database-entry helper operations run after LAPD
                    // is in place and before INSTDIR is copied. Each adds 1 to progress.
                    if (File.Exists(appHelperExe))
                        PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(appHelperExe, string.Empty, string.Empty, "--op=datetimeconverter --an=" + App._product);
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                }
                finally
                {
                    ProgressBarProcessing(1);
                }
                message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                //Process to ensure db tables entires containing data as per installed version
                try
                {
                    //For avoid core getting stuck
                    System.Threading.Thread.Sleep(500);
                    if (File.Exists(appHelperExe))
                        PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(appHelperExe, string.Empty, string.Empty, "--op=ensuredbentries --an=" + App._product);
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                }
                finally
                {
                    ProgressBarProcessing(1);
                }

                message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                // The product folder is appended to the chosen path if needed, so INSTDIR lands
                // inside it.
                CreateInstallAppDirectory();

                //Copying files to destination directory
                sourcePath = tempDirAppPath + @"\INSTDIR";
                destinationPath = this.selectedPathToInstallApp;
                LocateFiles(sourcePath, destinationPath);

                //make any change only applicable to ellalio product before installing application
                if (App.ProductName == PrivacyCore.Models.Enum.Products.EllaLio.String())
                {
                    //To change replacement content of privacyStart.xml
                    string privacyStartXMLPath = selectedPathToInstallApp + @"\" + App.ProductName + @"Start.xml";
                    string MainApp = PrivacyCore.PrivacyCore.Instance?.GetMainApplicationName();
                    string commandName = selectedPathToInstallApp + @"\" + MainApp;
                    // The start-task XML arrives with INSTDIR, so its placeholders can be filled
                    // only after that copy. WORKING_DIRECTORY_TO_REPLACE becomes the install
                    // folder and COMMAND_TO_REPLACE the main executable's full path.
                    // AddStartAppSystemStartScheduler later passes this file to schtasks.
                    if (File.Exists(privacyStartXMLPath))
                    {
                        string fileContents = File.ReadAllText(privacyStartXMLPath).Replace("WORKING_DIRECTORY_TO_REPLACE", selectedPathToInstallApp).Replace("COMMAND_TO_REPLACE", commandName);
                        File.WriteAllText(privacyStartXMLPath, fileContents);
                    }

                    //Copying files files to destination directory
                    sourcePath = tempDirAppPath + @"\EULA";
                    destinationPath = selectedPathToInstallApp + @"\EULA";
                    LocateFiles(sourcePath, destinationPath);
                    try
                    {
                        //To avoid core getting stuck
                        System.Threading.Thread.Sleep(500);
                        // Registry values are written once the files are in place; a failure is
                        // logged and the install continues.
                        this.MakeRegistryEntries();
                    }
                    catch (Exception ex)
                    {
                        Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                    }
                    ProgressBarProcessing(1);
                    message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                }

                // Driver parameters depend on the product and, in the default case, on App.isVPN.
                // With none, installdriver runs with only the product argument.
                string driverList = GetDriverList();

                //Process containing executation of batch file which is handling installation of drivers
                try
                {
                    //To avoid core getting stuck
                    System.Threading.Thread.Sleep(800);
                    FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["ExecutingDriverBatchFile"]);
                    if (File.Exists(appHelperExe))
                    {
                        if (driverList.Equals(string.Empty))
                            PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(appHelperExe, string.Empty, string.Empty, "--op=installdriver --an=" + App._product);
                        else
                            PrivacyCore.PrivacyCore.Instance?.CommonHelper?.RunFile(appHelperExe, string.Empty, string.Empty, "--op=installdriver --an=" + App._product + " " + driverList);
                    }
                }
                catch (Exception ex)
                {
                    Helper.Helper.WriteException(ex, "InstallationProcess", App.TempPath);
                }
                finally
                {
                    // The driver step adds 11 units, the largest fixed step passed to
                    // ProgressBarProcessing.
                    ProgressBarProcessing(11);
                }
                message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);

                //make any change only applicable to ellalio product after installing application
                if (App.ProductName == PrivacyCore.Models.Enum.Products.EllaLio.String())
                {
                    //For sumitting partner server pixel url
                    message = message + Environment.NewLine + "Pixel URL: " + App.PixelUrl;
                    // The pixel URL is logged even when empty but submitted only when set. The
                    // shortcuts and the startup entry follow, each after a half-second pause.
                    if (!string.IsNullOrEmpty(App.PixelUrl)) Helper.Helper.SubmitPixelUrl("install");

                    //Creating desktop shortcut
                    System.Threading.Thread.Sleep(500);
                    this.AddShortcut();

                    //Adding ellalio entry for system startup scheduler
                    System.Threading.Thread.Sleep(500);
                    this.AddStartAppSystemStartScheduler();
                }

                //Tracking GA if install performing in silent mode
                if (App.IsInstallSilently)
                    PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, "silentinstall", string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));

                //Finalizing the Installation
                if (Directory.Exists(tempDirAppPath))
                {
                    //To avoid core getting stuck
                    System.Threading.Thread.Sleep(50);

                    FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["FinalizingTheInstallation"]);
                    // Only top-level subfolders of the payload are deleted, each recursively,
                    // adding 2 units per folder. Files directly in tempDirAppPath stay. A folder
                    // that cannot be deleted is logged without stopping the loop.
                    var directories = Directory.EnumerateDirectories(tempDirAppPath, "*", SearchOption.TopDirectoryOnly);

                    foreach (var directory in directories)
                    {
                        try
                        {
                            //To avoid core getting stuck
                            System.Threading.Thread.Sleep(50);

                            Directory.Delete(directory, true);
                        }
                        catch (Exception ex)
                        {
                            Helper.Helper.WriteException(ex, "InstallationProcess => Finalizing", selectedPathToInstallApp);
                        }
                        ProgressBarProcessing(2);
                        message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                    }
                }

                //Validation for 100% score
                if (this.CurrentProgressCount < 100)
                {
                    // Any shortfall is added so the bar ends at exactly 100, e.g. 93.4 becomes
                    // 100. A value already at or above 100 is left as it is.
                    CurrentProgressCount += (100 - this.currentProgressCount);
                }


                //Setting message to finalized process
                FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["InstallationProcessHasBeenCompleted"]);

                //Let UI show 100% and completion of installation process
                System.Threading.Thread.Sleep(1500);

                //Exit Application
                ExitApplication();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "InstallationProcess => Finalizing", selectedPathToInstallApp);
                // After a failure, the installer still exits as completed when no files remain
                // anywhere under tempDirAppPath. Otherwise the window stays open with its last
                // status.
                if (Directory.EnumerateFiles(tempDirAppPath, "*", SearchOption.AllDirectories).Count() <= 0)
                {
                    //Setting message to finalized process
                    FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["InstallationProcessHasBeenCompleted"]);

                    //Let UI show 100% and completion of installation process
                    System.Threading.Thread.Sleep(1500);

                    //Exit Application
                    ExitApplication();
                }
            }
        }

        /// <summary>
        /// To get driver installation list
        /// </summary>
        /// <returns></returns>
        private string GetDriverList()
        {
            try
            {
                //Driver installation list
                switch (App._product)
                {
                    case "bribevia":
                        return "";
                    case "calrivo":
                        return "";
                    case "rennoria":
                        // This case always passes the netfilter parameter, while the other named
                        // cases above pass none.
                        return "--param1=netfilter";
                    case "foxitprivacyprotector":
                        return "";
                    case "ellalio":
                    default:
                        // For the default case and the "ellalio" case, the two driver parameters
                        // are passed only when isVPN is exactly the lowercase string "false". Any
                        // other value installs no optional drivers.
                        return (App.isVPN == "false") ? "--param1=netfilter --param2=extensionnativebat" : string.Empty;
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "GetDriverList", App.TempPath);
                // An exception yields an empty list, so installdriver runs without driver
                // parameters.
                return string.Empty;
            }
        }
        /// <summary>
        /// For managing progress bar during installation process
        /// </summary>
        private void ProgressBarProcessing(int progress)
        {
            try
            {
                // Silent installs leave count and the bar untouched. Otherwise the step is added
                // to count and converted: count 40 plus 5 with TotalFileSize 300 gives 15%.
                if (!App.IsInstallSilently)
                {
                    this.count = this.count + progress;
                    CurrentProgressCount = GetProgressPercentage(this.count);
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "ProgressBarProcessing", App.TempPath);
            }
        }
        /// <summary>
        /// For Send Feedback
        /// </summary>
        private void SendFeedbackBtnClick()
        {
            try
            {
                var feedback = new TextRange(RichTextBoxFeedback.Document.ContentStart, RichTextBoxFeedback.Document.ContentEnd).Text.Trim();
                // Blank text or the untouched placeholder shows the error instead of sending
                // anything.
                if (!string.IsNullOrWhiteSpace(feedback) && feedback != Convert.ToString(Helper.Dictionary.LanguageDictionary["YourFeedback"]))
                {
                    // Angle brackets are replaced with numeric character references before
                    // sending. For example, "a<b" becomes "a&#60;b".
                    feedback = feedback.Replace("<", "&#60;").Replace(">", "&#62;");
                    message = message + Environment.NewLine + "Send feedback click";
                    eventLabel = screenName + "__installer-send feedback";

                    // Dispatcher.Invoke runs the send at once when called on the UI thread, as
                    // this command handler is. Afterwards the tab advances by one.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Helper.Helper.SendFeedback(feedback, screenName, eventCategoryScreen, eventActionGenClick, eventLabel);
                    }));

                    this.SelectedTabIndex = this.SelectedTabIndex + 1;
                }
                else
                {
                    ShowError = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "SendFeedbackBtnClick", App.TempPath);
            }
        }
        /// <summary>
        /// Method to call system to add Application shorcut on Desktop
        /// </summary>
        private void AddShortcut()
        {
            try
            {
                // Both shortcuts target the main executable inside the install folder and use
                // Red.ico from that folder as their icon.
                string exeTarget = selectedPathToInstallApp + @"\" + PrivacyCore.PrivacyCore.Instance?.GetMainApplicationName();

                String filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The Start Menu folder is the product folder under the current user's roaming
                // Programs menu and is created if needed. The desktop folder is used as it is.
                String shortcutPath = Path.Combine(filePath, @"Microsoft\Windows\Start Menu\Programs", App.ProductName);

                if (!Directory.Exists(shortcutPath))
                    Directory.CreateDirectory(shortcutPath);

                String desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                // The shell object is created from COM by CLSID and cast to WshShell.
                // CreateShortcut returns a shortcut object, and Save writes the .lnk file to its
                // path.
                WshShell shell = (WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

                //  In Start Menu
                var linkPath = Path.Combine(shortcutPath, App.ProductName + ".lnk");
                IWshShortcut shortcut = shell.CreateShortcut(linkPath);
                shortcut.Description = "Click to launch " + App.ProductName;
                shortcut.IconLocation = selectedPathToInstallApp + @"\Red.ico";
                shortcut.TargetPath = exeTarget;
                shortcut.WorkingDirectory = selectedPathToInstallApp ?? "";
                shortcut.Save();

                //  At Desktop
                linkPath = Path.Combine(desktopPath, App.ProductName + ".lnk");
                shortcut = shell.CreateShortcut(linkPath);
                shortcut.Description = "Click to launch " + App.ProductName;
                shortcut.IconLocation = selectedPathToInstallApp + @"\Red.ico";
                shortcut.TargetPath = exeTarget;
                shortcut.WorkingDirectory = selectedPathToInstallApp ?? "";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "AddShortcut", App.TempPath);
            }
        }
        /// <summary>
        /// Method to call system to add Application shorcut on AppPath
        /// </summary>
        private void AddShortcutForStart()
        {
            try
            {
                // Unlike AddShortcut, the target is wrapped in quotes and the shortcut passes
                // -minimized. It is saved as <product>Start.lnk in the install folder, where the
                // XP and Vista Run entry points.
                string exeTarget = "\"" + selectedPathToInstallApp + @"\" + PrivacyCore.PrivacyCore.Instance?.GetMainApplicationName() + "\"";

                String shortcutPath = Path.Combine(selectedPathToInstallApp, App.ProductName + "Start.lnk");

                WshShell shell = (WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

                //  start shortcut
                IWshShortcut shortcut = shell.CreateShortcut(shortcutPath);
                shortcut.Description = "Click to launch " + App.ProductName;
                shortcut.IconLocation = selectedPathToInstallApp + @"\Red.ico";
                shortcut.TargetPath = exeTarget;
                shortcut.Arguments = "-minimized";
                shortcut.WorkingDirectory = selectedPathToInstallApp ?? "";
                shortcut.Save();
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "AddShortcutForStart", App.TempPath);
            }
        }
        /// <summary>
        /// For EllaLio Tracker to add entry in registry to act on startup
        /// </summary>
        private void AddStartAppSystemStartScheduler()
        {
            try
            {
                var machineConfig = PrivacyCore.PrivacyCore.Instance?.CommonHelper?.GetMachineConfiguration();
                // A null or blank configuration becomes empty, so neither IndexOf check matches
                // and the scheduled-task branch runs.
                machineConfig = string.IsNullOrWhiteSpace(machineConfig) ? string.Empty : machineConfig;
                if (machineConfig.IndexOf("Windows XP", StringComparison.InvariantCultureIgnoreCase) > -1 || machineConfig.IndexOf("Vista", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    // On XP and Vista no scheduled task is made. The FooStart.lnk shortcut is made
                    // in the install folder and the Run key gets a value pointing at it. The
                    // Wow6432Node view is tried first, and the native key is the fallback.
                    AddShortcutForStart();
                    var rkApp = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", true);
                    if (rkApp == null)
                    {
                        rkApp = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                    }
                    rkApp.SetValue(App.ProductName, "\""+ selectedPathToInstallApp + @"\" + App.ProductName + "Start.lnk\"");
                }
                else
                {
                    // Other systems get a scheduled task built from the <product>Start.xml filled
                    // in during InstallationProcess. For product Foo, the task name is
                    // \Microsoft\Windows\Foo\FooStart.
                    string taskXmlPath = selectedPathToInstallApp + @"\" + App.ProductName + "Start.xml";
                    string taskName = "\\Microsoft\\Windows\\" + App.ProductName + "\\" + App.ProductName + "Start";
                    // A path containing characters that are invalid in paths stops here with an
                    // ArgumentException. The catch logs it and no task is created.
                    if (taskXmlPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || taskName.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                        throw new ArgumentException("Invalid characters in scheduled task path.");

                    // /f lets schtasks replace a task of the same name, so a repeated install
                    // overwrites the earlier task.
                    String scheduleTaskCommand = "/create /xml \"" + taskXmlPath + "\" /TN \"" + taskName + "\" /f";

                    Process scheduler = new Process();
                    scheduler.StartInfo = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = "schtasks.exe",
                        Verb = "runas",
                        Arguments = scheduleTaskCommand
                    };
                    // The process is not waited on, and its exit code is never read. The
                    // half-second pause only gives it time to start.
                    scheduler.Start();
                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "AddStartEllaLioSystemStartScheduler", selectedPathToInstallApp);
            }
        }

        private void SetDefaultPathToInstallApp()
        {
            try
            {
                //Check for -d parameter from NSIS which could have an executed path
                if (isAppExists && App.IsInstallSilently)
                    selectedPathToInstallApp = App.InstallLocation;

                // With no path yet, the default is the product folder under Program Files (x86)
                // when that folder exists, as on 64-bit Windows, otherwise under Program Files.
                if (string.IsNullOrEmpty(selectedPathToInstallApp))
                {
                    //while installation of main app process to create a directory to C programm files
                    string MainAppPath = Directory.Exists(@"C:\Program Files (x86)") ? @"C:\Program Files (x86)\" + App.ProductName : @"C:\Program Files\" + App.ProductName;
                    selectedPathToInstallApp = MainAppPath;
                    txtFilePath.Text = MainAppPath;
                    ErrorText = string.Empty;
                }
                else
                {
                    // A path already chosen is shown again, e.g. when returning to the browse tab.
                    txtFilePath.Text = selectedPathToInstallApp;
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "SetDefaultPathToInstallApp", App.TempPath);
            }
        }
        /// <summary>
        /// For the specific location temporay directory contains total size of all the files and folders under that directory
        /// which will used to manage overall progress bar progress for installation process
        /// </summary>
        private void GetTempFolderTotalSize()
        {
            try
            {
                LAPDDirFileSize = PrivacyCore.PrivacyCore.Instance.GetFolderTotalSize(tempDirAppPath + @"\LAPD", true);
                INSTDirFileSize = PrivacyCore.PrivacyCore.Instance.GetFolderTotalSize(tempDirAppPath + @"\INSTDIR", true);
                //For GUI - If we have eula than we should move this inside if condition eles there is possibilitites of getting eula only
                EULADirFileSize = PrivacyCore.PrivacyCore.Instance.GetFolderTotalSize(tempDirAppPath + @"\EULA", true);

                // The whole payload folder is measured with false as the second argument and
                // doubled, then added to the folder totals and OtherProcessingWork. If any call
                // throws, TotalFileSize keeps its previous value.
                DeleteFileSize = PrivacyCore.PrivacyCore.Instance.GetFolderTotalSize(tempDirAppPath, false) * 2;

                TotalFileSize = LAPDDirFileSize + INSTDirFileSize + EULADirFileSize + DeleteFileSize + OtherProcessingWork;
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "GetTempFolderTotalSize", App.TempPath);
            }
        }
        /// <summary>
        /// This method will provide total progress in percentage
        /// </summary>
        /// <param name="count">total count</param>
        /// <returns>progress in percent</returns>
        private double GetProgressPercentage(int count)
        {
            double progressPercentage = 0.00;
            try
            {
                // Multiplies before dividing so the result keeps fractions: count 45 of
                // TotalFileSize 300 gives 15.0. Because the division is in double, a TotalFileSize
                // of 0 yields infinity or NaN instead of throwing.
                progressPercentage = count * 100;
                progressPercentage /= TotalFileSize;
                return progressPercentage;
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "GetProgressPercentage", App.TempPath);
                return progressPercentage;
            }
        }
        /// <summary>
        /// For copying files from source to destination location
        /// </summary>
        /// <param name="source">source location</param>
        /// <param name="destination">destination location</param>
        private void LocateFiles(string source, string destination)
        {
            try
            {
                string destinationDir = string.Empty;
                // A missing source folder copies nothing and adds no progress.
                if (Directory.Exists(source))
                {
                    var files = Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories);

                    foreach (var file in files)
                    {
                        try
                        {
                            // The target path replaces the source folder text inside the file
                            // path. "C:\T\LAPD\db\a.txt" with source "C:\T\LAPD" and destination
                            // "D:\Foo" gives "D:\Foo\db\a.txt".
                            destinationDir = file.Replace(source, destination);
                            DirectoryInfo parent = new DirectoryInfo(destinationDir);
                            String parentName = parent.Parent.FullName;

                            //Omit all cookies file on upgradation
                            if (isAppExists && (destinationDir.Trim().ToLower().EndsWith(".sdf") || file.Trim().ToLower().EndsWith(@"cookiewhitelist.txt") || file.Trim().ToLower().EndsWith(@"cookiewhitelistv5.txt")))
                            {
                                // On upgrades, .sdf targets and the two cookie whitelist files are
                                // skipped so the installed copies are kept. Skipped files add no
                                // progress.
                                continue;
                            }

                            if (!Directory.Exists(parentName))
                            {
                                Directory.CreateDirectory(parentName);
                            }
                            try
                            {
                                //To avoid core getting stuck we are slowing downing a bit
                                System.Threading.Thread.Sleep(50);
                                // Existing files are overwritten. A failed copy is logged and
                                // still counted below.
                                File.Copy(file, destinationDir, true);

                            }
                            catch (Exception ex)
                            {
                                Helper.Helper.WriteException(ex, "LocateFiles", App.TempPath);
                            }

                            // Each processed file adds one unit and shows its target path through
                            // the localized Adding text.
                            this.count = this.count + 1;
                            CurrentProgressCount = GetProgressPercentage(this.count);
                            FileInstalling = Convert.ToString(Helper.Dictionary.LanguageDictionary["Adding"])?.Replace("#path", destinationDir);
                            message = message + Environment.NewLine + "SCORE CHECK - " + string.Format("Count - {0} & Progress - {1}", count, CurrentProgressCount);
                        }
                        catch (Exception ex)
                        {
                            Helper.Helper.WriteException(ex, "LocateFiles", App.TempPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "LocateFiles", App.TempPath);
            }
        }

        /// <summary>
        /// For registry entries creation after complete installation
        /// </summary>
        private void MakeRegistryEntries()
        {
            try
            {
                // Nothing is written unless App.HKLM is set. Path values are wrapped in double
                // quotes, and the uninstall strings add /S after the quoted uninstaller path.
                if (App.HKLM != null)
                {
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("DBRelativePath", "\"" + PrivacyCore.PrivacyCore.Instance?.GetDBPath() + "\"");
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("ErrorLogLocation", "\"" + PrivacyCore.PrivacyCore.Instance?.GetErrorLogLocation() + "\"");
                    // InstallLocation is written only on a fresh install. Upgrades keep the
                    // registered value that NavigateToNextPage read.
                    if (!isAppExists)
                        PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("InstallLocation", "\"" + selectedPathToInstallApp + "\"");
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("DisplayIcon", "\"" + selectedPathToInstallApp + "\\Red.ico\"");
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("DisplayVersion", App.LatestAppVersion);
                    // A languageCode of 0, as in silent installs, leaves InstallerLanguage
                    // unwritten.
                    if (languageCode != 0)
                        PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("InstallerLanguage", Convert.ToString(languageCode));
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("QuietUninstallString", "\"" + selectedPathToInstallApp + "\\uninstall" + App.ProductName + ".exe\" /S");
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("EllaLioFilter", "\"" + selectedPathToInstallApp + "\\NetFilter\\" + App.ProductName + "PrivacyFilter.exe\"");
                    PrivacyCore.PrivacyCore.Instance?.RegistryHelper?.SaveHKLMKeyValue("UninstallString", "\"" + selectedPathToInstallApp + "\\uninstall" + App.ProductName + ".exe\" /S");
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "MakeRegistryEntries", App.TempPath);
            }
        }
        /// <summary>
        /// For updating installation process log which is a file and later want to track on server side.
        /// </summary>
        private void UpdateInstallerProcessLog()
        {
            try
            {
                // Only what came since the last write is appended; a tick with nothing new writes
                // nothing.
                if (Directory.Exists(localAppDataTempDirPath) && !string.IsNullOrWhiteSpace(message))
                {
                    // The log file is created when missing, but its folder never is. Each flush
                    // adds a newline before the trimmed text.
                    installerLogFilePath = localAppDataTempDirPath + @"\" + "instErrorLog.txt";
                    if (!File.Exists(installerLogFilePath))
                        File.Create(installerLogFilePath).Dispose();

                    File.AppendAllText(installerLogFilePath, Environment.NewLine + message.Trim());
                    message = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "UpdateInstallerProcessLog", App.TempPath);
            }
        }

        private void ExitApplication()
        {
            try
            {
                // Shutdown is marshalled to the UI thread, so the worker thread can end the
                // application. Its exit code 1 differs from the 0 used by the close buttons.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    Application.Current.Shutdown(1);
                }));
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "LaunchApplication", App.TempPath);
            }
        }
        /// <summary>
        /// Invoke Windows to exploere directory
        /// </summary>
        private void BrowseBtnClick()
        {
            try
            {
                message = message + Environment.NewLine + "Browse button clicked";

                System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog starts at My Computer and allows new folders. Only OK replaces the
                // path and clears ErrorText, and the browse event is sent whatever the result.
                folderBrowser.RootFolder = Environment.SpecialFolder.MyComputer;
                folderBrowser.ShowNewFolderButton = true;
                //Manage localization dialog box text
                folderBrowser.Description = Convert.ToString(Helper.Dictionary.LanguageDictionary["SelectTheFolderToInstallAppIn"]).Replace("#product", App.ProductName);
                var result = folderBrowser.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtFilePath.Text = folderBrowser.SelectedPath;
                    selectedPathToInstallApp = txtFilePath.Text;
                    ErrorText = string.Empty;
                    message = message + Environment.NewLine + "Install location path selected";
                }
                eventLabel = screenName + "__browse";
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "BrowseBtnClick", App.TempPath);
            }
        }
        /// <summary>
        /// Deal with browse Back button
        /// </summary>
        private void BackBtnClick()
        {
            try
            {
                message = message + Environment.NewLine + "Browse Back button clicked";
                eventLabel = screenName + "__back";
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));

                // Back from the EULA tab returns to index 0 when the version-info tab is hidden,
                // skipping it as forward navigation did. Every other tab steps back one.
                this.SelectedTabIndex = (SelectedTabIndex == 2 && !IsVersionInfoTabVisible) ? (this.SelectedTabIndex = this.SelectedTabIndex - 2) : (this.SelectedTabIndex = this.SelectedTabIndex - 1);
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "BackBtnClick", App.TempPath);
            }
        }

        private void GAOnLanguageChanged(int languagecode)
        {
            try
            {
                // The label ends with the Language enum's String text for the chosen code.
                eventLabel = screenName + "__install-" + PrivacyCore.Helper.Extensions.String((PrivacyCore.Models.Enum.Language)(languagecode));
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "GAOnLanguageChanged", App.TempPath);
            }
        }
        /// <summary>
        /// Tracking Google analytics
        /// </summary>
        /// <param name="param"></param>
        private void GAOnNavigateToNextPage(string param)
        {
            try
            {
                // Four parameters get their own label suffix. Any other parameter keeps the
                // eventLabel left by the previous event.
                switch (param)
                {
                    case "SelectLanguageNext":
                        eventLabel = screenName + "__confirm";
                        break;
                    case "Skip":
                        eventLabel = screenName + "__skip and continue";
                        break;
                    case "EulaIAgree":
                        eventLabel = screenName + "__i accept";
                        break;
                    case "BrowseNext":
                        eventLabel = screenName + "__install";
                        break;
                }
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, eventCategoryScreen, eventActionGenClick, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "GAOnNavigateToNextPage", App.TempPath);
            }
        }
        /// <summary>
        /// Tracking Google analytics
        /// </summary>
        /// <param name="param"></param>
        private void GAOnHeaderButtonEvent(string param)
        {
            try
            {
                // Labels follow from the parameter. "Minimize" gives category System and label
                // "__minimize". "EulaCancel" gives Screen, General Click and "__cancel".
                // "Closewindow" falls through to System, Exit and "__exit".
                string category = param == "EulaCancel" ? eventCategoryScreen : eventCategorySystem;

                string action = param == "Minimize" ? eventActionMinimize : param == "EulaCancel" ? eventActionGenClick : eventActionExit;

                eventLabel = param == "EulaCancel" ? screenName + "__cancel" : screenName + "__" + action.ToLower();
                PrivacyCore.PrivacyCore.Instance?.GAHelper?.EventActionCallout(screenName, category, action, eventLabel, string.Empty, new Dictionary<string, string>(), App.isProduction, App.appVersion, App.LatestAppVersion, Convert.ToString(App.languageDictionary["LanguageCode"]));
            }
            catch (Exception ex)
            {
                Helper.Helper.WriteException(ex, "GAOnHeaderButtonEvent", App.TempPath);
            }
        }
        #endregion

        private void Window_Initialized(object sender, EventArgs e)
        {
          // Initialized is raised while InitializeComponent loads the XAML. This handler therefore
          // runs before the constructor sets DataContext, after it reads isAppExists.
          if(App.IsInstallSilently)
            {
                // Silent installs hide the window and set the install folder here. On upgrades
                // that means App.InstallLocation is in place before the constructor calls
                // InstallationProcess.
                this.Visibility = Visibility.Hidden;
                SetDefaultPathToInstallApp();
            }
        }
    }
}

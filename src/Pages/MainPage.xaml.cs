/*
 * Hosts the main workspace window: it loads profiles, categories, symbols and percentiles, opens a
 * live SignalR feed, and reopens each saved scanner window from the active profile's JSON
 * settings. Startup either uses data passed into the second constructor or fetches it in
 * LoadDataAsync while the SignalR connection starts. A window-message hook and the scanner-click
 * handler set Globals.ProfileTracking to IsModified. Save, switch and close then use that flag to
 * decide whether to prompt and save through ApiOperations. The current profile lives in
 * Globals.CurrentProfile and is shared with the rest of the application.
 */
using DevExpress.Xpf.Core;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using TS.Common;
using UAClient.Models;
using UAClient.Properties;
using UAClient.Services;

namespace UAClient.Pages
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Window
    {
        /// <summary>
        /// Full workspace list as returned by the API or passed in; RefreshProfiles copies it into
        /// MyProfiles, so any reassignment needs a RefreshProfiles call before the menu shows it.
        /// </summary>
        public List<StrikeProfilesUA> Profiles { get; set; } = new List<StrikeProfilesUA>();

        #region added for personal workspaces on desktop
        /// <summary>
        /// Bound workspace collection; it is cleared and refilled in place rather than replaced.
        /// </summary>
        private TrulyObservableCollection<StrikeProfilesUA> _myProfiles = new TrulyObservableCollection<StrikeProfilesUA>();
        #endregion

        /// <summary>
        /// The view model is created here so it can be set as DataContext before
        /// InitializeComponent builds the bindings.
        /// </summary>
        private MainPageViewModel VM = new MainPageViewModel();
        public MainPage()
        {
            // Loaded does the native-window setup and the data startup, because the window handle
            // and presentation source exist only once the window is loaded.
            Loaded += Window_Loaded;
            Unloaded += OnUnloaded;
            DataContext = VM;

            // Initialize UI.Dispatcher for ViewModel use (replaces static Application.Current?.Dispatcher)
            UI.Initialize(Dispatcher);

            // Title is read after InitializeComponent, so the XAML title is in place before the
            // assembly's four-part version string is appended.
            InitializeComponent();
            var ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Title = Title + " " + ver;
        }

        /// <summary>
        /// Set only by the preloading constructor; Window_Loaded reads it to skip the API fetch.
        /// </summary>
        private bool _dataPreloaded;

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so tabCategory exists before its
        /// ItemsSource is set.
        /// </summary>
        public MainPage(List<StrikeProfilesUA> profiles, List<StrikeInstrumentCategory> categories) : this()
        {
            _dataPreloaded = true;
            Profiles = profiles;
            tabCategory.ItemsSource = categories;

            // The active profile is chosen in order: the profile whose ID matches
            // Globals.CurrentProfile when that ID is above zero, then the first profile marked
            // IsDefault, then the first in the list. An empty list leaves it null.
            StrikeProfilesUA activeProfile = null;
            if (Globals.CurrentProfile?.StrikeProfileUAID > 0)
            {
                activeProfile = Profiles.FirstOrDefault(p => p.StrikeProfileUAID == Globals.CurrentProfile.StrikeProfileUAID);
            }
            if (activeProfile == null)
            {
                activeProfile = Profiles.FirstOrDefault(p => p.IsDefault) ?? Profiles.FirstOrDefault();
            }

            if (activeProfile != null)
            {
                Globals.CurrentProfile = activeProfile;
                // Only the main window's bounds are restored here. Scanner windows are opened
                // later, from Window_Loaded, through LoadProfileSettings.
                if (!string.IsNullOrEmpty(activeProfile.Settings))
                {
                    var prs = JsonConvert.DeserializeObject<ProfileState>(activeProfile.Settings);
                    // Saved bounds are used only if the window would still fit within the virtual
                    // screen.
                    if (prs != null && IsOnScreen(prs.Top, prs.Left, prs.Width, prs.Height))
                    {
                        Height = prs.Height;
                        Width = prs.Width;
                        Left = prs.Left;
                        Top = prs.Top;
                    }
                }
            }

            RefreshProfiles();
        }

        /// <summary>
        /// The hook delegate is kept in a field so that the same instance can be passed to
        /// RemoveHook on unload.
        /// </summary>
        private HwndSourceHook _hwndSrcHook;
        private HwndSource? _hwndSrc;
        /// <summary>
        /// Detaches the message hook and releases the HwndSource obtained in Window_Loaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _hwndSrc.RemoveHook(_hwndSrcHook);
            _hwndSrc.Dispose();
            _hwndSrc = null;
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hook lets FilterMessage see raw window messages such as the end of a move or
                // resize.
                _hwndSrc = PresentationSource.FromDependencyObject(this) as HwndSource;
                _hwndSrcHook = new HwndSourceHook(FilterMessage);
                _hwndSrc.AddHook(_hwndSrcHook);

                var windowHwnd = new WindowInteropHelper(this).Handle;
                // Clearing the WS_SYSMENU bit removes the system menu, and with it the caption
                // buttons, from the window's title bar.
                SetWindowLong(windowHwnd, GWL_STYLE, GetWindowLong(windowHwnd, GWL_STYLE) & ~WS_SYSMENU);
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "");
            }

            // The manager is local to this method; its event subscriptions keep it alive for the
            // connection's lifetime.
            var signalRManager = new SignalRManager(Settings.Default.ApiBaseUrl);
            signalRManager.StatusChanged += (connected, status) =>
            {
                // Invoke marshals the status update to the UI thread whichever thread raises
                // StatusChanged, so the bound view-model properties change where the bindings
                // live.
                Dispatcher.Invoke(() =>
                {
                    VM.PingStatus = status;
                    if (connected)
                    {
                        VM.StatusConnectedVisibility = Visibility.Visible;
                        VM.StatusDisconnectedVisibility = Visibility.Hidden;
                    }
                    else
                    {
                        VM.StatusConnectedVisibility = Visibility.Hidden;
                        VM.StatusDisconnectedVisibility = Visibility.Visible;
                    }
                });
            };
            // Each "sendStrikesUA" message is a JSON array. Every element is deserialized to
            // UAStrikeInfo and handed to GlobalManager.AddDataToScanners one row at a time. A null
            // result from deserialization is ignored.
            signalRManager.On<string>("sendStrikesUA", x =>
            {
                var data = JsonConvert.DeserializeObject<List<UAStrikeInfo>>(x);
                if (data != null)
                {
                    foreach (var row in data)
                    {
                        GlobalManager.AddDataToScanners(row);
                    }
                }
            });

            var totalSw = System.Diagnostics.Stopwatch.StartNew();

            // Start SignalR connection immediately — runs in parallel with API calls
            var signalRTask = signalRManager.StartAsync();

            // With preloaded data the constructor has already chosen the profile, so only its
            // scanners still need opening. Otherwise LoadDataAsync does the full selection and
            // load while the connection starts.
            if (_dataPreloaded)
            {
                if (Globals.CurrentProfile != null)
                {
                    LoadProfileSettings(Globals.CurrentProfile);
                }
                // Awaiting the connection here means the startup timing logged below includes the
                // SignalR connect time.
                await signalRTask;
            }
            else
            {
                // LoadDataAsync catches its own exceptions. A failure in StartAsync still surfaces
                // from WhenAll into this async void handler.
                var apiTask = LoadDataAsync();
                await Task.WhenAll(apiTask, signalRTask);
            }

            Globals.Logger.Info("Startup total (parallel): {0}ms", totalSw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Fallback path — data was NOT preloaded on the splash screen.
        /// Runs the API calls in parallel with the SignalR connection.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                // All four API tasks start before any is awaited, so they run concurrently. If any
                // of them faults, WhenAll throws, the catch below logs it, and none of the results
                // is applied.
                var sw = System.Diagnostics.Stopwatch.StartNew();
                var ops = new ApiOperations();

                // SignalR is already running (started in Window_Loaded)
                // Start all API calls simultaneously with timing
                var symbolsTask = TimedTask("LoadSymbols", ops.LoadSymbols());
                var percentilesTask = TimedTask("LoadPercentiles", ops.LoadPercentiles());
                var categoryTask = TimedTask("GetCategory", ops.GetCategory());
                var profilesTask = TimedTask("GetStrikeProfiles", ops.GetStrikeProfiles());

                // Wait for all API calls together
                await Task.WhenAll(symbolsTask, percentilesTask, categoryTask, profilesTask);
                Globals.Logger.Info("API calls (parallel): {0}ms", sw.ElapsedMilliseconds);

                // Process results on UI thread
                var symbolsSw = System.Diagnostics.Stopwatch.StartNew();
                // After the await, execution continues on the UI thread, so the symbols and the
                // tab control can be updated directly. The remaining tasks are already complete,
                // so their awaits return at once.
                GlobalManager.Symbols = await symbolsTask;
                // Cache symbols locally
                try
                {
                    // The symbol list is serialized to JSON, passed through StringUtil.Encrypt and
                    // written as one line to state.txt under the local application-data folder,
                    // overwriting any earlier file. A missing folder or an encryption failure is
                    // logged, and startup continues.
                    string localAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unusualactivity");
                    string cachePath = Path.Combine(localAppFolder, "state.txt");
                    string symbolsJson = JsonConvert.SerializeObject(GlobalManager.Symbols);
                    string encrypted = StringUtil.Encrypt(symbolsJson);
                    using (var sw2 = new StreamWriter(cachePath, false))
                        sw2.WriteLine(encrypted);
                }
                catch (Exception ex) { Globals.LogError(ex, "Error caching symbols"); }
                Globals.Logger.Info("Symbols + cache write: {0}ms", symbolsSw.ElapsedMilliseconds);

                GlobalManager.SubCategories = await percentilesTask;
                tabCategory.ItemsSource = await categoryTask;

                var profileSw = System.Diagnostics.Stopwatch.StartNew();
                Profiles = await profilesTask;
                StrikeProfilesUA defaultProfile = null;
                // Same selection order as the preloading constructor. Here the chosen profile's
                // scanners are opened straight away through LoadProfileSettings.
                if (Globals.CurrentProfile?.StrikeProfileUAID > 0)
                {
                    defaultProfile = Profiles.FirstOrDefault(p => p.StrikeProfileUAID == Globals.CurrentProfile?.StrikeProfileUAID);
                }
                if (defaultProfile == null)
                {
                    defaultProfile = Profiles.FirstOrDefault(p => p.IsDefault);
                    if (defaultProfile == null)
                    {
                        defaultProfile = Profiles.FirstOrDefault();
                    }
                }
                if (defaultProfile != null)
                {
                    Globals.CurrentProfile = defaultProfile;
                    LoadProfileSettings(defaultProfile);
                }

                RefreshProfiles();
                Globals.Logger.Info("Profile load + UI setup: {0}ms", profileSw.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "Error loading data");
            }
        }

        /// <summary>
        /// Wraps a task to log how long it took with a descriptive name.
        /// </summary>
        private static async Task<T> TimedTask<T>(string name, Task<T> task)
        {
            // The stopwatch starts when the wrapper is called. The wrapped task is already running
            // by then, so the logged time runs from just after the call began until it completed.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var result = await task;
            Globals.Logger.Info("  {0}: {1}ms", name, sw.ElapsedMilliseconds);
            return result;
        }

        private const int GWL_STYLE = -16; //set window style
        private const int WS_SYSMENU = 0x80000; //window menu style
        /// <summary>
        /// Windows sends this message once when the user finishes dragging or resizing the window.
        /// </summary>
        private const int WM_EXITSIZEMOVE = 0x0232;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Every move or resize of this window marks the profile as modified. Returning zero with
        /// handled left false lets WPF process the message normally.
        /// </summary>
        private IntPtr FilterMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_EXITSIZEMOVE)
            {
                Globals.ProfileTracking = ProfileStateEnum.IsModified;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The button's DataContext is expected to be a StrikeInstrumentSubCategory. Opening a new
        /// scanner marks the workspace modified, so closing or switching will prompt to save.
        /// </summary>
        private void SubCategory_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button)
            {
                var subCategory = button.DataContext as StrikeInstrumentSubCategory;
                Globals.ProfileTracking = ProfileStateEnum.IsModified;
                // Owner ties the scanner to this window, so it stays above the main window and
                // closes with it.
                Scanner newScanner = new Scanner(subCategory, null)
                {
                    Owner = this,
                };
                newScanner.Show();
            }
        }

        private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The volume is stored on the logged-in user and in the persisted settings. Save
                // writes it at once, so it survives a restart.
                Globals.LoggedInUser.volume = e.NewValue;
                Settings.Default.volume = e.NewValue;
                Settings.Default.Save();
                var waveOut = new NAudio.Wave.WaveOutEvent();
                waveOut.Volume = (float)Globals.LoggedInUser.volume / 100;
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "Error setting the volume on the WaveOut");
            }
        }

        private void btnAppSettings_Click(object sender, RoutedEventArgs e)
        {
        }

        #region added for personal workspaces on desktop
        /// <summary>
        /// Bound by the workspace menu; RefreshProfiles rebuilds its contents from Profiles.
        /// </summary>
        public TrulyObservableCollection<StrikeProfilesUA> MyProfiles
        {
            get { return _myProfiles; }
            set
            {
                _myProfiles = value;
            }
        }

        /// <summary>
        /// Nothing happens unless AllowProfileClose returns true. That call may prompt the user and
        /// save the current workspace first. Every Scanner window is then closed and the scanner
        /// registry cleared before the new profile's scanners are opened.
        /// </summary>
        private async void SwitchProfiles(StrikeProfilesUA newProfile)
        {
            try
            {
                if (AllowProfileClose())
                {
                    // The registry is cleared before the windows close, so scanner windows stop
                    // receiving rows from the SignalR handler.
                    GlobalManager.Scanners.Clear();
                    foreach (Window tmpWindow in Application.Current.Windows)
                    {
                        if (tmpWindow is Scanner)
                        {
                            tmpWindow.Close();
                        }
                    }
                    Globals.CurrentProfile = newProfile;
                    LoadProfileSettings(newProfile);
                }
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "Error switching profiles " + Globals.CurrentProfile?.StrikeProfileUAID);
            }
        }

        /// <summary>
        /// Tests only the right and bottom edges against the virtual screen size. For example, top
        /// 900 with height 300 on a 1080-high virtual screen gives 1200 &gt; 1080, so the result is
        /// false. Negative top or left values still return true.
        /// </summary>
        public bool IsOnScreen(double top, double left, double width, double height)
        {
            // Check if the window is off the right or bottom of the screen
            if (top + height > SystemParameters.VirtualScreenHeight || left + width > SystemParameters.VirtualScreenWidth)
            {
                // The window is off the screen
                return false;
            }

            // The window is on the screen
            return true;
        }

        /// <summary>
        /// Restores the main window's bounds and opens one Scanner per saved entry in the profile's
        /// ProfileState JSON. Each entry's options are normalized first. Any exception, such as a
        /// null Scanners list, is logged; scanners already shown stay open and tracking is not
        /// reset.
        /// </summary>
        private void LoadProfileSettings(StrikeProfilesUA defaultProfile)
        {
            try
            {
                if (defaultProfile != null && !string.IsNullOrEmpty(defaultProfile.Settings))
                {
                    var prs = JsonConvert.DeserializeObject<ProfileState>(defaultProfile.Settings);
                    if (prs != null)
                    {
                        if (IsOnScreen(prs.Top, prs.Left, prs.Width, prs.Height))
                        {
                            Height = prs.Height;
                            Width = prs.Width;
                            Left = prs.Left;
                            Top = prs.Top;
                        }
                        foreach (var scanner in prs.Scanners)
                        {
                            #region bug with hInterval being certain values
                            // Intervals below 30 are raised to 30. For example, a saved 10 loads
                            // as 30.
                            if (scanner.Options.HInterval < 30)
                            {
                                scanner.Options.HInterval = 30;
                            }
                            #endregion

                            #region bug with subcat being null
                            // A scanner saved without a subcategory gets a fixed replacement with
                            // ID 4, CatID 3, the name "All US Stocks" and an empty symbol list.
                            if (scanner.Options.SubCategory == null)
                            {
                                scanner.Options.SubCategory = new StrikeInstrumentSubCategory();
                                scanner.Options.SubCategory.ID = 4;
                                scanner.Options.SubCategory.CatID = 3;
                                scanner.Options.SubCategory.Name = "All US Stocks";
                                scanner.Options.SubCategory.Symbols = new List<int>();
                            }
                            #endregion
                            #region bug -mc% being between -7000 and 2500
                            // An empty or inverted range is reset to the span 0 to 10000000000.
                            // For example, From 2500 and To -7000 gives To <= From, so both values
                            // are replaced.
                            if ((scanner.Options?.MarketCapTo) <= (scanner.Options?.MarketCapFrom))
                            {
                                scanner.Options.MarketCapFrom = 0M;
                                scanner.Options.MarketCapTo = 10000000000M;
                            }
                            #endregion
                            // The scanner is constructed from its saved state. Its saved bounds
                            // apply only when they fit the screen; otherwise the window keeps its
                            // own default placement.
                            var s = new Scanner(scanner.Options.SubCategory, scanner);
                            if (IsOnScreen(scanner.Top, scanner.Left, scanner.Width, scanner.Height))
                            {
                                s.Height = scanner.Height;
                                s.Width = scanner.Width;
                                s.Left = scanner.Left;
                                s.Top = scanner.Top;
                                // A saved top-row height above 5 is applied as a fixed pixel row,
                                // and the bottom row takes the remaining space as "*". For
                                // example, 240 becomes a 240-pixel top row.
                                if (scanner.TopRowHeight > 5)
                                {
                                    GridLengthConverter gridLengthConverter = new GridLengthConverter();
                                    s.scannerControl.topgridHolder.Height = (GridLength)gridLengthConverter.ConvertFromString(scanner.TopRowHeight.ToString());
                                    s.scannerControl.bottomGridHolder.Height = (GridLength)gridLengthConverter.ConvertFromString("*");
                                }
                            }
                            s.Show();
                        }
                        // Tracking restarts only after every scanner is open, so the flag reflects
                        // changes the user makes after the load.
                        Globals.ProfileTracking = ProfileStateEnum.StartTracking;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "Error loading tabs");
            }
        }

        /// <summary>
        /// Clears and refills the same collection, so bindings to MyProfiles see the change without
        /// being rebound.
        /// </summary>
        private void RefreshProfiles()
        {
            try
            {
                MyProfiles.Clear();
                foreach (var prof in Profiles)
                {
                    MyProfiles.Add(prof);
                }
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "Error loading tabs");
            }
        }

        private void WorkspaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is MenuItem menuItem)
            {
                var ws = menuItem.DataContext as StrikeProfilesUA;
                if (ws != null)
                {
                    // SwitchProfiles contains no await, so it has finished before the list is
                    // refreshed.
                    SwitchProfiles(ws);
                    RefreshProfiles();
                }
            }
        }

        /// <summary>
        /// Every local profile's IsDefault is cleared first, so exactly one stays marked locally.
        /// The change notification is raised before the API call. If that call fails, the error is
        /// logged and the local flags keep their new values.
        /// </summary>
        private async void SetAsDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((e.OriginalSource as Hyperlink).DataContext is StrikeProfilesUA ws)
                {
                    foreach (var m in MyProfiles)
                    {
                        m.IsDefault = false;
                    }
                    var op = new ApiOperations();
                    ws.IsDefault = true;
                    ws.NotifyDefaultChanged();
                    await op.SetDefaultProfile(ws);
                }
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "Error setting the default profile");
            }
        }

        /// <summary>
        /// The link's DataContext is the workspace row. EditWorkspace opens in SaveAs mode, and its
        /// Closed handler reloads the list.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            var ws = (e.OriginalSource as Hyperlink).DataContext as StrikeProfilesUA;
            if (ws != null)
            {
                var edit = new EditWorkspace(WorkspaceEditType.SaveAs, ws);
                edit.Closed += EditWorkspace_Closed;
                edit.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as SaveAs, but the dialog opens in Update mode for the selected workspace.
        /// </summary>
        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            var ws = (e.OriginalSource as Hyperlink).DataContext as StrikeProfilesUA;
            if (ws != null)
            {
                var edit = new EditWorkspace(WorkspaceEditType.Update, ws);
                edit.Closed += EditWorkspace_Closed;
                edit.ShowDialog();
            }
        }

        /// <summary>
        /// Fetches the workspace list from the API again and rebuilds MyProfiles. The dialog
        /// handlers and Delete_Click share it, and it ignores its arguments.
        /// </summary>
        private async void EditWorkspace_Closed(object sender, EventArgs e)
        {
            var op = new ApiOperations();
            Profiles = await op.GetStrikeProfiles();
            RefreshProfiles();
        }
        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            var ws = (e.OriginalSource as Hyperlink).DataContext as StrikeProfilesUA;
            if (ws != null)
            {
                var op = new ApiOperations();
                // The list is reloaded only when the API reports success, and the reload reuses
                // the dialog-closed handler with null arguments. Deleting the current profile does
                // not close its open scanners.
                var success = await op.DeleteWorkspace(ws);
                if (success)
                {
                    EditWorkspace_Closed(null, null);
                }
            }
        }

        /// <summary>
        /// Insert mode starts the dialog with no source workspace.
        /// </summary>
        private void NewWP_Click(object sender, RoutedEventArgs e)
        {
            var edit = new EditWorkspace(WorkspaceEditType.Insert, null);
            edit.Closed += EditWorkspace_Closed;
            edit.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Cancelling the Closing event keeps the window open. That happens when the user picks
        /// Cancel at the save prompt or when saving throws.
        /// </summary>
        private async void MainPage1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!AllowProfileClose())
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There were an error saving your workspace.");
                e.Cancel = true;
                Globals.LogError(ex, "Error auto saving the profile on close");
            }
        }

        /// <summary>
        /// Returns true when the caller may drop the current workspace. It prompts only when the
        /// profile is marked modified. Cancel returns false. Yes saves the current profile and
        /// returns true. No, or Yes with no current profile, returns true without saving.
        /// </summary>
        private bool AllowProfileClose()
        {
            if (Globals.ProfileTracking == ProfileStateEnum.IsModified)
            {
                try
                {
                    var result = DXMessageBox.Show("Do you want to save workspace '" + Globals.CurrentProfile?.Name + "'?", "Warning", MessageBoxButton.YesNoCancel);
                    if (result == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                    else if (result == MessageBoxResult.Yes)
                    {
                        if (Globals.CurrentProfile != null)
                        {
                            var op = new ApiOperations();
                            // ProfileState.GetState captures the live window layout into the
                            // profile's Settings before the save is sent.
                            Globals.CurrentProfile.Settings = ProfileState.GetState();
                            // The save blocks the UI thread until it completes. Running it through
                            // Task.Run keeps its continuations off the UI thread, which is blocked
                            // in GetResult.
                            Task.Run(() => op.SaveWorkspace(Globals.CurrentProfile)).GetAwaiter().GetResult();
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show("There were an error saving your workspace.");
                    Globals.LogError(ex, "Error auto saving the profile on close");
                    // The exception is rethrown after the message, so callers stop: Closing
                    // cancels the close, and SwitchProfiles keeps the current workspace.
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the current workspace without prompting. The settings are captured from the live
        /// windows just before the API call.
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Globals.CurrentProfile != null)
                {
                    // The modified flag is reset before the save starts, so a failed save is
                    // logged and shown but no longer triggers the close prompt.
                    Globals.ProfileTracking = ProfileStateEnum.StartTracking;
                    var op = new ApiOperations();
                    Globals.CurrentProfile.Settings = ProfileState.GetState();
                    await op.SaveWorkspace(Globals.CurrentProfile);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There were an error saving your workspace.");
                Globals.LogError(ex, "Error auto saving the profile on close");
            }
        }
    }
}

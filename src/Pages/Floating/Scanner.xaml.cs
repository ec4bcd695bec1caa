/*
 * Hosts a scanner in its own window and keeps the user's profile marked as changed when the window
 * is moved or resized. The constructor builds the title and passes the scanner data to the
 * embedded control. On load, the window hooks its own message loop, strips the system menu from
 * its style and drops its owner. On unload, it removes the hook. MainPageViewModel is a small
 * change-notifying holder for a ping status text and two visibility flags.
 */
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using UAClient.Models;

namespace UAClient.Pages
{
    /// <summary>
    /// Each setter raises PropertyChanged under its own property name. Both visibilities start
    /// Hidden and the ping status starts empty.
    /// </summary>
    internal class MainPageViewModel : INotifyPropertyChanged
    {
        public string PingStatus
        {
            get { return _pingStatus; }
            set { _pingStatus = value;
                RaisePropertyChange("PingStatus");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void RaisePropertyChange(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }


        public Visibility StatusConnectedVisibility
        {
            get { return _StatusConnectedVisibility; }
            set
            {
                _StatusConnectedVisibility = value;
                RaisePropertyChange("StatusConnectedVisibility");
            }
        }
        public Visibility StatusDisconnectedVisibility
        {
            get { return _StatusDisconnectedVisibility; }
            set
            {
                _StatusDisconnectedVisibility = value;
                RaisePropertyChange("StatusDisconnectedVisibility");
            }
        }

        private string _pingStatus = "";
        private Visibility _StatusConnectedVisibility = Visibility.Hidden;
        private Visibility _StatusDisconnectedVisibility = Visibility.Hidden;
    }


    public partial class Scanner : Window
    {
        /// <summary>
        /// When savedInfo is present, its own SubCategory supplies both the title and the control
        /// data, and the subCategory argument is ignored. DataContext is set to the window itself
        /// so the XAML can bind to WindowTitle. WindowTitle raises no change notification, so it is
        /// assigned before InitializeComponent.
        /// </summary>
        public Scanner(StrikeInstrumentSubCategory subCategory, ScannerInfo? savedInfo)
        {
            this.Loaded += Window_Loaded;
            this.Unloaded += OnUnloaded;
            this.DataContext = this;

            if(savedInfo != null)
            {
                WindowTitle = savedInfo.Options.SubCategory.Name + " - UnusualActivity";
            }
            else
            {
                WindowTitle = subCategory.Name + " - UnusualActivity";
            }
            

            InitializeComponent();

            if (savedInfo != null)
            {
                scannerControl.SetData(savedInfo.Options.SubCategory, savedInfo);
                return;
            }

            scannerControl.SetData(subCategory, null);

        }

        public string WindowTitle { get; set; }

        /// <summary>
        /// Undoes the work of Window_Loaded: it removes the hook added there, disposes the source
        /// and clears the field.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _hwndSrc.RemoveHook(_hwndSrcHook);
            _hwndSrc.Dispose();
            _hwndSrc = null;
        }
        private HwndSource _hwndSrc;
        private HwndSourceHook _hwndSrcHook;

        /// <summary>
        /// Clearing WS_SYSMENU (0x00080000) from the current style removes the system menu and its
        /// title-bar buttons. For example, a style of 0x16CF0000 becomes 0x16C70000. Any failure is
        /// logged instead of thrown, so the window still opens.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _hwndSrc = PresentationSource.FromDependencyObject(this) as HwndSource;
                _hwndSrcHook = new HwndSourceHook(FilterMessage);
                _hwndSrc.AddHook(_hwndSrcHook);
                IntPtr wnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                int style = GetWindowLong(wnd, GWL_STYLE);
                SetWindowLong(wnd, GWL_STYLE, style & ~WS_SYSMENU);
                this.Owner = null;
            }
            catch (Exception ex)
            {
                Globals.LogError(ex, "");
            }

        }



        /// <summary>
        /// GWL_STYLE selects the window style value for GetWindowLong and SetWindowLong.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x00080000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// WM_EXITSIZEMOVE arrives once, when a move or resize drag ends, so the profile is flagged
        /// once for each drag rather than for each pixel.
        /// </summary>
        const int WM_EXITSIZEMOVE = 0x232;
        private IntPtr FilterMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            if(msg == WM_EXITSIZEMOVE)
            {
                Globals.ProfileTracking = ProfileStateEnum.IsModified;
            }

            // Leaving handled unchanged and returning zero lets normal message processing
            // continue.
            return IntPtr.Zero;
        }


        /// <summary>
        /// Tells the embedded control to remove its scanner when this window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            scannerControl.removeScanner();
        }
    }
}

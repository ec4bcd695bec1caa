/*
 * A WPF user control that shows one scanner: a live leaderboard grid and a history grid of strikes
 * for one instrument subcategory, with filter inputs and percentile levels that colour the rows.
 * SetData must run before the control loads, because it builds ScannerInfo, chooses default or
 * saved options and levels, and registers the scanner in GlobalManager.Scanners.
 * UserControl_Loaded then binds it and calls Init, which fills the inputs, loads history from the
 * API, wraps LeaderBoard and History in RealTimeSource, builds the row formats and starts a
 * two-second timer. Each tick drops stale rows and copies alert counts from history onto the
 * leaderboard. Saving filters writes the inputs back to Options, rebuilds the formats, reloads
 * history and drops leaderboard rows that no longer pass Options.IsValid; removeScanner
 * unregisters the scanner and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using UAClient.Models;

using System.Drawing;
using System.Windows.Media.Animation;
using DevExpress.Data;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Json;
using NLog;
using NAudio.Wave;

namespace UAClient.Pages
{
    /// <summary>
    /// Interaction logic for ScannerControl.xaml
    /// </summary>
    public partial class ScannerControl : UserControl
    {
        /// <summary>
        /// Created by SetData and used as the DataContext; almost every other member reads its
        /// Options, LeaderBoard or History, so it stays null until SetData has run.
        /// </summary>
        public UAClient.Models.ScannerInfo ScannerInfo { get; set; }

        /// <summary>
        /// OLE colour integers built from six HTML colour strings, the integer form that
        /// ColorDialog.CustomColors takes; both colour pickers below assign them.
        /// </summary>
        int[] standardTSColors = new int[] { System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#cc0000")),
                                             System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#b70000")),
                                             System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#a30000")),
                                             System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#8e0000")),
                                             System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#d63232")),
                                             System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml("#db4c4c"))
        };

        public List<double> PercentileLevels = new List<double>();

        /// <summary>
        /// Started by Init and stopped by removeScanner; each tick prunes the leaderboard and
        /// history and refreshes leaderboard alert counts.
        /// </summary>
        private DispatcherTimer UpdateListInterval = new DispatcherTimer();
        private Random Random = new Random();
        private int Count = 10;

        public FormatCondition RowHighlight;

        public ScannerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// First throws if subCategory.ID is not in GlobalManager.SubCategories, so the control is
        /// never registered in that case.
        /// </summary>
        public void SetData(UAClient.Models.StrikeInstrumentSubCategory subCategory, UAClient.Models.ScannerInfo savedInfo)
        {
            var cat = GlobalManager.SubCategories.Where(x => x.ID == subCategory.ID).First();

            //set symbols based on category and subcategory
            subCategory.Symbols = GlobalManager.Symbols.Where(x => x.SubCategories.Contains(subCategory.ID)).Select(x => x.ID).ToList();

            // A new ScannerInfo is built even when savedInfo is given; only the saved Options are
            // carried over below.
            ScannerInfo = new ScannerInfo(subCategory);

            //set default filters or saved ones
            if (savedInfo == null)
            {
                ScannerInfo.Options.SetDefaults();
                // The JSON round trip gives this scanner new level objects, so ticking or
                // recolouring them in the list does not touch cat.Levels.
                listLevels.ItemsSource = JsonConvert.DeserializeObject<List<StrikePercentileLevel>>(JsonConvert.SerializeObject(cat.Levels));
            }
            else
            {
                ScannerInfo.Options = savedInfo.Options;
                // Saved levels are shown as they are; a null or empty saved list falls back to a
                // copy of the category levels, and AllLevels is refreshed from the category in
                // that case.
                if (savedInfo.Options.PercentileLevels != null && savedInfo.Options.PercentileLevels.Count > 0)
                {
                    listLevels.ItemsSource = savedInfo.Options.PercentileLevels;
                }
                else
                {
                    ScannerInfo.Options.PercentileLevels = JsonConvert.DeserializeObject<List<StrikePercentileLevel>>(JsonConvert.SerializeObject(cat.Levels));
                    listLevels.ItemsSource = ScannerInfo.Options.PercentileLevels;
                    ScannerInfo.Options.SubCategory.AllLevels = cat.AllLevels;
                }
            }
            // For any category other than 3, both float columns and the row styles of both views
            // are removed.
            if (subCategory.CatID != 3)
            {
                FloatColumnHistory.Visible = FloatColumnLeaderBoard.Visible = false;
                view2.RowStyle = null;
                view1.RowStyle = null;
            }


            UAClient.Models.GlobalManager.Scanners.Add(ScannerInfo.Id, ScannerInfo);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ScannerInfo is only set by SetData after construction, so binding waits until load.
            this.DataContext = ScannerInfo;
            // Both views are drawn without the selected-row look, leaving the percentile row
            // formats visible on the selected row.
            view1.EnableSelectedRowAppearance = false;
            view2.EnableSelectedRowAppearance = false;
            Init();
        }

        /// <summary>
        /// Removes the registration made in SetData and stops the tick, so no further pruning runs
        /// for this control.
        /// </summary>
        internal void removeScanner()
        {
            GlobalManager.Scanners.Remove(ScannerInfo.Id);
            UpdateListInterval.Stop();
        }

        /// <summary>
        /// Order matters: SetFilters fixes Options.HInterval before the history load reads Options,
        /// and the grids are bound and the timer started only after the first history load has
        /// finished. Errors in the load are caught inside getScannerHistory, so this async void
        /// method continues past them.
        /// </summary>
        private async void Init()
        {
            SetFilters();
            await getScannerHistory();

            gridLeaderBoard.ItemsSource = new RealTimeSource { DataSource = ScannerInfo.LeaderBoard };
            gridHistory.ItemsSource = new RealTimeSource
            {
                DataSource = ScannerInfo.History
            };

            UpdateFormatConditions();

            UpdateListInterval.Interval = TimeSpan.FromMilliseconds(2000);
            // Loaded can fire again when the control is re-attached to the visual tree; removing
            // the handler first keeps exactly one subscription.
            UpdateListInterval.Tick -= UpdateListInterval_Tick;
            UpdateListInterval.Tick += UpdateListInterval_Tick;
            UpdateListInterval.Start();
        }




        /// <summary>
        /// Rebuilds the percentile row colouring of both views from the ticked levels, in list
        /// order. The list is expected in descending percentile order (btnSaveFilters sorts it that
        /// way): the first ticked level matches [SP] &gt;= its percentile and each later one
        /// matches the band up to the previous ticked level. Example: ticked 95, 90, 80 give SP
        /// &gt;= 95, 90 &lt;= SP &lt; 95 and 80 &lt;= SP &lt; 90, so an SP of 85 gets only the
        /// third colour.
        /// </summary>
        private void UpdateFormatConditions()
        {
            // Only row-level conditions are removed; cell-level conditions in the views stay in
            // place. ToList copies the matches so the collection can be changed inside the loop.
            foreach (FormatConditionBase fc in view1.FormatConditions.Where(f => f.ApplyToRow).ToList())
            {
                view1.FormatConditions.Remove(fc);
            }
            foreach (FormatConditionBase fc in view2.FormatConditions.Where(f => f.ApplyToRow).ToList())
            {
                view2.FormatConditions.Remove(fc);
            }

            double minPercentile = 100;
            StrikePercentileLevel previousLevel = null;
            foreach (StrikePercentileLevel p in ScannerInfo.Options.PercentileLevels.Where(p => p.Ticked))
            {
                // A separate Format and FormatCondition are built for each view, so view1 and
                // view2 never share a condition instance.
                Format cf = new Format()
                {
                    FontWeight = FontWeights.Bold,
                    Background = (SolidColorBrush)new BrushConverter().ConvertFrom(p.Color),
                    Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff")
                };
                FormatCondition RowHighlight = new FormatCondition()
                {
                    FieldName = "SP",
                    ApplyToRow = true,
                    Format = cf
                };

                Format cf2 = new Format()
                {
                    FontWeight = FontWeights.Bold,
                    Background = (SolidColorBrush)new BrushConverter().ConvertFrom(p.Color),
                    Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff")
                };
                FormatCondition RowHighlight2 = new FormatCondition()
                {
                    FieldName = "SP",
                    ApplyToRow = true,
                    Format = cf2
                };
                // Tracks the smallest ticked percentile; with nothing ticked it stays 100.
                if (p.Percentile < minPercentile)
                   { minPercentile = p.Percentile; }

                // Unticked levels never become previousLevel, so each band's upper bound is the
                // next higher ticked level.
                if (previousLevel == null)
                {
                    RowHighlight.Expression = CriteriaOperator.Parse("[SP] >= ?", p.Percentile).ToString();
                    RowHighlight2.Expression = RowHighlight.Expression;
                }
                else
                {
                    RowHighlight.Expression = CriteriaOperator.Parse("[SP] >= ? AND [SP] < ?", p.Percentile, previousLevel.Percentile).ToString();
                    RowHighlight2.Expression = RowHighlight.Expression;
                }

                view1.FormatConditions.Add(RowHighlight);
                view2.FormatConditions.Add(RowHighlight2);
                previousLevel = p;
            }

            // Published on ScannerInfo once the loop has covered every ticked level.
            ScannerInfo.MinPercentileValue = minPercentile;
        }
        public double MinVal { get; set; }

        /// <summary>
        /// Copies Options into the filter inputs. The combo boxes hold string values, so numbers
        /// are turned into text first; MarketCap and Float use the "0" format, and Float is encoded
        /// as "from|to" (FloatFrom 0 and FloatTo 20 give "0|20"), which btnSaveFilters splits back.
        /// </summary>
        private void SetFilters()
        {
            try
            {
                cbMinVol.SelectedValue = ScannerInfo.Options.MinVol.ToString();
                MinPrice.Text = ScannerInfo.Options.MinPrice.ToString();
                MaxPrice.Text = ScannerInfo.Options.MaxPrice.ToString();
                MinPerChange.Text = ScannerInfo.Options.MinPerChange.ToString();
                StayOnTop.IsChecked = ScannerInfo.Options.StayOnTop;
                // HInterval is forced to 1440 here whatever was saved; the tick uses it in
                // minutes, which is one day of history.
                ScannerInfo.Options.HInterval = 1440;
                cbHotInterval.SelectedValue = ScannerInfo.Options.HotInterval.ToString();
                cbSounds.SelectedValue = ScannerInfo.Options.Sound;
                txtFilterCSV.Text = ScannerInfo.Options.Filters;
                cbMarketCapFrom.SelectedValue = ScannerInfo.Options.MarketCapFrom.ToString("0");
                cbMarketCapTo.SelectedValue = ScannerInfo.Options.MarketCapTo.ToString("0");
                cbFloat.SelectedValue = ScannerInfo.Options.FloatFrom.ToString("0") + "|" + ScannerInfo.Options.FloatTo.ToString("0");

                Window mainWindow = Window.GetWindow(this);
                // Only a title containing '-' is rewritten: the text before the first '-' is kept
                // and the rest becomes the symbol filter text or "UnusualActivity". For example,
                // "Scanner - X" with Filters "ABC" becomes "Scanner - ABC".
                var split = mainWindow.Title.Split('-');

                if (split.Length > 1)
                {
                    if ((mainWindow != null) && !string.IsNullOrEmpty(ScannerInfo.Options.Filters))
                        mainWindow.Title = split[0].Trim() + " - " + ScannerInfo.Options.Filters;
                    else
                        mainWindow.Title = split[0].Trim() + " - UnusualActivity";
                }
                if (mainWindow != null)
                    mainWindow.Topmost = ScannerInfo.Options.StayOnTop;

                //hide filter rows and columns that only apply to category 3
                if (ScannerInfo.Options.SubCategory.CatID != 3)
                {
                    // Rows 3 to 7 of the filter grid are collapsed to zero height, and the volume
                    // and change columns of both grids are hidden.
                    gridFilters.RowDefinitions[3].Height = new GridLength(0);
                    gridFilters.RowDefinitions[4].Height = new GridLength(0);
                    gridFilters.RowDefinitions[5].Height = new GridLength(0);
                    gridFilters.RowDefinitions[6].Height = new GridLength(0);
                    gridFilters.RowDefinitions[7].Height = new GridLength(0);
                    gridLeaderBoard.Columns["VolumeDisplay"].Visible = false;
                    gridLeaderBoard.Columns["Change"].Visible = false;
                    gridHistory.Columns["VolumeDisplay"].Visible = false;
                    gridHistory.Columns["Change"].Visible = false;
                }
            }
            catch (Exception err)
            {
                // Any exception shows its message and leaves the remaining inputs as they were.
                DevExpress.Xpf.Core.DXMessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// Reloads History from the API with the current Options, keeping only items that match the
        /// symbol filter and reach a ticked level, after converting their times to local. The
        /// result is true in every case; failures only show a message box.
        /// </summary>
        private async Task<bool> getScannerHistory()
        {
            try
            {
                var tickedLevels = ScannerInfo.Options.PercentileLevels?.Where(p => p.Ticked).ToList();
                // MinPercentile is the lowest ticked percentile and is set before the call so the
                // request carries it; with no ticked levels or a null list it is 100.
                ScannerInfo.Options.MinPercentile = tickedLevels != null && tickedLevels.Count > 0 ? tickedLevels.Min(p => p.Percentile) : 100;
                var api = new UAClient.Models.ApiOperations();
                var history = await api.GetScannerHistory(ScannerInfo.Options);
                // History is cleared only after the fetch succeeds; if the call throws, the old
                // rows stay.
                ScannerInfo.History.Clear();

                foreach (var item in history)
                {
                    // An empty FiltersList keeps every item. Otherwise only the filter entry is
                    // upper-cased, so the entry "abc" matches the code "ABC" but the entry "ABC"
                    // does not match the code "abc".
                    if (ScannerInfo.Options.FiltersList.Count == 0 || (ScannerInfo.Options.FiltersList.Count > 0 && ScannerInfo.Options.FiltersList.Exists(s => s.ToUpper() == item.Code)))
                    {
                        if (ScannerInfo.Options.SubCategory.CatID == 5)
                        {
                            //it is in utc
                            item.StrikeDate = DateTime.SpecifyKind(item.StrikeDate, DateTimeKind.Utc).ToLocalTime();
                        }
                        else
                        {
                            // For categories other than 5, a UTC date is converted to local, a
                            // date that is already local is left unchanged, and an unspecified one
                            // goes through the Eastern-time branch below.
                            if (item.StrikeDate.Kind == DateTimeKind.Utc)
                            {
                                item.StrikeDate = item.StrikeDate.ToLocalTime();
                            }
                            else if (item.StrikeDate.Kind != DateTimeKind.Local)
                            {
                                //if no timezone, assume EST
                                item.StrikeDate = TimeZoneInfo.ConvertTimeToUtc(item.StrikeDate,
                                TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")).ToLocalTime();
                            }
                        }

                        // The item is kept when any ticked level is at or below its SP, meaning SP
                        // reaches the lowest ticked level. With ticked 90 and 80, an SP of 85 is
                        // kept and an SP of 70 is dropped.
                        if (ScannerInfo.Options.PercentileLevels.Where(l => l.Ticked && l.Percentile <= item.SP).FirstOrDefault() != null)
                        {
                            //set strike.AlertTimes
                            if (!string.IsNullOrEmpty(item.AlertTimes))
                            {
                                // AlertTimes is a comma-separated list; entries that do not parse
                                // are skipped, and each parsed time gets the same time-zone
                                // handling as StrikeDate before it is appended.
                                var dates = item.AlertTimes.Split(',');
                                foreach (var date in dates)
                                {
                                    DateTime currentDate;
                                    if (DateTime.TryParse(date.Trim(), out currentDate))
                                    {
                                        if( ScannerInfo.Options.SubCategory.CatID == 5)
                                        {
                                            currentDate = DateTime.SpecifyKind(currentDate, DateTimeKind.Utc).ToLocalTime();
                                        }
                                        else if(currentDate.Kind == DateTimeKind.Utc)
                                        {
                                            currentDate = currentDate.ToLocalTime();
                                        }
                                        else if(currentDate.Kind != DateTimeKind.Local)  
                                        {
                                            //if no timezone, assume EST
                                            currentDate = TimeZoneInfo.ConvertTimeToUtc(currentDate,
                                            TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")).ToLocalTime();
                                        }
                                        item.AlertTimestamps.Add(currentDate);
                                    }  
                                }

                                //set alert count based on timeframes (alert times)
                                item.AlertCount = item.AlertTimestamps.Count;
                                // Both branches copy TotalAlertCount into UaxPeak; only AlertCount
                                // depends on the parsed timestamps.
                                item.UaxPeak = item.TotalAlertCount;

                            }
                            else
                            {
                                item.AlertCount = 0;
                                item.UaxPeak = item.TotalAlertCount;
                            }
                            // Only items that pass both the symbol check and the level check are
                            // added.
                            ScannerInfo.History.Add(item);
                        }
                    }

                }
            }
            catch (Exception err)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(err.Message);
            }

            return true;
        }



        /// <summary>
        /// Builds the text as it would look after the keystroke, with the selection replaced by the
        /// typed text, and blocks the input if that text is not a decimal. For example, with "12"
        /// and the caret at the end, typing "5" gives "125" and is allowed, while typing "a" gives
        /// "12a" and is blocked.
        /// </summary>
        private void PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
            if (!decimal.TryParse(text, out _))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs every two seconds. It drops leaderboard rows older than 30 seconds, drops history
        /// rows older than HInterval minutes after pruning their alerts, and then copies each
        /// leaderboard row's AlertCount from history.
        /// </summary>
        private void UpdateListInterval_Tick(object? sender, EventArgs e)
        {
            DateTime dateToCompare = DateTime.UtcNow;
            // UtcNow converted with ToLocalTime gives the local current time, which is compared
            // with StrikeDate values that were converted to local time when loaded.
            dateToCompare = dateToCompare.ToLocalTime();
            dateToCompare = dateToCompare.AddSeconds(-30);

            // ToList copies the matches first, so LeaderBoard can be changed inside the loop
            // without breaking the enumeration.
            foreach (var lbItem in ScannerInfo.LeaderBoard.Where(x => x.StrikeDate < dateToCompare).ToList())
            {
                ScannerInfo.LeaderBoard.Remove(lbItem); 
            }

            // With the HInterval of 1440 set elsewhere, rows whose StrikeDate is more than one day
            // old are removed.
            var date = DateTime.Now.AddMinutes(-ScannerInfo.Options.HInterval);
            //Remove strike from HISTORY centre if older then the h interval in filters 
            var itemsToRemove = new List<DataPoint>();
            foreach (var item in ScannerInfo.History)
            {
                // Every item has its old alerts pruned using HotInterval, including items that are
                // then removed for age.
                item.PruneOldAlerts(ScannerInfo.Options.HotInterval);
                if (item.StrikeDate < date)
                {  
                    itemsToRemove.Add(item); 
                }
            } 
            // Removal happens in a second pass because changing History during the foreach above
            // would throw.
            foreach( var item in itemsToRemove)
            {
                ScannerInfo.History.Remove(item);
            }
                
             
            //loop on LEaderboard and match each item with previous history 
            foreach (var lb in ScannerInfo.LeaderBoard)
            {
                // The first history entry with the same code supplies the count; a code with no
                // history row gets 0.
                var lastStrike = ScannerInfo.History.Where(x => x.Code == lb.Code).FirstOrDefault();
                if (lastStrike != null)
                {
                    lb.AlertCount = lastStrike.AlertCount;
                }
                else
                {
                    lb.AlertCount = 0;
                }
            }

        }

        #region Hey don't touch this :)
        private void Timer_Tick1(object sender, EventArgs e)
        {
            Count++;
            ScannerInfo.LeaderBoard.Add(new DataPoint { Id = Count, Code = "Text" + Count, Score = GetNumber() });
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            int index = Random.Next(0, Count);
            ScannerInfo.LeaderBoard[index].Id = GetNumber();
            ScannerInfo.LeaderBoard[index].Code = "Text" + GetNumber();
            ScannerInfo.LeaderBoard[index].Score = GetNumber();
        }


        int GetNumber() { return Random.Next(0, Count); }
        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens a ScannerItemHistoryGrid window for the link's CommandParameter text with the
        /// current Options; a null parameter does nothing.
        /// </summary>
        private void editor_RequestNavigation(object sender, HyperlinkEditRequestNavigationEventArgs e)
        {
            HyperlinkEdit originalSource = e.Source as HyperlinkEdit;
            object parameter = originalSource.CommandParameter;
            if (parameter != null)
            {
                ScannerItemHistoryGrid itemHistory = new ScannerItemHistoryGrid(parameter.ToString(), ScannerInfo.Options);
                itemHistory.Show();
            }
        }

        /// <summary>
        /// Does the same as editor_RequestNavigation, with its own handler name for the grid's
        /// editor.
        /// </summary>
        private void editor_RequestNavigationGrid(object sender, HyperlinkEditRequestNavigationEventArgs e)
        {
            HyperlinkEdit originalSource = e.Source as HyperlinkEdit;
            object parameter = originalSource.CommandParameter;
            if (parameter != null)
            {
                ScannerItemHistoryGrid itemHistory = new ScannerItemHistoryGrid(parameter.ToString(), ScannerInfo.Options);
                itemHistory.Show();
            }
        }

        /// <summary>
        /// The AlertTrendSign column shows the row's AlertCount value as its text; when that cell
        /// is null the default text stays.
        /// </summary>
        private void gridHistory_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "AlertTrendSign")
            {
                var value = ((GridControl)sender).GetCellValue(e.RowHandle, "AlertCount");
                if (value != null)
                {
                    e.DisplayText = value.ToString();
                }
            }
        }


        /// <summary>
        /// Rejects the save when market cap From is greater than To, before anything is changed.
        /// Otherwise it writes every input back to Options, marks the profile as modified, rebuilds
        /// the formats, reloads history and prunes the leaderboard against the new options.
        /// </summary>
        private async void btnSaveFilters_Click(object sender, RoutedEventArgs e)
        {
            decimal marketCapFrom = Convert.ToDecimal(cbMarketCapFrom.SelectedValue);
            decimal marketCapTo = Convert.ToDecimal(cbMarketCapTo.SelectedValue);

            if (marketCapFrom > marketCapTo)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Market Cap From must be smaller than Market Cap To.");
                return;
            }

            Globals.ProfileTracking = ProfileStateEnum.IsModified;
            // Empty price and change boxes fall back to 0 for the minimums and 9999999 for the
            // maximum price.
            if (string.IsNullOrEmpty(MinPrice.Text))
            {
                ScannerInfo.Options.MinPrice = 0;
            }
            else
            {
                ScannerInfo.Options.MinPrice = Convert.ToDouble(MinPrice.Text);
            }
            if (string.IsNullOrEmpty(MaxPrice.Text))
            {
                ScannerInfo.Options.MaxPrice = 9999999;
            }
            else
            {
                ScannerInfo.Options.MaxPrice = Convert.ToDouble(MaxPrice.Text);
            }
            if (string.IsNullOrEmpty(MinPerChange.Text))
            {
                ScannerInfo.Options.MinPerChange = 0;
            }
            else
            {
                ScannerInfo.Options.MinPerChange = Convert.ToDouble(MinPerChange.Text);
            }


            // Only equal values reach this point, since From greater than To returned above; equal
            // values reset the range, so 5e9 and 5e9 become 0 and 1e10.
            if (marketCapFrom >= marketCapTo)
            {
                marketCapFrom = 0;
                marketCapTo = 1e+10M;
            }
            ScannerInfo.Options.MarketCapFrom = marketCapFrom;
            ScannerInfo.Options.MarketCapTo = marketCapTo;
            // Splits the "from|to" value written by SetFilters into FloatFrom and FloatTo.
            string[] floatValues = cbFloat.SelectedValue.ToString().Split('|');
            ScannerInfo.Options.FloatFrom = Convert.ToDecimal(floatValues[0]);
            ScannerInfo.Options.FloatTo = Convert.ToDecimal(floatValues[1]);
            ScannerInfo.Options.MinVol = Convert.ToInt32(cbMinVol.SelectedValue);
            ScannerInfo.Options.HInterval = 1440; 
            ScannerInfo.Options.HotInterval = Convert.ToInt32(cbHotInterval.SelectedValue);
            ScannerInfo.Options.Sound = (string)cbSounds.SelectedValue;
            ScannerInfo.Options.Filters = txtFilterCSV.Text;
            ScannerInfo.Options._FiltersList = null;
            ScannerInfo.Options.StayOnTop = StayOnTop.IsChecked.GetValueOrDefault();
            FiltersToggle.IsChecked = false;

            // Sorting in descending order is what UpdateFormatConditions needs for its bands, so
            // the sort must come before that call.
            ScannerInfo.Options.PercentileLevels = (listLevels.ItemsSource as List<StrikePercentileLevel>).OrderByDescending(p => p.Percentile).ToList();

            //Update Percentile / Heat formatting
            UpdateFormatConditions();

            //Refresh LeaderBoard
            await getScannerHistory();

            //check items that need to be removed from Leader Boards - can't compare with clone objects
            foreach (DataPoint strike in ScannerInfo.LeaderBoard.Where(dp =>
            {
                // A leaderboard row is removed when its code has no symbol in
                // GlobalManager.Symbols, or when a UAStrikeInfo built from its fields fails
                // IsValid under the new options.
                UASymbols symbol = GlobalManager.Symbols.Where(x => x.Code == dp.Code).FirstOrDefault();
                if (symbol == null)
                    return true;
                var strikeInfo = new UAStrikeInfo()
                {
                    Code = dp.Code,
                    Score = dp.Score,
                    Change = dp.Change,
                    Price = dp.Price,
                    Volume = dp.Volume,
                    CatID = ScannerInfo.Options.SubCategory.CatID,
                    SP = dp.SP,
                    StrikeDate = dp.StrikeDate,
                };
                return !ScannerInfo.Options.IsValid(strikeInfo, symbol);
            }).ToList())
            {
                ScannerInfo.LeaderBoard.Remove(strike);
            }

            // Same title and Topmost update as in SetFilters, so the window reflects the newly
            // saved filter text.
            Window mainWindow = Window.GetWindow(this);
            var split = mainWindow.Title.Split('-');


            if (split.Length > 1)
            {
                if ((mainWindow != null) && !string.IsNullOrEmpty(ScannerInfo.Options.Filters))
                    mainWindow.Title = split[0].Trim() + " - " + ScannerInfo.Options.Filters;
                else
                    mainWindow.Title = split[0].Trim() + " - UnusualActivity";
            }
            if (mainWindow != null)
                mainWindow.Topmost = ScannerInfo.Options.StayOnTop;
        }

        /// <summary>
        /// Lets the user pick a level colour. The button changes colour at once, but the grid rows
        /// change only when UpdateFormatConditions runs on save.
        /// </summary>
        private void LevelColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            dialog.CustomColors = standardTSColors;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                (sender as Button).Background = new SolidColorBrush(color);
                StrikePercentileLevel item = (StrikePercentileLevel)((Button)sender).DataContext;
                // The alpha byte is masked off to store "#RRGGBB": a colour with R=255, G=128, B=0
                // gives 0xFFFF8000 from ToArgb, 0xFF8000 after the mask, and "#FF8000".
                item.Color = "#" + (dialog.Color.ToArgb() & 0x00FFFFFF).ToString("X6");
            }
        }

        /// <summary>
        /// Fills the clicked TextBox with the picked colour in both background and foreground, and
        /// writes its HTML form into the TextBox text.
        /// </summary>
        private void HiddenColor_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            dialog.CustomColors = standardTSColors;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                TextBox textBoxBorder = sender as TextBox;
                SolidColorBrush mySolidColorBrush = new SolidColorBrush(color);
                textBoxBorder.Background = mySolidColorBrush;
                textBoxBorder.Foreground = mySolidColorBrush;
                textBoxBorder.Text = ColorTranslator.ToHtml(dialog.Color);
            }
        }
    }
}

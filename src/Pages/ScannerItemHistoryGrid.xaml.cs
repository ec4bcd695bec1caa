/*
 * Shows one instrument's history in a DevExpress grid fed by a HistoryGridVM, registered under the
 * code in GlobalManager.HistoryGridVM in place of any earlier entry. Loading starts in the
 * constructor and is not awaited, so the window opens with the loading panel while rows arrive.
 * Ticked percentile levels become row colour bands on SP.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using UAClient.Models;

using Brush = System.Windows.Media.Brush;
using Format = DevExpress.Xpf.Core.ConditionalFormatting.Format;

namespace UAClient.Pages
{
    public partial class ScannerItemHistoryGrid : Window, INotifyPropertyChanged
    {
        readonly string code;
        readonly ScannerOptions options;
        private HistoryGridVM model;

        public event PropertyChangedEventHandler PropertyChanged;

        public ScannerItemHistoryGrid(string code, ScannerOptions options)
        {
            this.code = code;
            this.options = options;
            Title = "History for " + code;
            InitializeComponent();

            // Removing first means the Add below never meets an existing key; the newest window
            // takes over the entry.
            if (GlobalManager.HistoryGridVM.ContainsKey(code))
            {
                GlobalManager.HistoryGridVM.Remove(code);
            }

            model = new HistoryGridVM(code);
            // Not awaited: the method runs to its first await and returns. The rest runs when the
            // reply arrives, after the model has been registered and bound.
            getData();

            GlobalManager.HistoryGridVM.Add(code, model);

            // RealTimeSource relays changes in DataPoints to the grid, so rows that getData adds
            // later appear without resetting ItemsSource.
            grid.ItemsSource = new RealTimeSource() { DataSource = model.DataPoints };

            ApplyPercentileFormatConditions();
        }

        private void ApplyPercentileFormatConditions()
        {
            if (options?.PercentileLevels == null)
            {
                return;
            }

            StrikePercentileLevel previousLevel = null;

            // Ticked levels are taken in list order. The first gets an open-ended band, and each
            // later band is capped by the level before it. With 95 then 90 ticked, the rules are
            // SP >= 95 and 90 <= SP < 95.
            foreach (var level in options.PercentileLevels.Where(p => p.Ticked))
            {
                Format newFormat = new Format();
                newFormat.FontWeight = FontWeights.Bold;
                // level.Color must be a string that BrushConverter accepts, such as #rrggbb;
                // anything else throws here.
                newFormat.Background = (Brush)new BrushConverter().ConvertFrom(level.Color);
                newFormat.Foreground = (Brush)new BrushConverter().ConvertFrom("#ffffff");

                var newCondition = new FormatCondition() { FieldName = "SP", ApplyToRow = true, Format = newFormat };
                if (previousLevel == null)
                {
                    newCondition.Expression = CriteriaOperator.Parse("[SP] >= ?", level.Percentile).ToString();
                }
                else
                {
                    newCondition.Expression = CriteriaOperator.Parse("[SP] >= ? AND [SP] < ?", level.Percentile, previousLevel.Percentile).ToString();
                }

                view1.FormatConditions.Add(newCondition);

                previousLevel = level;
            }
        }

        private async Task<bool> getData()
        {
            try
            {
                ApiOperations api = new ApiOperations();
                var result = await api.GetStockHistory(code, options);
                foreach (var item in result)
                {
                    if (options.SubCategory.CatID == 5)
                    {
                        item.StrikeDate = DateTime.SpecifyKind(item.StrikeDate, DateTimeKind.Utc).ToLocalTime();
                    }
                    else
                    {
                        if (item.StrikeDate.Kind == DateTimeKind.Utc)
                        {
                            item.StrikeDate = item.StrikeDate.ToLocalTime();
                        }
                        else if (item.StrikeDate.Kind == DateTimeKind.Local)
                        {
                            //do nothing
                        }
                        else
                        {
                            item.StrikeDate = TimeZoneInfo.ConvertTimeToUtc(item.StrikeDate, TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")).ToLocalTime();
                        }
                    }

                    model.AddPoint(item);
                }

                // The panel is hidden only after every point is added; if the load throws, it
                // stays until the grid's data context changes.
                grid.ShowLoadingPanel = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            // Returns true even after a failure, which only shows a message.
            return true;
        }

        private void grid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            grid.ShowLoadingPanel = false;
        }
    }
}

/*
 * One scanner's state: its filter options, saved window geometry and two live lists, a leaderboard
 * of the latest strike per code and a history of codes that reached a ticked percentile level.
 * GlobalManager passes each incoming strike to AddData, which looks up the symbol, applies
 * Options.IsValid, normalizes the strike time to local, and then updates leaderboard, alert sound
 * and history together inside one callback passed to UI.Invoke. Afterwards the strike is copied to
 * any chart or history grid model registered for that code.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using UAClient.Common;

namespace UAClient.Models
{
    public class ScannerInfo
    {
        #region Properties
        public ScannerOptions Options { get; set; }
        public string Id = String.Empty;
        /// <summary>
        /// Both lists are kept out of JSON, so a saved scanner restores only options and layout and
        /// starts with empty lists.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<DataPoint> LeaderBoard = new ObservableCollection<DataPoint>();
        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<DataPoint> History = new ObservableCollection<DataPoint>();

        public double Left { get; set; }

        public double Top { get; set; }

        public Double Height { get; set; }

        public Double Width { get; set; }

        public Double TopRowHeight { get; set; }

        public Double BottomRowHeight { get; set; }
        public double MinPercentileValue { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// A new scanner gets a fresh GUID as Id and default options for the chosen subcategory.
        /// </summary>
        public ScannerInfo(StrikeInstrumentSubCategory SubCategory)
        {
            this.Id = Guid.NewGuid().ToString();
            this.Options = new ScannerOptions(SubCategory);
        }

        /// <summary>
        /// Leaves Id empty and Options null; Options must be assigned, for instance by JSON
        /// deserialization, before AddData runs.
        /// </summary>
        public ScannerInfo()
        {
        }

        #endregion

        #region Methods
        internal void AddData(UAStrikeInfo data)
        {
            if (data != null)
            {
                #region Get Symbols directly from memory
                // Linear search over all symbols; a strike for an unknown code is dropped before
                // any filter runs.
                var symbol = GlobalManager.Symbols.Where(x => x.Code == data.Code).FirstOrDefault();// Fetch Data
                #endregion
                if (symbol == null) return;
                if (!Options.IsValid(data, symbol)) return;

                #region Adjust DateTime
                //every scanner gets the same strike: a date already made local stays as it is
                if (Options.SubCategory.CatID == 5 && data.StrikeDate.Kind != DateTimeKind.Local)
                {
                    // With CatID 5 an unspecified time is taken as UTC.
                    data.StrikeDate = DateTime.SpecifyKind(data.StrikeDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    if (data.StrikeDate.Kind == DateTimeKind.Utc)
                    {
                        data.StrikeDate = data.StrikeDate.ToLocalTime();
                    }
                    else if (data.StrikeDate.Kind != DateTimeKind.Local)
                    {
                        // Any other unspecified time is read as US Eastern time, so 09:30 in
                        // January becomes 14:30 UTC and then the machine's local time.
                        data.StrikeDate = TimeZoneInfo.ConvertTimeToUtc(data.StrikeDate, TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time")).ToLocalTime();
                    }
                }
                #endregion

                #region Construct Datapoint
                var dataPoint = new DataPoint(data);
                dataPoint.SP = data.SP;
                #endregion

                try
                {
                    //LeaderBoard Code
                    #region Leaderboard logic
                    var level = Options.PercentileLevels.Where(l => l.Ticked && l.Percentile <= dataPoint.SP).FirstOrDefault();
                    // level is the first ticked level, in list order, whose Percentile is at or
                    // below SP; with levels 90 and 75 both ticked and SP 80 it is 75, and null
                    // means no ticked level was reached.
                    UI.Invoke(() =>
                    {
                        var leaderBoardPoint = this.LeaderBoard.Where(x => x.Code == data.Code).FirstOrDefault();
                        if (leaderBoardPoint == null)
                        {
                            // A new leaderboard row gets the fundamentals through the backing
                            // fields, so no change events fire before it is added, and inherits
                            // the alert count already gathered in History.
                            dataPoint._float = symbol?.Float ?? 0;
                            dataPoint._marketCapitalization = symbol?.MarketCapitalization ?? 0;
                            dataPoint._percentInstitutions = symbol?.PercentInstitutions ?? 0;
                            dataPoint._country = symbol?.Country ?? "";
                            var historicalPoint = this.History.Where(x => x.Code == data.Code).FirstOrDefault();

                            if (historicalPoint != null)
                            {
                                dataPoint.AlertCount = historicalPoint.AlertCount;
                            }

                            this.LeaderBoard.Add(dataPoint);
                            leaderBoardPoint = dataPoint;
                        }
                        else
                        {
                            leaderBoardPoint.Score = data.Score;
                            leaderBoardPoint.StrikeDate = data.StrikeDate;
                            leaderBoardPoint.Change = data.Change;
                            leaderBoardPoint.Price = data.Price;
                            leaderBoardPoint.Volume = data.Volume;
                            leaderBoardPoint.SP = dataPoint.SP;
                        }

                        // Sound acts as a latch: it clears when a strike falls below every ticked
                        // level and the tone plays only on the next crossing, so with a level of
                        // 75 and SP values 80, 85, 60, 82 it plays at 80 and 82. A Sound option of
                        // "no" keeps it silent.
                        if (leaderBoardPoint.Sound && level == null)
                        {
                            leaderBoardPoint.Sound = false;
                        }
                        if (!leaderBoardPoint.Sound && this.Options.Sound != "no" && level != null)
                        {
                            GlobalManager.AudioEngine.PlaySound(GlobalManager.Sounds[this.Options.Sound]);
                            leaderBoardPoint.Sound = true;
                        }

                        //History
                        #region History logic
                        if (level != null)
                        {
                            // Only strikes that reach a level enter History; each appends its time
                            // and raises UaxPeak to the highest alert count seen, while a new
                            // entry starts at one alert and peak one.
                            var point = History.Where(x => x.Code == data.Code).FirstOrDefault();
                            if (point != null)
                            {
                                point.Score = data.Score;
                                point.SP = data.SP;
                                point.StrikeDate = data.StrikeDate;
                                point.Change = data.Change;
                                point.Price = data.Price;
                                point.Volume = data.Volume;
                                point.AddAlertTimestamp(data.StrikeDate);
                                point.UaxPeak = Math.Max(point.UaxPeak, point.AlertCount);
                            }
                            else
                            {
                                var newPoint = new DataPoint(data);
                                newPoint.SP = dataPoint.SP;
                                newPoint._float = symbol?.Float ?? 0;
                                newPoint._marketCapitalization = symbol?.MarketCapitalization ?? 0;
                                newPoint._percentInstitutions = symbol?.PercentInstitutions ?? 0;
                                newPoint._country = symbol?.Country ?? "";

                                newPoint.AddAlertTimestamp(data.StrikeDate);
                                newPoint.UaxPeak = 1;
                                this.History.Add(newPoint);
                                point = newPoint;
                            }
                        }
                        #endregion 

                        //This code updates the strike count on the lead board only
                        var pointForAC = this.History.Where(x => x.Code == data.Code).FirstOrDefault();

                        // The leaderboard's AlertCount mirrors the History entry, so it changes
                        // only once the code has reached a level.
                        if (pointForAC != null)
                        {
                             leaderBoardPoint.AlertCount = pointForAC.AlertCount;
                        }
                    });
                    #endregion

                    //Send Info to Chart if available
                    if (GlobalManager.ChartModels.TryGetValue(data.Code, out ChartViewModel chart))
                    {
                        // Charts and grids each get a fresh DataPoint built after the time was
                        // made local; these calls run outside the UI.Invoke callback.
                        chart.AddNewPoint(new DataPoint(data));
                    }

                    if (GlobalManager.HistoryGridVM.TryGetValue(data.Code, out HistoryGridVM vm))
                    {
                        vm.AddNewPoint(new DataPoint(data));
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }
        #endregion
    }


}

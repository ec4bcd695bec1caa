/*
 * Keeps application-wide state in static members: loaded symbols, subcategories, every open
 * scanner and the chart and history-grid view models keyed by instrument code, plus the audio
 * engine and its preloaded sounds. AddDataToScanners is the entry point for each incoming strike:
 * it starts audio on first use and then hands the strike to every scanner, whose AddData forwards
 * it to the chart and grid models registered here. HistoryGridVM collects one code's points for a
 * grid on the UI thread and announces new ones through NewDataPoint.
 */
using NAudio.Extras;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UAClient.Common;
using UAClient.Pages;

namespace UAClient.Models
{
    public static class GlobalManager
    {

        public static List<UASymbols> Symbols { get; set; }
        public static AudioPlaybackEngine AudioEngine = null;
        public static Dictionary<String, ScannerInfo> Scanners = new Dictionary<string, ScannerInfo>();
        public static Dictionary<String, ChartViewModel> ChartModels = new Dictionary<String, ChartViewModel>();
        public static Dictionary<String, HistoryGridVM> HistoryGridVM = new Dictionary<String, HistoryGridVM>();

        public static List<StrikeInstrumentSubCategory> SubCategories = new List<StrikeInstrumentSubCategory>();

        /// <summary>
        /// Keyed by the names that ScannerOptions.Sound holds; ScannerInfo indexes this directly,
        /// so a sound name with no entry throws KeyNotFoundException there.
        /// </summary>
        public static Dictionary<string, CachedSound> Sounds = new Dictionary<string, CachedSound>();

        public static void AddDataToScanners(UAStrikeInfo data)
        {
            #region Load Audio Engine
            // Audio starts lazily at 44100 Hz stereo on the first strike. The engine is assigned
            // before the sounds load, so if a load throws, the engine stays set, the remaining
            // sounds are absent and later calls do not retry.
            if (AudioEngine == null)
            {
                try
                {
                    AudioEngine = new AudioPlaybackEngine(44100, 2);
                    String currPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    Sounds.Add("chirp",  new CachedSound(System.IO.Path.Combine(currPath, "Resources/Sounds/chirp/D1.mp3")));
                    Sounds.Add("geiger", new CachedSound(System.IO.Path.Combine(currPath, "Resources/Sounds/geiger/D1.mp3")));
                    Sounds.Add("jpop",   new CachedSound(System.IO.Path.Combine(currPath, "Resources/Sounds/jpop/D1.mp3")));
                    Sounds.Add("snap",   new CachedSound(System.IO.Path.Combine(currPath, "Resources/Sounds/snap/D1.mp3")));
                    Sounds.Add("string", new CachedSound(System.IO.Path.Combine(currPath, "Resources/Sounds/string/D1.mp3")));
                }
                catch (Exception ex) { }
            }
            #endregion

           
            // Iterates a copy so that scanners opened or closed while strikes are being delivered
            // do not invalidate the enumeration.
            foreach (var scannerPair in Scanners.ToList())
            {
                scannerPair.Value.AddData(data);
            }
        }
    }

    public class HistoryGridVM
    {
        private const int MaxPointCount = 3000;

        public string Code { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<HistoryGridDataPoint> DataPoints { get; } = new System.Collections.ObjectModel.ObservableCollection<HistoryGridDataPoint>();

        public HistoryGridVM(string code)
        {
            this.Code = code;
        }

        public event EventHandler NewDataPoint;

        internal void AddPoint(DataPoint item)
        {
            // Runs synchronously on the UI thread because the ObservableCollection is bound to a
            // view; a point whose StrikeDate equals one already held is ignored, so repeated
            // deliveries of the same strike add nothing.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var pt = new HistoryGridDataPoint(item.StrikeDate, item.SP, item.Change, item.Score, item.Price);
                var alreadyContainsPoint = this.DataPoints.Count(x => x.StrikeDate == pt.StrikeDate);
                if (alreadyContainsPoint == 0)
                {
                    this.DataPoints.Add(pt);
                }
            });
        }

        /// <summary>
        /// Same de-duplication as AddPoint, but a point that is actually added is also published
        /// through NewDataPoint, still on the UI thread.
        /// </summary>
        internal void AddNewPoint(DataPoint item)
        {

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var pt = new HistoryGridDataPoint(item.StrikeDate, item.SP, item.Change, item.Score, item.Price);
                var alreadyContainsPoint = this.DataPoints.Count(x => x.StrikeDate == pt.StrikeDate);
                if (alreadyContainsPoint == 0)
                {
                    this.DataPoints.Add(pt);
                    var evtArgs = new NewDataPointEventArgs();
                    evtArgs.point = pt;
                    this.NewDataPoint?.Invoke(this, evtArgs);
                }
            });
        }
    }

    public class HistoryGridDataPoint
    {
        public DateTime StrikeDate { get; set; }

        public double SP { get; set; }

        public double Change { get; set; }

        public double Score { get; set; }

        public double Price { get; set; }

        public HistoryGridDataPoint(DateTime StrikeDate, double SP, double Change, double Score, double Price)
        {
            this.StrikeDate = StrikeDate;
            this.SP = SP;
            this.Score = Score;
            this.Change = Change;
            this.Price = Price;
        }
    }

    public class NewDataPointEventArgs : EventArgs
    {
        public HistoryGridDataPoint point { get; set; }

        public NewDataPointEventArgs()
        {
           
        }
    }
}

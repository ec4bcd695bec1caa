/*
 * Holds one instrument's chart series and adds history or live points to it on the UI thread. A
 * point is skipped when its Unix-second timestamp is already present. AddPoint fills the series
 * silently; AddNewPoint also raises NewDataPoint, so an open chart can push that single point.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace UAClient.Models
{
    public class ChartViewModel
    {
        private const int MaxPointCount = 3000;
        public string Code { get; set; }
        public event EventHandler? NewDataPoint;

        public ObservableCollection<ChartDataPoint> DataPoints { get; } = new ObservableCollection<ChartDataPoint>();

        public ChartViewModel(string code)
        {
            Code = code;
        }


        internal void AddPoint(DataPoint item)
        {
            // Ensure thread-safe property updates
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The DateTimeOffset constructor uses the local offset for Local and Unspecified
                // kinds and zero for Utc. At UTC+2, 12:00 Local gives the second for 10:00 UTC.
                var saveDate = new DateTimeOffset(item.StrikeDate);
                var point = new ChartDataPoint(saveDate.ToUnixTimeSeconds(), item.SP, item.Change, item.Score);
                // Duplicates are matched at one-second precision by a linear scan. Of two readings
                // in the same second only the first is kept, and each add costs one pass over the
                // series.
                if (DataPoints.Count(x => x.time == point.time) == 0)
                {
                    DataPoints.Add(point);
                }
            });
        }

        internal void AddNewPoint(DataPoint item)
        {
            // Ensure thread-safe property updates
            Application.Current.Dispatcher.Invoke(() =>
            {
                var saveDate = new DateTimeOffset(item.StrikeDate);
                var point = new ChartDataPoint(saveDate.ToUnixTimeSeconds(), item.SP, item.Change, item.Score);
                if (DataPoints.Count(x => x.time == point.time) == 0)
                {
                    DataPoints.Add(point);
                    NewDataEventArgs eventArgs = new NewDataEventArgs();
                    eventArgs.point = point;
                    NewDataPoint?.Invoke(this, eventArgs);
                }
            });
        }
    }

    public class ChartDataPoint
    {
        public long time { get; set; }
        public double value { get; set; }
        public double value2 { get; set; }
        public double change { get; set; }

        /// <summary>
        /// The parameter order is time, value, change, value2, unlike the property order. The
        /// callers above pass SP, Change, Score, so Score lands in value2.
        /// </summary>
        public ChartDataPoint(long time, double value, double change, double value2)
        {
            this.time = time;
            this.value = value;
            this.value2 = value2;
            this.change = change;
        }
    }

    public class NewDataEventArgs : EventArgs
    {
        public ChartDataPoint point { get; set; }
    }
}

/*
 * Holds one instrument's latest strike values, its symbol fundamentals and a rolling list of alert
 * times as a bindable row. Each setter stores into a backing field and raises PropertyChanged, and
 * setters that feed a formatted display property raise that name too. ScannerInfo builds these
 * from incoming strikes and drives the alert counters through AddAlertTimestamp, while
 * PruneOldAlerts trims the list against the clock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UAClient.Common;

namespace UAClient.Models
{
    /// <summary>
    /// Null members are left out when the object is serialized with Json.NET.
    /// </summary>
    [Newtonsoft.Json.JsonObject(ItemNullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public class DataPoint : INotifyPropertyChanged
    {
        #region members
        private int _Id = 0;
        /// <summary>
        /// Backing fields are public so callers can set them without raising PropertyChanged;
        /// ScannerInfo does so for the fundamentals before adding a point to a list.
        /// </summary>
        public double _score = 0;
        public double _sp = 0;
        public double _change = 0;
        public double _price = 0;
        public Int64 _volume = 0;
        public string _Code = String.Empty;
        public DateTime _strikeDate;
        public DateTime _removalDate;
        public Boolean Sound = false;
        public decimal _float = 0;
        public decimal _marketCapitalization = 0;
        public decimal _percentInstitutions = 0;
        public string _country;
        public DateTime? _floatLastUpdated = null;
        #endregion

        #region Properties


        public DataPoint()
        {

        }

        /// <summary>
        /// Copies a strike through the setters; on a new object no handler is attached yet, so
        /// those events reach nobody.
        /// </summary>
        public DataPoint(UAStrikeInfo data)
        {
            this.Id = 10;
            this.Code = data.Code;
            this.Score = data.Score;
            this.StrikeDate = data.StrikeDate;
            this.RemoveDate = data.StrikeDate;
            this.Volume = data.Volume;
            this.Change = data.Change;
            this.Price = data.Price;
            this.SP = data.SP;
        }

        public int Id { get => _Id; set { _Id = value; NotifyPropertyChanged("Id"); } }
        public string Code { get => _Code; set { _Code = value; NotifyPropertyChanged("Code"); } }
        public double Score { get => _score; set { _score = value; NotifyPropertyChanged("Score"); } }
        public double SP { get => _sp; set { _sp = value; NotifyPropertyChanged("Percentile"); } }
        /// <summary>
        /// Also announces VolumeDisplay, which is recomputed from _volume on every read and would
        /// otherwise show stale text.
        /// </summary>
        public Int64 Volume { get => _volume; set { _volume = value; NotifyPropertyChanged("Volume"); NotifyPropertyChanged("VolumeDisplay"); } }
        public string VolumeDisplay { get { return Utils.minifyLong(_volume); } }
        /// <summary>
        /// Rounds on read only: a stored 3.14159 reads as 3.14 while the field keeps full
        /// precision.
        /// </summary>
        public double Change { get => Math.Round(_change,2); set { _change = value; NotifyPropertyChanged("Change"); } }
        public double Price { get => _price; set { _price = value; NotifyPropertyChanged("Price"); } }
        public DateTime StrikeDate { get => _strikeDate; set { _strikeDate = value; NotifyPropertyChanged("StrikeDate"); } }
        public DateTime RemoveDate { get => _removalDate; set { _removalDate = value; NotifyPropertyChanged("RemoveDate"); } }
        public decimal Float { 
            get => _float; 
            set 
            { 
                _float = value; 
                NotifyPropertyChanged("Float"); 
                NotifyPropertyChanged("FloatSharesDisplay"); 
            } 
        }
        public string FloatSharesDisplay { get { return Utils.minifyKMB(_float); } }
        public decimal MarketCapitalization 
        { 
            get => _marketCapitalization; 
            set 
            { 
                 _marketCapitalization = value; 
                NotifyPropertyChanged("MarketCapitalization");
                NotifyPropertyChanged("MarketCapitalizationDisplay");
            } 
        }
        public string MarketCapitalizationDisplay { get { return Utils.minifyKMB(_marketCapitalization); } }
        public decimal PercentInstitutions { get => Math.Round(_percentInstitutions, 3); set { _percentInstitutions = value; NotifyPropertyChanged("PercentInstitutions"); } }
        public string Country { get => _country; set { _country = value; NotifyPropertyChanged("Country"); } }
        public int _alertCount = 0;
        public int AlertCount { get => _alertCount; set { _alertCount = value; NotifyPropertyChanged("AlertCount"); } }
        public int _uaxPeak = 0;
        public int UaxPeak { get => _uaxPeak; set { _uaxPeak = value; NotifyPropertyChanged("UaxPeak"); } }


        /// <summary>
        /// AlertCount is resynced to this list's length by the two methods below.
        /// </summary>
        public List<DateTime> AlertTimestamps = new List<DateTime>();
        private int _alertTrend;

        /// <summary>
        /// Left out of JSON, so a reloaded point starts with a trend of zero.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int AlertTrend {
            get => _alertTrend;
            set
            {
                _alertTrend = value;
                NotifyPropertyChanged("AlertTrend");
                NotifyPropertyChanged("AlertTrendSign");
            } }

        [Newtonsoft.Json.JsonIgnore]
        public int AlertTrendSign { get { return Math.Sign(_alertTrend); } }


        /// <summary>
        /// The trend turns to 1 only when the new list length exceeds the previous AlertCount: a
        /// count of 2 with the list growing to 3 sets it, while a count set higher elsewhere is
        /// just overwritten.
        /// </summary>
        public void AddAlertTimestamp(DateTime timestamp)
        {
            AlertTimestamps.Add(timestamp);
            Int32 prevCount = this.AlertCount;
            this.AlertCount = AlertTimestamps.Count;
            if (AlertCount > prevCount)
                this.AlertTrend = 1;
        }

        /// <summary>
        /// Drops timestamps strictly earlier than local now minus the interval, so at 10:00 with 5
        /// minutes anything before 09:55 goes; a falling count sets the trend to -1.
        /// </summary>
        public void PruneOldAlerts(Int32 intervalMinutes)
        {
            Int32 prevCount = this.AlertCount;
            DateTime cutoff = DateTime.Now.AddMinutes(-intervalMinutes);
            AlertTimestamps.RemoveAll(t => t < cutoff);
            this.AlertCount = AlertTimestamps.Count;
            if (AlertCount < prevCount)
                this.AlertTrend = -1;
        }

        private string _alertTimes;
        public string AlertTimes { get => _alertTimes; set => _alertTimes = value; }

       

        /// <summary>
        /// Unlike the properties above, this raises no change notification.
        /// </summary>
        public Int32 TotalAlertCount { get; set; }


        public DateTime? FloatLastUpdated { 
            get => _floatLastUpdated; 
            set 
            { 
                _floatLastUpdated = value;
                NotifyPropertyChanged("FloatLastUpdated");
            } 
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no handler attached nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

    }
}

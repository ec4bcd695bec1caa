/*
 * Holds the thresholds one scanner uses to decide which strikes it shows. The constructor sets
 * general defaults, SetDefaults replaces several of them by subcategory ID and copies that
 * subcategory's percentile levels from GlobalManager.SubCategories, and IsValid runs a strike and
 * its symbol through each check in turn, returning false at the first that fails. Zero or sentinel
 * ranges mean no restriction.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UAClient.Models
{
    public class ScannerOptions
    {
        public Int32 MinScore { get; set; }
        public String Filters { get; set; } = String.Empty;
        public List<String> _FiltersList;
        /// <summary>
        /// Parsed from Filters on first read by removing spaces and splitting on commas, so "aapl,
        /// msft" becomes aapl and msft; an empty Filters yields an empty list. The result is
        /// cached, so later changes to Filters are not picked up while _FiltersList is set.
        /// </summary>
        public List<String> FiltersList
        {
            get
            {

                if (_FiltersList == null)
                {
                    _FiltersList = new List<String>();
                    if (!String.IsNullOrEmpty(Filters))
                    {
                        _FiltersList = Filters.Replace(" ", "").Split(',').ToList();
                    }
                }
                return _FiltersList;
            }
        }
        public Int32 AlertScore { get; set; }
        public Double MinVol { get; set; }

        public Double MinPrice { get; set; }

        public Double MaxPrice { get; set; }

        public Double MinPerChange { get; set; }

        public Boolean StayOnTop { get; set; }

        public Int32 HInterval { get; set; }  // Historical interval in minutes
        public Int32 HotInterval { get; set; }

        public String Sound { get; set; }


        public decimal MarketCapFrom { get; set; }
        public decimal MarketCapTo { get; set; }

        public decimal FloatFrom { get; set; }
        public decimal FloatTo { get; set; }

        public double MinPercentile { get; set; }

        public List<StrikePercentileLevel> PercentileLevels { get; set; }

        public StrikeInstrumentSubCategory SubCategory { get; set; }


        

        public ScannerOptions(StrikeInstrumentSubCategory subCategory)
        {
            this.MinScore = 1;
            this.AlertScore = 20;
            this.MinVol = 100000;
            this.MinPrice = 0;
            this.MaxPrice = 9999999;
            this.MarketCapFrom = 0;
            this.MarketCapTo = 10000000000;

            this.FloatFrom = 0;
            this.FloatTo = 999999999999;


            this.MinPerChange = 0;
            this.StayOnTop = false;
            this.HInterval = 1440;
            this.HotInterval = 5;
            this.Sound = "jpop";
            this.SubCategory = subCategory;

            // Without a subcategory the options fall back to ID 4, CatID 3 with an empty symbol
            // list, which IsValid treats as allowing every symbol in that category.
            if (this.SubCategory == null)
            {
                this.SubCategory = new StrikeInstrumentSubCategory();
                this.SubCategory.ID = 4;
                this.SubCategory.CatID = 3;
                this.SubCategory.Name = "All US Stocks";
                this.SubCategory.Symbols = new List<Int32>();
            }
        }

        /// <summary>
        /// Resets volume and hot interval first, then applies the branch for the subcategory ID;
        /// branches 33 to 37 change volume, market cap and price ranges but leave MinScore and
        /// AlertScore as they were.
        /// </summary>
        public void SetDefaults()
        {
            this.MinVol = 0;
            this.HotInterval = 5;
            if (this.SubCategory.CatID == 3)
            {
                this.MinVol = 10000;
            }
            if (this.SubCategory.ID == 1 || this.SubCategory.ID == 2 || this.SubCategory.ID == 3)
            {
                this.MinScore = 1;
                this.AlertScore = 15;
            }
            else if (this.SubCategory.ID == 4)
            {
                this.MinScore = 1;
                this.AlertScore = 20;
            }
            else if (this.SubCategory.ID == 33)
            {
                this.MinVol = 100000;
                this.MarketCapFrom = 0;
                this.MarketCapTo = 10000000;
                this.MinPrice = .05;
                this.MaxPrice = 2;
            }
            else if (this.SubCategory.ID == 34)
            {
                this.MinVol = 200000;
                this.MarketCapFrom = 10000000;
                this.MarketCapTo = 300000000;
                this.MinPrice = .5;
                this.MaxPrice = 10;
            }
            else if (this.SubCategory.ID == 35)
            {
                this.MinVol = 1000000;
                this.MarketCapFrom = 300000000;
                this.MarketCapTo = 1000000000;
                this.MinPrice = 2;
                this.MaxPrice = 25;
            }
            else if (this.SubCategory.ID == 36)
            {
                this.MinVol = 2000000;
                this.MarketCapFrom = 1000000000;
                this.MarketCapTo = 10000000000;
                this.MinPrice = 5;
                this.MaxPrice = 9999999;
            }
            else if (this.SubCategory.ID == 37)
            {
                this.MinVol = 500000;
                this.MarketCapFrom = 0;
                this.MarketCapTo = 10000000000;
                this.MinPrice = 0;
                this.MaxPrice = 9999999;
            }
            else
            {
                this.MinScore = 1;
                this.AlertScore = 3;
            }

            // First throws InvalidOperationException when no loaded subcategory has this ID. The
            // levels are deep-copied through a JSON round trip so ticking a level here does not
            // alter the shared subcategory, whereas AllLevels is shared.
            var fullSubCategory = GlobalManager.SubCategories.Where(x => x.ID == this.SubCategory.ID).First();
            this.PercentileLevels = JsonConvert.DeserializeObject<List<StrikePercentileLevel>>(JsonConvert.SerializeObject(fullSubCategory.Levels));
            this.SubCategory.AllLevels = fullSubCategory.AllLevels;
        }

        internal bool IsValid(UAStrikeInfo data, UASymbols symbol)
        {
            if (symbol == null) return false;

            // Filter entries are upper-cased before comparing, so they match only codes that
            // arrive in upper case.
            if (FiltersList.Count > 0)
            {
                if (!FiltersList.Exists(s => s.ToUpper() == data.Code)) return false;
            }

            if (data.CatID != this.SubCategory.CatID)
            {
                return false;
            }

            if (this.SubCategory.Symbols.Count > 0)
            {
                if (!this.SubCategory.Symbols.Contains(symbol.ID))
                {
                    return false;
                }
            }

            if (data.Score < this.MinScore) return false; // Basic filter

            // A volume of zero or less passes, so strikes without volume are not filtered out.
            if (data.Volume < this.MinVol && data.Volume > 0) return false;

            // Both bounds at zero or below reset to the 0 to 10,000,000,000 pair, which the next
            // check treats as no market-cap filter; this writes back to the options.
            if (MarketCapFrom <= 0 && MarketCapTo <= 0)
            {
                MarketCapFrom = 0;
                MarketCapTo = 10000000000;
            }
            else if (MarketCapFrom > MarketCapTo)
            {
                return false;
            }

            // Any other range demands a known cap inside it, inclusive: with 10,000,000 to
            // 300,000,000 a cap of 5,000,000 or a null cap is rejected.
            if ((MarketCapFrom != 0) || (MarketCapTo != 10000000000))
            {
                if (symbol.MarketCapitalization == null || symbol.MarketCapitalization < MarketCapFrom || symbol.MarketCapitalization > MarketCapTo) return false;
            }

            // Float works the same way with 0 to 999,999,999,999 as the open range, but a reversed
            // pair is not rejected here; it simply matches no symbol.
            if (FloatFrom == 0 && FloatTo == 0)
            {
                FloatFrom = 0;
                FloatTo = 999999999999;
            }

            if ((FloatFrom != 0) || (FloatTo != 999999999999))
            {
                if (symbol.Float == null || symbol.Float < FloatFrom || symbol.Float > FloatTo) return false;
            }

            // The move must be at least MinPerChange in either direction: with 5, changes of 3 and
            // -3 fail while 5 and -6 pass.
            if (MinPerChange > 0)
            {
                if (data.Change >= 0 && data.Change < MinPerChange) return false;
                if (data.Change < 0 && data.Change > (MinPerChange * -1)) return false;
            }
            if (data.Price < MinPrice || data.Price > MaxPrice) return false;


            return true;
        }
    }
}

/*
 * Plain data shapes for symbols and instrument categories.
 */
using System;
using System.Collections.Generic;

namespace UAClient.Models
{
    public class UASymbols
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int CatID { get; set; }


        public string Code { get; set; }

        public List<int> SubCategories { get; set; }

        /// <summary>
        /// Fundamentals are nullable; ScannerOptions.IsValid rejects a null value whenever a
        /// market-cap or float range is active.
        /// </summary>
        public Decimal? Float { get; set; }

        public DateTime? FloatLastUpdated { get; set; }

        public decimal? MarketCapitalization { get; set; }

        public decimal? PercentInstitutions { get; set; }

        public string Country { get; set; }
    }

    public class StrikeInstrumentCategory
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public String ImageSource
        {
            get
            {
                // The icon path comes from the ID, so ID 7 gives /Resources/Icons/7.png.
                return $"/Resources/Icons/{this.ID}.png";
            }
        }

        public List<StrikeInstrumentSubCategory> SubCategories { get; set; }
    }
}

/*
 * Holds percentile data per sub-category and the alert levels defined by percentiles.
 */
using System;

namespace UAClient.Models
{
    public class StrikeSubCategoryPercentile
    {
        public int SubCatID { get; set; }
        public double Percentile { get; set; }
        public double UAX { get; set; }
        public DateTime RefreshedOn { get; set; }
    }

    public class StrikePercentileLevel
    {
        public int ID { get; set; }
        public double Percentile { get; set; }
        /// <summary>
        /// Built from Percentile, so 95 gives "UAX 95th % Alert:"; the empty setter discards any
        /// assigned value.
        /// </summary>
        public string LevelName { get { return $"UAX {Percentile}th % Alert:"; } set { } }
        public bool Ticked { get; set; }
        public string Color { get; set; }
        public string Sound { get; set; }
    }
}

/*
 * Carries one instrument's strike reading: its score, change, price, volume, trend, date, category
 * ID and current bar.
 */
using System;

namespace UAClient.Models
{
    public class UAStrikeInfo
    {
        public string Code { get; set; }
        public double Score { get; set; }
        public double Change { get; set; }
        public double Price { get; set; }
        public long Volume { get; set; }
        public string Trend { get; set; }
        public DateTime StrikeDate { get; set; }
        public int CatID { get; set; }
        public DataPoint CurrenBar { get; set; }
        public double SP { get; set; }
    }
}

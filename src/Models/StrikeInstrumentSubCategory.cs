/*
 * Holds one instrument sub-category whose symbol IDs arrive as a comma-separated string in SIDs
 * and are read as a parsed integer list, alongside its percentile alert levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UAClient.Models
{
    public class StrikeInstrumentSubCategory
    {
        public int ID { get; set; }
        public int CatID { get; set; }
        public string Name { get; set; }
        public string SIDs { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        private List<int> symbols;
        [System.Text.Json.Serialization.JsonIgnore]
        public List<int> Symbols
        {
            // Parsed on the first read and then cached, so later changes to SIDs are not picked up
            // unless the setter replaces the list. E.g. "12, 7,30" gives [12, 7, 30]; an empty
            // entry or a non-number makes int.Parse throw.
            get
            {
                if (symbols == null)
                {
                    if (!string.IsNullOrEmpty(SIDs))
                    {
                        symbols = SIDs.Split(',').Select(x => int.Parse(x.Trim())).ToList();
                    }
                    else
                        symbols = new List<int>();
                }
                return symbols;
            }
            set
            {
                symbols = value;
            }
        }

        public List<StrikePercentileLevel> Levels { get; set; }

        public List<double> AllLevels { get; set; }
    }
}

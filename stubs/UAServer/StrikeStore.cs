// Stand-in for the Unusual Activity API server's market data: the categories, subcategories with their
// levels, and symbols of uadata.json, and the strikes it has received, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UAServer
{
    public class Strike
    {
        public string Code { get; set; }
        public double Score { get; set; }
        public double Change { get; set; }
        public double Price { get; set; }
        public long Volume { get; set; }
        public string Trend { get; set; }
        public DateTime StrikeDate { get; set; }
        public int CatID { get; set; }
        public double SP { get; set; }

        public object ToPoint(string alertTimes, int totalAlertCount)
        {
            return new { Code, Score, SP, Change, Price, Volume, StrikeDate, AlertTimes = alertTimes, TotalAlertCount = totalAlertCount };
        }
    }

    /// <summary>ScannerOptions as the client sends them, as JSON text, with the members that history reads.</summary>
    public record HistoryRequest(string Options, string Symbol)
    {
        public ScannerQuery Query { get; } = JsonSerializer.Deserialize<ScannerQuery>(Options, JsonSerializerOptions.Web);
    }

    public record ScannerQuery(int HInterval, double MinPercentile, SubCategoryQuery SubCategory);

    public record SubCategoryQuery(int ID, int CatID, List<int> Symbols);

    public class MarketData
    {
        public JsonArray Categories { get; private set; }
        public JsonArray SubCategories { get; private set; }
        public JsonArray Symbols { get; private set; }
        public Dictionary<string, int> SymbolIds { get; private set; }

        public static MarketData Load(string path)
        {
            var file = JsonNode.Parse(File.ReadAllText(path));
            var data = new MarketData
            {
                Categories = file["Categories"].AsArray(),
                Symbols = file["Symbols"].AsArray(),
            };
            data.SubCategories = new JsonArray(data.Categories.SelectMany(c => c["SubCategories"].AsArray()).Select(s => s.DeepClone()).ToArray());
            data.SymbolIds = data.Symbols.ToDictionary(s => (string)s["Code"], s => (int)s["ID"]);
            return data;
        }
    }

    public class StrikeStore
    {
        private readonly List<(DateTime Received, Strike Strike)> strikes = new List<(DateTime, Strike)>();

        public void Add(IEnumerable<Strike> received)
        {
            lock (strikes)
            {
                strikes.AddRange(received.Select(s => (DateTime.UtcNow, s)));
            }
        }

        /// <summary>The strikes received within HInterval minutes, of the subcategory's category and, where it lists symbols, those.</summary>
        public List<Strike> Recent(ScannerQuery query, MarketData data)
        {
            var since = DateTime.UtcNow.AddMinutes(-query.HInterval);
            var symbols = query.SubCategory.Symbols ?? new List<int>();
            lock (strikes)
            {
                return strikes.Where(r => r.Received >= since && r.Strike.CatID == query.SubCategory.CatID)
                    .Select(r => r.Strike)
                    .Where(s => symbols.Count == 0 || (data.SymbolIds.TryGetValue(s.Code, out var id) && symbols.Contains(id)))
                    .ToList();
            }
        }
    }
}

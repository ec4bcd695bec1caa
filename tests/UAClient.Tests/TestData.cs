/*
 * Fills GlobalManager with two symbols and three subcategories, and builds subcategories and
 * strikes on demand for the tests. Parallel test runs are turned off for the whole assembly
 * because these lists, the scanner list and the client settings are static state shared by every
 * test.
 */
using System;
using System.Collections.Generic;
using UAClient.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UAClient.Tests
{
    /// <summary>
    /// The symbols and subcategories that login would load into GlobalManager.
    /// </summary>
    internal static class TestData
    {
        public static void LoadGlobals()
        {
            // Scanners is emptied so that no scanner left by an earlier test is still registered.
            GlobalManager.Scanners.Clear();
            GlobalManager.Symbols = new List<UASymbols>
            {
                new UASymbols { ID = 1, Code = "AAA", CatID = 3, SubCategories = new List<int> { 4, 34 }, Float = 50000000, MarketCapitalization = 500000000 },
                new UASymbols { ID = 2, Code = "BBB", CatID = 3, SubCategories = new List<int> { 4 } },
            };
            GlobalManager.SubCategories = new List<StrikeInstrumentSubCategory>
            {
                SubCategory(4, 3),
                SubCategory(34, 3),
                SubCategory(7, 1),
            };
        }

        public static StrikeInstrumentSubCategory SubCategory(int id, int catId)
        {
            // Every call returns a new object with the same two levels, 95 ticked and 90 not, so
            // callers can change it freely.
            return new StrikeInstrumentSubCategory
            {
                ID = id,
                CatID = catId,
                Name = "Sub " + id,
                Levels = new List<StrikePercentileLevel>
                {
                    new StrikePercentileLevel { ID = 1, Percentile = 95, Ticked = true, Color = "#cc0000", Sound = "jpop" },
                    new StrikePercentileLevel { ID = 2, Percentile = 90, Ticked = false, Color = "#b70000", Sound = "jpop" },
                },
                AllLevels = new List<double> { 90, 95 },
            };
        }

        public static UAStrikeInfo Strike(string code, double sp)
        {
            // These values pass untouched ScannerOptions, so a test changes one field to trip one
            // rule.
            return new UAStrikeInfo { Code = code, CatID = 3, Score = 5, Volume = 200000, Price = 10, Change = 3, SP = sp, StrikeDate = DateTime.UtcNow };
        }
    }
}

/*
 * Checks the scanner option rules against the symbols and subcategories from TestData. It covers
 * which defaults SetDefaults picks for a subcategory, which strikes IsValid refuses, and how
 * DataPoint counts and prunes alert times. Each case changes one field on fresh options or a fresh
 * strike, so only one rule can cause a refusal.
 */
using System;
using System.Linq;
using UAClient.Models;
using Xunit;

namespace UAClient.Tests
{
    public class ScannerRulesTests
    {
        public ScannerRulesTests()
        {
            // xUnit builds a new instance for every test, so the shared GlobalManager lists are
            // reset before each test and edits cannot leak between tests.
            TestData.LoadGlobals();
        }

        [Fact]
        public void SetDefaults_TakesTheSubcategoryRulesAndACopyOfItsLevels()
        {
            var penny = new ScannerOptions(TestData.SubCategory(34, 3));
            penny.SetDefaults();
            Assert.Equal(200000, penny.MinVol);
            Assert.Equal(10000000m, penny.MarketCapFrom);
            Assert.Equal(300000000m, penny.MarketCapTo);
            Assert.Equal(0.5, penny.MinPrice);
            Assert.Equal(10, penny.MaxPrice);
            Assert.Equal(new[] { 95.0, 90.0 }, penny.PercentileLevels.Select(l => l.Percentile));
            // Editing the first level held by the options must leave subcategory 34 in
            // GlobalManager at 95.
            penny.PercentileLevels[0].Percentile = 50;
            Assert.Equal(95, GlobalManager.SubCategories.First(s => s.ID == 34).Levels[0].Percentile);

            // With no subcategory the all-US defaults apply, and SubCategory is still filled, with
            // levels 90 and 95 in AllLevels.
            var allUs = new ScannerOptions(null);
            allUs.SetDefaults();
            Assert.Equal(10000, allUs.MinVol);
            Assert.Equal(20, allUs.AlertScore);
            Assert.Equal(new[] { 90.0, 95.0 }, allUs.SubCategory.AllLevels);

            // A subcategory other than 34, here 7 of category 1, gets no volume floor and an alert
            // score of 3.
            var other = new ScannerOptions(TestData.SubCategory(7, 1));
            other.SetDefaults();
            Assert.Equal(0, other.MinVol);
            Assert.Equal(3, other.AlertScore);
        }

        [Fact]
        public void IsValid_RefusesAStrikeThatAnyRuleRules()
        {
            var symbol = GlobalManager.Symbols[0];
            Func<ScannerOptions> options = () => new ScannerOptions(null);
            Func<UAStrikeInfo> strike = () => TestData.Strike("AAA", 50);

            // Options that SetDefaults never touched accept AAA's strike, but without a symbol the
            // strike is refused.
            Assert.True(options().IsValid(strike(), symbol));
            Assert.False(options().IsValid(strike(), null));

            var filtered = options();
            filtered.Filters = "bbb, ccc";
            Assert.False(filtered.IsValid(strike(), symbol));
            filtered.Filters = "ccc, aaa";
            // The parsed filter list is kept in _FiltersList, so it is cleared to make the new
            // Filters text count; "aaa" then matches code AAA despite the case and the space after
            // the comma.
            filtered._FiltersList = null;
            Assert.True(filtered.IsValid(strike(), symbol));

            var otherCategory = strike();
            otherCategory.CatID = 5;
            Assert.False(options().IsValid(otherCategory, symbol));

            var otherSymbols = options();
            otherSymbols.SubCategory.Symbols = new System.Collections.Generic.List<int> { 2 };
            Assert.False(otherSymbols.IsValid(strike(), symbol));

            var lowScore = strike();
            lowScore.Score = 0;
            Assert.False(options().IsValid(lowScore, symbol));

            var lowVolume = strike();
            lowVolume.Volume = 50000;
            Assert.False(options().IsValid(lowVolume, symbol));
            // A volume of 50000 is refused but 0 passes, so a strike with no volume skips the
            // volume floor.
            lowVolume.Volume = 0;
            Assert.True(options().IsValid(lowVolume, symbol));

            var capsCrossed = options();
            capsCrossed.MarketCapFrom = 1000000000;
            capsCrossed.MarketCapTo = 300000000;
            Assert.False(capsCrossed.IsValid(strike(), symbol));

            // AAA's cap of 500 million lies above 300 million, and BBB, with no cap set, fails the
            // range as well.
            var smallCaps = options();
            smallCaps.MarketCapTo = 300000000;
            Assert.False(smallCaps.IsValid(strike(), symbol));
            Assert.False(smallCaps.IsValid(strike(), GlobalManager.Symbols[1]));

            var noCaps = options();
            noCaps.MarketCapFrom = 0;
            noCaps.MarketCapTo = 0;
            Assert.True(noCaps.IsValid(strike(), symbol));

            var smallFloat = options();
            smallFloat.FloatTo = 10000000;
            Assert.False(smallFloat.IsValid(strike(), symbol));

            var bigMove = options();
            // The change is judged by size: 3 and -3 fall short of 5, while -6 passes.
            bigMove.MinPerChange = 5;
            Assert.False(bigMove.IsValid(strike(), symbol));
            var drop = strike();
            drop.Change = -3;
            Assert.False(bigMove.IsValid(drop, symbol));
            drop.Change = -6;
            Assert.True(bigMove.IsValid(drop, symbol));

            var cheap = options();
            cheap.MaxPrice = 5;
            Assert.False(cheap.IsValid(strike(), symbol));
            cheap.MaxPrice = 9999999;
            cheap.MinPrice = 20;
            Assert.False(cheap.IsValid(strike(), symbol));
        }

        [Fact]
        public void DataPoint_CountsAlertsAndPrunesThoseOlderThanTheHotInterval()
        {
            var point = new DataPoint();
            // One alert is ten minutes old and one is current; the trend sign is 1 while the count
            // rises.
            point.AddAlertTimestamp(DateTime.Now.AddMinutes(-10));
            point.AddAlertTimestamp(DateTime.Now);
            Assert.Equal(2, point.AlertCount);
            Assert.Equal(1, point.AlertTrendSign);

            // Pruning at 5 minutes drops the older alert, and the fall in count turns the sign to
            // -1.
            point.PruneOldAlerts(5);
            Assert.Equal(1, point.AlertCount);
            Assert.Equal(-1, point.AlertTrendSign);
        }
    }
}

using System.Linq;
using UAClient.Models;
using Xunit;

namespace UAClient.Tests
{
    public class LiveStrikesTests
    {
        public LiveStrikesTests()
        {
            TestData.LoadGlobals();
        }

        internal static ScannerInfo OpenScanner()
        {
            var scanner = new ScannerInfo(TestData.SubCategory(4, 3));
            scanner.Options.SetDefaults();
            scanner.Options.Sound = "no";
            GlobalManager.Scanners.Add(scanner.Id, scanner);
            return scanner;
        }

        [Fact]
        public void AddDataToScanners_FillsLeaderboardAndCountsAlertsAtATickedLevel()
        {
            var scanner = OpenScanner();

            GlobalManager.AddDataToScanners(TestData.Strike("AAA", 50));
            var leader = Assert.Single(scanner.LeaderBoard);
            Assert.Equal("AAA", leader.Code);
            Assert.Equal(500000000m, leader.MarketCapitalization);
            Assert.Empty(scanner.History);

            GlobalManager.AddDataToScanners(TestData.Strike("AAA", 96));
            GlobalManager.AddDataToScanners(TestData.Strike("AAA", 97));
            Assert.Single(scanner.LeaderBoard);
            Assert.Equal(97, leader.SP);
            var hot = Assert.Single(scanner.History);
            Assert.Equal(2, hot.AlertCount);
            Assert.Equal(2, leader.AlertCount);

            var otherCategory = TestData.Strike("BBB", 99);
            otherCategory.CatID = 5;
            GlobalManager.AddDataToScanners(otherCategory);
            GlobalManager.AddDataToScanners(TestData.Strike("ZZZ", 99));
            Assert.Equal(new[] { "AAA" }, scanner.LeaderBoard.Select(p => p.Code));
            Assert.Single(scanner.History);
        }
    }
}

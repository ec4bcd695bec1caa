/*
 * Feeds strikes straight into GlobalManager.AddDataToScanners, with no server, and checks what
 * reaches the open scanners' leaderboards and histories. xUnit makes a new instance for every
 * test, so the constructor calls TestData.LoadGlobals before each test. OpenScanner registers a
 * scanner in the static GlobalManager.Scanners and is also used by ApiJobsTests.
 */
using System;
using System.Collections.Generic;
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
            // A strike at SP 50 reaches the leaderboard but is not counted as an alert, so History
            // stays empty.
            Assert.Empty(scanner.History);

            GlobalManager.AddDataToScanners(TestData.Strike("AAA", 96));
            GlobalManager.AddDataToScanners(TestData.Strike("AAA", 97));
            Assert.Single(scanner.LeaderBoard);
            // leader was captured before the two later strikes, so its SP of 97 shows that AAA's
            // leaderboard entry is updated in place rather than replaced. Both that entry and the
            // single history entry count the 96 and 97 strikes as two alerts.
            Assert.Equal(97, leader.SP);
            var hot = Assert.Single(scanner.History);
            Assert.Equal(2, hot.AlertCount);
            Assert.Equal(2, leader.AlertCount);

            var otherCategory = TestData.Strike("BBB", 99);
            otherCategory.CatID = 5;
            GlobalManager.AddDataToScanners(otherCategory);
            GlobalManager.AddDataToScanners(TestData.Strike("ZZZ", 99));
            // Neither a strike of category 5 nor one for ZZZ changes this scanner, which keeps
            // only AAA.
            Assert.Equal(new[] { "AAA" }, scanner.LeaderBoard.Select(p => p.Code));
            Assert.Single(scanner.History);
        }

        [Fact]
        public void AddDataToScanners_TurnsAStrikeDateToLocalTimeOnceForEveryScanner()
        {
            // TimeZoneInfo.Local is cached, so after TZ changes, ClearCachedData makes the next
            // conversion read the Tokyo zone. The finally block restores both so that later tests
            // keep the machine's zone.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                GlobalManager.SubCategories.Add(TestData.SubCategory(50, 5));
                GlobalManager.Symbols.Add(new UASymbols { ID = 3, Code = "EURUSD", CatID = 5, SubCategories = new List<int> { 50 } });
                var scanners = new[] { new ScannerInfo(TestData.SubCategory(50, 5)), new ScannerInfo(TestData.SubCategory(50, 5)) };
                foreach (var scanner in scanners)
                {
                    scanner.Options.SetDefaults();
                    scanner.Options.Sound = "no";
                    GlobalManager.Scanners.Add(scanner.Id, scanner);
                }

                // category 5 sends its dates in UTC, with no zone
                var strike = TestData.Strike("EURUSD", 97);
                strike.CatID = 5;
                strike.StrikeDate = new DateTime(2026, 12, 10, 15, 0, 0, DateTimeKind.Unspecified);
                GlobalManager.AddDataToScanners(strike);

                // 15:00 taken as UTC, plus Tokyo's nine hours, gives midnight on the next day.
                // Both scanners must show exactly that, so the shift is applied once rather than
                // once per scanner.
                var local = new DateTime(2026, 12, 11, 0, 0, 0);
                Assert.All(scanners, s => Assert.Equal(local, Assert.Single(s.History).StrikeDate));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}

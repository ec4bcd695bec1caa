/*
 * Runs the client's server calls end to end through ApiOperations against one ServerFixture, which
 * xUnit shares with every test in the class. Accounts and fed strikes therefore stay in the
 * server's memory from test to test, and each test uses its own e-mail address. Codes are read
 * back with LastMailedCode rather than from mail. Some tests also set static state in Globals and
 * GlobalManager, such as the logged-in user and the open scanners, which the calls and handlers
 * then read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UAClient.Models;
using UAClient.Services;
using Xunit;

namespace UAClient.Tests
{
    /// <summary>
    /// The jobs that talk to the server, through ApiOperations as LoginPage and MainPage call it.
    /// </summary>
    public class ApiJobsTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The fixture is built once for the whole class, so an address registered by one test
        /// stays registered for the others. Register refuses a name that already exists, which is
        /// why every test uses a different address.
        /// </summary>
        private readonly ServerFixture server;
        private readonly ApiOperations ops = new ApiOperations();

        public ApiJobsTests(ServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task Register_ThenFinishWithTheMailedCode()
        {
            Assert.True(await ops.Register("new@example.com", "secret"));
            // AccountStore draws codes from 100000 to 999999, so "000000" never matches. A wrong
            // code leaves the stored one in place for the next try.
            Assert.Equal(HttpStatusCode.Unauthorized, await ops.FinishRegister("new@example.com", "secret", "000000"));
            Assert.Equal(HttpStatusCode.OK, await ops.FinishRegister("new@example.com", "secret", server.Accounts.LastMailedCode("new@example.com")));

            // Once the account exists, the server answers a second Register with a bad request.
            // The test expects ApiOperations.Register to throw on that rather than return false.
            await Assert.ThrowsAnyAsync<Exception>(() => ops.Register("new@example.com", "other"));
        }

        [Fact]
        public async Task Login_IsRefusedUntilTheAccountIsPaid()
        {
            await ops.Register("login@example.com", "secret");
            await ops.FinishRegister("login@example.com", "secret", server.Accounts.LastMailedCode("login@example.com"));
            // A finished registration leaves the account unpaid, and AccountStore.Login refuses
            // unpaid accounts, so AuthenticateUser gives null here.
            Assert.Null(await ops.AuthenticateUser("login@example.com", "secret", "device"));

            server.Accounts.MarkPaid("login@example.com");
            var user = await ops.AuthenticateUser("login@example.com", "secret", "device");
            Assert.Equal("login@example.com", user.username);
            Assert.False(string.IsNullOrEmpty(user.token));

            // A paid account with a wrong password is refused the same way, with null.
            Assert.Null(await ops.AuthenticateUser("login@example.com", "wrong", "device"));
        }

        [Fact]
        public async Task PasswordReset_TakesOnlyTheMailedCode()
        {
            await server.LogInPaidUser("reset@example.com");
            Assert.True(await ops.SendResetCode("reset@example.com"));
            Assert.Equal(HttpStatusCode.Unauthorized, await ops.UpdatePassword("reset@example.com", "changed", "000000"));
            // Take removes a code only when it matches, so the failed try with "000000" does not
            // use up the mailed code.
            Assert.Equal(HttpStatusCode.OK, await ops.UpdatePassword("reset@example.com", "changed", server.Accounts.LastMailedCode("reset@example.com")));

            Assert.Null(await ops.AuthenticateUser("reset@example.com", "secret", "device"));
            Assert.NotNull(await ops.AuthenticateUser("reset@example.com", "changed", "device"));
        }

        [Fact]
        public async Task Login_LoadsSymbolsPercentilesAndCategories()
        {
            // Globals.LoggedInUser is static. With no user set, LoadSymbols is expected to give
            // null.
            Globals.LoggedInUser = null;
            Assert.Null(await ops.LoadSymbols());

            await server.LogInPaidUser("data@example.com");
            var symbols = await ops.LoadSymbols();
            var percentiles = await ops.LoadPercentiles();
            var categories = await ops.GetCategory();

            Assert.Equal(45000000m, symbols.Single(s => s.Code == "TINY").MarketCapitalization);
            Assert.Equal(new[] { 4, 34 }, symbols.Single(s => s.Code == "TINY").SubCategories);
            Assert.Equal(new[] { 1, 3, 5 }, categories.Select(c => c.ID));
            Assert.Equal("All US Stocks", categories.Single(c => c.ID == 3).SubCategories.Single(s => s.ID == 4).Name);
            // The server builds its percentile list by flattening each category's SubCategories in
            // category order. The IDs must therefore equal the categories' subcategory IDs in that
            // same order.
            Assert.Equal(categories.SelectMany(c => c.SubCategories).Select(s => s.ID), percentiles.Select(s => s.ID));
            var level = percentiles.Single(s => s.ID == 34).Levels.First();
            Assert.Equal(99, level.Percentile);
            Assert.True(level.Ticked);
            Assert.Equal("#cc0000", level.Color);
        }

        [Fact]
        public async Task LiveStrikes_ReachTheLeaderboardOfAnOpenScanner()
        {
            await server.LogInPaidUser("live@example.com");
            // GlobalManager is static and OpenScanner adds to its Scanners, so the list is cleared
            // first to leave only this scanner to receive the strike.
            GlobalManager.Scanners.Clear();
            GlobalManager.Symbols = await ops.LoadSymbols();
            GlobalManager.SubCategories = await ops.LoadPercentiles();
            var scanner = LiveStrikesTests.OpenScanner();

            var statuses = new List<bool>();
            // RunContinuationsAsynchronously keeps the test's continuation from running inline on
            // the thread that calls the SignalR handler.
            var received = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var manager = new SignalRManager(server.BaseUrl);
            manager.StatusChanged += (connected, status) => statuses.Add(connected);
            manager.On<string>("sendStrikesUA", x =>
            {
                var data = JsonConvert.DeserializeObject<List<UAStrikeInfo>>(x);
                foreach (var row in data)
                {
                    GlobalManager.AddDataToScanners(row);
                }
                received.TrySetResult(true);
            });
            await manager.StartAsync();
            // StartAsync must raise StatusChanged exactly once, with connected true.
            Assert.Equal(new[] { true }, statuses);

            var strike = new UAStrikeInfo { Code = "AAPL", CatID = 3, Score = 5, Volume = 500000, Price = 150, Change = 2, SP = 96, StrikeDate = DateTime.UtcNow };
            // The stub's /feed stores the strikes and broadcasts them as one JSON list under
            // sendStrikesUA, which the handler above reads back as a List<UAStrikeInfo>.
            await server.Feed(strike);
            // If no broadcast arrives within 10 seconds, the delay wins WhenAny and Assert.Same
            // fails instead of the test hanging.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));

            var point = Assert.Single(scanner.LeaderBoard);
            Assert.Equal("AAPL", point.Code);
            Assert.Equal(96, point.SP);
            // As in LiveStrikesTests, where 96 and 97 each add one, an SP of 96 counts one alert
            // for this scanner.
            Assert.Equal(1, point.AlertCount);
        }

        [Fact]
        public async Task ScannerHistory_GivesTheFedStrikesOfTheSubcategory()
        {
            await server.LogInPaidUser("history@example.com");
            var now = DateTime.UtcNow;
            await server.Feed(
                new UAStrikeInfo { Code = "TINY", CatID = 3, SP = 97, StrikeDate = now.AddMinutes(-3) },
                new UAStrikeInfo { Code = "TINY", CatID = 3, SP = 50, StrikeDate = now.AddMinutes(-2) },
                new UAStrikeInfo { Code = "TINY", CatID = 3, SP = 99, StrikeDate = now.AddMinutes(-1) },
                new UAStrikeInfo { Code = "AAPL", CatID = 3, SP = 99, StrikeDate = now });

            // Traced through the server: Recent keeps category 3 strikes received within HInterval
            // minutes whose symbol ID is 2 or 5, which must drop AAPL. The SP >= 95 filter then
            // drops the 50. TINY's group holds the 97 and 99 strikes, and the later StrikeDate
            // gives SP 99 with TotalAlertCount 2.
            var subCategory = TestData.SubCategory(34, 3);
            subCategory.Symbols = new List<int> { 2, 5 };
            var options = new ScannerOptions(subCategory) { MinPercentile = 95 };

            var history = await ops.GetScannerHistory(options);
            var tiny = Assert.Single(history);
            Assert.Equal("TINY", tiny.Code);
            Assert.Equal(99, tiny.SP);
            Assert.Equal(2, tiny.TotalAlertCount);
            // AlertTimes joins the group's dates in the "o" format, which has no commas, so
            // splitting on commas gives one part per alert.
            Assert.Equal(2, tiny.AlertTimes.Split(',').Length);

            var points = await ops.GetStockHistory("TINY", options);
            // getHistory applies no percentile filter and keeps feed order, so all three TINY
            // strikes come back, the 50 included.
            Assert.Equal(new[] { 97.0, 50.0, 99.0 }, points.Select(p => p.SP));
        }
    }
}

/*
 * Starts the server in-process for the tests that use it and points the client's ApiBaseUrl at it.
 * It also offers helpers that log in a paid user and post strikes to the feed. xUnit calls
 * InitializeAsync before those tests and DisposeAsync after them, so the helpers work only between
 * the two calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UAClient.Models;
using Xunit;

namespace UAClient.Tests
{
    /// <summary>
    /// The stand-in server, started in-process on a free 127.0.0.1 port, with the client's ApiBaseUrl pointed at it.
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        private WebApplication app;

        public UAServer.AccountStore Accounts { get; private set; }
        public string BaseUrl { get; private set; }

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port, and the real address is read from app.Urls
            // after StartAsync has bound it.
            app = UAServer.Program.Create(new string[0], "http://127.0.0.1:0");
            await app.StartAsync();
            BaseUrl = app.Urls.First();
            Accounts = app.Services.GetRequiredService<UAServer.AccountStore>();
            Properties.Settings.Default.ApiBaseUrl = BaseUrl;
        }

        public async Task DisposeAsync()
        {
            await app.DisposeAsync();
        }

        /// <summary>Registers a paid account, logs in as LoginPage does and keeps the user in Globals.</summary>
        public async Task<User> LogInPaidUser(string userName)
        {
            var ops = new ApiOperations();
            await ops.Register(userName, "secret");
            await ops.FinishRegister(userName, "secret", Accounts.LastMailedCode(userName));
            // Marking the account paid comes before AuthenticateUser, so the login is made against
            // a paid account.
            Accounts.MarkPaid(userName);
            Globals.LoggedInUser = await ops.AuthenticateUser(userName, "secret", "device");
            return Globals.LoggedInUser;
        }

        public async Task Feed(params UAStrikeInfo[] strikes)
        {
            using (var http = new HttpClient())
            {
                (await http.PostAsJsonAsync(BaseUrl + "/feed", strikes)).EnsureSuccessStatusCode();
            }
        }
    }
}

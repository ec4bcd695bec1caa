// Stand-in for the Unusual Activity API server and its live hub, which cannot be had here: the routes
// under /ralvoria/ua that UAClient calls, with data in memory. Start: dotnet run --project stubs/UAServer
// Strikes come in as a market-data source would send them: POST /feed with a JSON list of strikes.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace UAServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Create(args, "http://localhost:5000").Run();
        }

        public static WebApplication Create(string[] args, string url)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(url);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton<AccountStore>();
            builder.Services.AddSingleton<StrikeStore>();
            builder.Services.AddSingleton(MarketData.Load(Path.Combine(AppContext.BaseDirectory, "uadata.json")));

            var app = builder.Build();
            app.MapHub<StrikesHub>("/ralvoria/ua/hub");
            app.MapPost("/feed", async (Strike[] strikes, StrikeStore store, IHubContext<StrikesHub> hub) =>
            {
                store.Add(strikes);
                await hub.Clients.All.SendAsync("sendStrikesUA", JsonSerializer.Serialize(strikes));
                return Results.Ok();
            });

            var ua = app.MapGroup("/ralvoria/ua");
            ua.MapPost("/login", (Credentials c, AccountStore accounts) =>
                accounts.Login(c.UserName, c.Password) is User user ? Results.Ok(user) : Results.Json("Invalid login or no valid subscription.", statusCode: 401));
            ua.MapPost("/register", (Credentials c, AccountStore accounts) =>
                accounts.Register(c.UserName) ? Results.Ok() : Results.BadRequest("This e-mail is already registered."));
            ua.MapPost("/finishregister", (Credentials c, AccountStore accounts) =>
                accounts.FinishRegister(c.UserName, c.Password, c.Code) ? Results.Ok() : Results.Unauthorized());
            ua.MapPost("/requestpasswordcode", (Credentials c, AccountStore accounts) =>
                accounts.RequestPasswordCode(c.UserName) ? Results.Ok() : Results.BadRequest("Unknown account."));
            ua.MapPost("/updatepassword", (Credentials c, AccountStore accounts) =>
                accounts.UpdatePassword(c.UserName, c.Password, c.Code) ? Results.Ok() : Results.Unauthorized());

            var user = ua.MapGroup("").AddEndpointFilter(async (context, next) =>
            {
                var account = context.HttpContext.RequestServices.GetRequiredService<AccountStore>().FindByToken(context.HttpContext.Request.Headers["token"]);
                if (account == null)
                {
                    return Results.Unauthorized();
                }
                context.HttpContext.Items[nameof(Account)] = account;
                return await next(context);
            });
            user.MapPost("/getcategories", (MarketData data) => Results.Text(data.Categories.ToJsonString(), "application/json"));
            user.MapPost("/getpercentiles", (MarketData data) => Results.Text(data.SubCategories.ToJsonString(), "application/json"));
            user.MapPost("/getsymbols", (MarketData data) => Results.Text(data.Symbols.ToJsonString(), "application/json"));
            user.MapPost("/getprofiles", (HttpContext http, AccountStore accounts) => accounts.GetProfiles(Caller(http)));
            user.MapPost("/SaveWorkspace", (Workspace ws, HttpContext http, AccountStore accounts) => accounts.SaveWorkspace(Caller(http), ws));
            user.MapPost("/SaveAsWorkspace", (Workspace ws, HttpContext http, AccountStore accounts) => accounts.SaveAsWorkspace(Caller(http), ws));
            user.MapPost("/DeleteWorkspace", (Workspace ws, HttpContext http, AccountStore accounts) => accounts.DeleteWorkspace(Caller(http), ws.StrikeProfileUAID));
            user.MapPost("/SetDefaultProfile", (Workspace ws, HttpContext http, AccountStore accounts) => accounts.SetDefaultProfile(Caller(http), ws.StrikeProfileUAID));
            user.MapPost("/CreateDefaultWorkspaceAndMigrate", (HttpContext http, AccountStore accounts) => accounts.CreateDefaultWorkspace(Caller(http)));
            user.MapPost("/getScannerHistory_V2", (HistoryRequest r, StrikeStore store, MarketData data) =>
                store.Recent(r.Query, data).Where(s => s.SP >= r.Query.MinPercentile).GroupBy(s => s.Code).Select(g =>
                    g.OrderBy(s => s.StrikeDate).Last().ToPoint(string.Join(",", g.Select(s => s.StrikeDate.ToString("o"))), g.Count())));
            user.MapPost("/getHistory", (HistoryRequest r, StrikeStore store, MarketData data) =>
                store.Recent(r.Query, data).Where(s => s.Code == r.Symbol).Select(s => s.ToPoint(null, 0)));

            return app;
        }

        private static Account Caller(HttpContext http)
        {
            return (Account)http.Items[nameof(Account)];
        }
    }

    public class StrikesHub : Hub
    {
    }

    public record Credentials(string UserName, string Password, string Code);
}

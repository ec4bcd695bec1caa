/*
 * Builds one hub connection under the given base URL with automatic reconnect, and turns its
 * lifecycle events into a StatusChanged flag and message. On passes handler registration straight
 * to the connection. StartAsync makes the first connection, and the library's retry loop then
 * drives the later Reconnecting, Reconnected and Closed reports.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

namespace UAClient.Services
{
    /// <summary>
    /// Keeps the connection to the live strikes hub and reports its state.
    /// </summary>
    public class SignalRManager
    {
        private readonly HubConnection connection;

        public event Action<bool, string> StatusChanged;

        public SignalRManager(string baseUrl)
        {
            connection = new HubConnectionBuilder()
                .WithUrl(baseUrl + "/ralvoria/ua/hub")
                .WithAutomaticReconnect()
                .Build();

            connection.Reconnecting += ex =>
            {
                StatusChanged?.Invoke(false, "Reconnecting...");
                return Task.CompletedTask;
            };
            connection.Reconnected += id =>
            {
                StatusChanged?.Invoke(true, "Connected");
                return Task.CompletedTask;
            };
            // Closed also fires once the automatic retries are used up, so a false flag here means
            // no further reconnect is attempted.
            connection.Closed += ex =>
            {
                StatusChanged?.Invoke(false, "Disconnected");
                return Task.CompletedTask;
            };
        }

        public void On<T>(string methodName, Action<T> handler)
        {
            connection.On(methodName, handler);
        }

        public async Task StartAsync()
        {
            try
            {
                await connection.StartAsync();
                StatusChanged?.Invoke(true, "Connected");
            }
            catch (Exception ex)
            {
                // A failed first connect is logged and reported rather than rethrown. It is not
                // retried, because automatic reconnect only covers connections that were once
                // established.
                Globals.LogError(ex, "Error connecting to the hub");
                StatusChanged?.Invoke(false, "Disconnected: " + ex.Message);
            }
        }
    }
}

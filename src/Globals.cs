/*
 * Keeps static state that any code can reach: a shared HttpClient, the logged-in User, the current
 * StrikeProfilesUA and a ProfileStateEnum value, plus an NLog logger, which LogError writes errors
 * to with their exception.
 */
using System;
using System.Net.Http;
using NLog;
using UAClient.Models;

namespace UAClient
{
    public static class Globals
    {
        public static HttpClient client = new HttpClient();
        public static User LoggedInUser { get; set; }
        public static StrikeProfilesUA CurrentProfile { get; set; }
        public static ProfileStateEnum ProfileTracking { get; set; }
        public static Logger Logger = LogManager.GetLogger("UAClient");

        public static void LogError(Exception ex, string message)
        {
            Logger.Error(ex, message);
        }
    }
}

// Stand-in for the Unusual Activity API server's accounts, codes and workspaces, kept in memory.
// The subscription is a billing check: every new account is unpaid and login refuses it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace UAServer
{
    public class Account
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Paid { get; set; }
        public string Token { get; set; }
        public List<Workspace> Workspaces { get; } = new List<Workspace>();
    }

    public class Workspace
    {
        public int StrikeProfileUAID { get; set; }
        public string Name { get; set; } = "";
        public string DeviceID { get; set; } = "";
        public string Settings { get; set; } = "";
        public bool IsDefault { get; set; }
    }

    public record User(int userid, string username, string token);

    public class AccountStore
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> registrationCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> resetCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> mailbox = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private int lastId;

        /// <summary>The last code mailed to this user: the real server e-mails it, this one writes it to its console.</summary>
        public string LastMailedCode(string userName)
        {
            lock (gate)
            {
                return mailbox.GetValueOrDefault(userName);
            }
        }

        /// <summary>Billing: marks an account paid. Only a test calls this; no route leads here.</summary>
        public void MarkPaid(string userName)
        {
            lock (gate)
            {
                accounts[userName].Paid = true;
            }
        }

        public bool Register(string userName)
        {
            lock (gate)
            {
                if (string.IsNullOrEmpty(userName) || accounts.ContainsKey(userName))
                {
                    return false;
                }
                registrationCodes[userName] = Mail(userName, "registration");
                return true;
            }
        }

        public bool FinishRegister(string userName, string password, string code)
        {
            lock (gate)
            {
                if (!Take(registrationCodes, userName, code))
                {
                    return false;
                }
                var account = new Account { Id = ++lastId, UserName = userName, Password = password };
                account.Workspaces.Add(new Workspace { StrikeProfileUAID = ++lastId, Name = "Default", IsDefault = true });
                accounts[userName] = account;
                return true;
            }
        }

        public bool RequestPasswordCode(string userName)
        {
            lock (gate)
            {
                if (userName == null || !accounts.ContainsKey(userName))
                {
                    return false;
                }
                resetCodes[userName] = Mail(userName, "password reset");
                return true;
            }
        }

        public bool UpdatePassword(string userName, string password, string code)
        {
            lock (gate)
            {
                if (!Take(resetCodes, userName, code))
                {
                    return false;
                }
                accounts[userName].Password = password;
                return true;
            }
        }

        public User Login(string userName, string password)
        {
            lock (gate)
            {
                if (userName == null || !accounts.TryGetValue(userName, out var account) || account.Password != password || !account.Paid)
                {
                    return null;
                }
                account.Token = Guid.NewGuid().ToString("N");
                return new User(account.Id, account.UserName, account.Token);
            }
        }

        public Account FindByToken(string token)
        {
            lock (gate)
            {
                return string.IsNullOrEmpty(token) ? null : accounts.Values.FirstOrDefault(a => a.Token == token);
            }
        }

        #region Workspaces
        public List<Workspace> GetProfiles(Account account)
        {
            lock (gate)
            {
                return account.Workspaces.ToList();
            }
        }

        public bool SaveWorkspace(Account account, Workspace workspace)
        {
            lock (gate)
            {
                var saved = account.Workspaces.FirstOrDefault(w => w.StrikeProfileUAID == workspace.StrikeProfileUAID);
                if (saved == null)
                {
                    return false;
                }
                saved.Name = workspace.Name;
                saved.DeviceID = workspace.DeviceID;
                saved.Settings = workspace.Settings;
                return true;
            }
        }

        public bool SaveAsWorkspace(Account account, Workspace workspace)
        {
            lock (gate)
            {
                account.Workspaces.Add(new Workspace { StrikeProfileUAID = ++lastId, Name = workspace.Name, DeviceID = workspace.DeviceID, Settings = workspace.Settings });
                return true;
            }
        }

        public bool DeleteWorkspace(Account account, int id)
        {
            lock (gate)
            {
                return account.Workspaces.RemoveAll(w => w.StrikeProfileUAID == id) > 0;
            }
        }

        public bool SetDefaultProfile(Account account, int id)
        {
            lock (gate)
            {
                if (!account.Workspaces.Any(w => w.StrikeProfileUAID == id))
                {
                    return false;
                }
                account.Workspaces.ForEach(w => w.IsDefault = w.StrikeProfileUAID == id);
                return true;
            }
        }

        public bool CreateDefaultWorkspace(Account account)
        {
            lock (gate)
            {
                if (account.Workspaces.Any())
                {
                    return false;
                }
                account.Workspaces.Add(new Workspace { StrikeProfileUAID = ++lastId, Name = "Default", IsDefault = true });
                return true;
            }
        }
        #endregion

        private string Mail(string userName, string purpose)
        {
            var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            mailbox[userName] = code;
            Console.WriteLine($"Mail to {userName}: your {purpose} code is {code}");
            return code;
        }

        private static bool Take(Dictionary<string, string> codes, string userName, string code)
        {
            if (userName == null || !codes.TryGetValue(userName, out var expected) || expected != code)
            {
                return false;
            }
            codes.Remove(userName);
            return true;
        }
    }
}

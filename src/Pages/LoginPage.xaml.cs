/*
 * Runs a sign-in page with three panels (login, password reset and registration) that are swapped
 * by toggling their visibility. The constructor fills the login fields from saved settings. Login
 * authenticates with a persistent device identifier, saves the credentials encrypted, loads four
 * reference datasets in parallel, caches the symbols to a local file, then opens the main page and
 * closes the hosting window. Password reset and registration each take two steps: request a code,
 * then submit it, with the returned HTTP status choosing the message shown. All handlers except
 * the back button catch exceptions, show a message and log the error.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UAClient.Models;
using Newtonsoft.Json;
using System.IO;
using TS.Common;
using System.Net;

namespace UAClient.Pages
{
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            try
            {
                InitializeComponent();

                

                // Decryption is tried first, and any exception falls back to the raw stored
                // strings, so settings written without encryption still fill the fields.
                try
                {
                    tbxUsername.Text = StringUtil.Decrypt(Properties.Settings.Default.username);
                    pbxPassword.Password = StringUtil.Decrypt(Properties.Settings.Default.password);
                }
                catch //backwards compatibility
                {
                    tbxUsername.Text = Properties.Settings.Default.username;
                    pbxPassword.Password = Properties.Settings.Default.password;
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the page can still appear with empty or partly
                // filled fields.
                Globals.LogError(ex, string.Empty);
            }
        }

   
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Read before the try so the catch block can include the username in its log entry.
            string username = tbxUsername.Text;
            string password = pbxPassword.Password;
            try
            {
                // A device identifier is created once and reused afterwards, but it is only
                // persisted when Save runs after a successful authentication.
                if (string.IsNullOrEmpty(Properties.Settings.Default.DeviceID))
                {
                    Properties.Settings.Default.DeviceID = System.Guid.NewGuid().ToString();
                }

                ApiOperations ops = new ApiOperations();
                User? loggedInUser = await ops.AuthenticateUser(username, password, Properties.Settings.Default.DeviceID);

                // A null user covers both bad credentials and no valid subscription, and nothing
                // has been saved yet at this point. The button is still enabled, so the user can
                // retry.
                if (loggedInUser == null)
                {
                    DXMessageBox.Show("Please enter a valid login details Or your account doesn't have a valid subscription. Please visit https://www.signup-portal.example/ ");
                    return;
                }

                // Credentials are stored only after authentication succeeds, and they are stored
                // encrypted so the constructor's Decrypt path reads them on the next start.
                Properties.Settings.Default.username = StringUtil.Encrypt(tbxUsername.Text);
                Properties.Settings.Default.password = StringUtil.Encrypt(pbxPassword.Password);
                Properties.Settings.Default.Save();

                loggedInUser.volume = Properties.Settings.Default.volume;
                loggedInUser.deviceID = Properties.Settings.Default.DeviceID;

                Globals.LoggedInUser = loggedInUser;

                // Disabling the button blocks a second click while data loads. It is re-enabled
                // only in the catch block, because on success the window closes.
                btnLogin.Content = "Loading...";
                btnLogin.IsEnabled = false;

                // Create all tasks BEFORE awaiting any of them
                var symbolsTask = ops.LoadSymbols();
                var percentilesTask = ops.LoadPercentiles();
                var categoryTask = ops.GetCategory();
                var profilesTask = ops.GetStrikeProfiles();

                // Wait for all simultaneously
                await Task.WhenAll(symbolsTask, percentilesTask, categoryTask, profilesTask);

                // Set global manager values
                GlobalManager.Symbols = await symbolsTask;

                // Cache symbols to local app data
                try
                {
                    // StreamWriter does not create missing folders, so if the folder under local
                    // application data is absent the write throws. That exception is logged here
                    // and does not stop the login.
                    String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "evvevio", "state.txt");
                    string symbolDataText = JsonConvert.SerializeObject(GlobalManager.Symbols);
                    symbolDataText = StringUtil.Encrypt(symbolDataText);

                    // Passing false overwrites any earlier cache instead of appending to it, so
                    // the file holds a single encrypted line.
                    using (StreamWriter outputFile = new StreamWriter(path, false))
                    {
                        outputFile.WriteLine(symbolDataText);
                    }
                }
                catch (Exception ex)
                {
                    Globals.LogError(ex, "Error caching symbols");
                }

                GlobalManager.SubCategories = await percentilesTask;

                // Get the remaining results
                List<StrikeProfilesUA> strikeProfiles = await profilesTask;
                List<StrikeInstrumentCategory> instrumentCategories = await categoryTask;

                // MainPage is shown as a separate window and made the application's main window
                // before this page's hosting window is closed.
                MainPage main = new MainPage(strikeProfiles, instrumentCategories);
                main.Show();
                System.Windows.Application.Current.MainWindow = main;

                var window = Window.GetWindow(this);
                window.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There was a problem logging in. Please try again or contact support.");
                btnLogin.Content = "Login";
                btnLogin.IsEnabled = true;
                Globals.LogError(ex, $"username:{username}");
            }
        }

        /// <summary>
        /// A username is required because the reset code is requested for it. After the request
        /// completes, the username is copied into the reset panel and the panels are swapped.
        /// </summary>
        private async void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(tbxUsername.Text))
                {
                    ApiOperations ops = new ApiOperations();
                    await ops.SendResetCode(tbxUsername.Text);
                    tbxChangeUsername.Text = tbxUsername.Text;
                    pnlLogin.Visibility = Visibility.Hidden;
                    pnlPasswordreset.Visibility = Visibility.Visible;
                }
                else
                {
                    DXMessageBox.Show("Please enter your username to reset password");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There was a problem resetting your password. Please contact support.");
                Globals.LogError(ex, $"Error request password code username:{tbxUsername.Text}");
            }
        }

        /// <summary>
        /// Clears the reset code and both password boxes so values don't carry over to a later
        /// reset. It also hides both the reset and the registration panels, since this handler
        /// serves both.
        /// </summary>
        private void BackToLogin_Click(object sender, RoutedEventArgs e)
        {
            tbxCode.Text = string.Empty;
            pbxChangePassword.Password = string.Empty;
            pbxConfirmPassword.Password = string.Empty;

            pnlLogin.Visibility = Visibility.Visible;
            pnlPasswordreset.Visibility = Visibility.Hidden;
            pnlRegister.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The two passwords are compared locally before any request is made. The update uses the
        /// login panel's username box, not the copy shown on the reset panel. Only OK returns to
        /// the login panel. Unauthorized shows the invalid-code message, and any other status shows
        /// nothing and leaves the panel as it is.
        /// </summary>
        private async void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pbxChangePassword.Password != pbxConfirmPassword.Password)
                {
                    DXMessageBox.Show("Passwords do no match.");
                    return;
                }

                ApiOperations ops = new ApiOperations();
                var retVal = await ops.UpdatePassword(tbxUsername.Text, pbxChangePassword.Password, tbxCode.Text);
                if (retVal == HttpStatusCode.OK)
                {
                    DXMessageBox.Show("Your password has been updated.");
                    pnlLogin.Visibility = Visibility.Visible;
                    pnlPasswordreset.Visibility = Visibility.Hidden;
                }
                else if (retVal == HttpStatusCode.Unauthorized)
                {
                    DXMessageBox.Show("You have entered an invalid code or code has been expired.");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There was a problem resetting your password. Please contact support.");
                Globals.LogError(ex, $"Error updating password code username:{tbxUsername.Text} code:{tbxCode.Text}");
            }
        }

        /// <summary>
        /// Email and password must both be non-empty. Once the request completes without throwing,
        /// the registration panel is shown so the user can enter the code.
        /// </summary>
        private async void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(tbxUsername.Text) || string.IsNullOrEmpty(pbxPassword.Password))
                {
                    DXMessageBox.Show("Please enter email and password to register.");
                    return;
                }

                ApiOperations ops = new ApiOperations();
                await ops.Register(tbxUsername.Text, pbxPassword.Password);
                pnlLogin.Visibility = Visibility.Hidden;
                pnlRegister.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There was a problem registering a new account. Please contact support.");
                Globals.LogError(ex, $"Error registering username:{tbxUsername.Text} code:{tbxRegCode.Text}");
            }
        }

        /// <summary>
        /// Completes registration with the login panel's username and password plus the entered
        /// code, with no empty-field check. OK returns to the login panel, Unauthorized reports a
        /// bad or expired code, and any other status shows nothing.
        /// </summary>
        private async void btnFinishRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ApiOperations ops = new ApiOperations();
                var retVal = await ops.FinishRegister(tbxUsername.Text, pbxPassword.Password, tbxRegCode.Text);
                if (retVal == HttpStatusCode.OK)
                {
                    DXMessageBox.Show("Account Created. Please login.");
                    pnlLogin.Visibility = Visibility.Visible;
                    pnlPasswordreset.Visibility = Visibility.Hidden;
                    pnlRegister.Visibility = Visibility.Hidden;
                }
                else if (retVal == HttpStatusCode.Unauthorized)
                {
                    DXMessageBox.Show("You have entered an invalid code or code has been expired.");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("There was a problem resetting your password. Please contact support.");
                Globals.LogError(ex, $"Error updating password code username:{tbxUsername.Text} code:{tbxCode.Text}");
            }
        }
    }
}

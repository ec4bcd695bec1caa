/*
 * Wraps the server's account, history, catalog and workspace endpoints as async methods. Each
 * builds a URL from the configured base address, sends a POST through the shared Globals.client,
 * reads the whole body as text and turns it into a result. Every method goes through
 * CreateRequest, so each call carries the logged-in user's token header once Globals.LoggedInUser
 * has one. Login and registration calls can go out before that, and then carry no header. The
 * account methods look for a 200 and otherwise return null, return a status value or throw with
 * the server's body as the message. The data and workspace methods skip any status check and hand
 * the body straight to Json.NET.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UAClient.Models
{
    /// <summary>
    /// Holds no state but the base address, so creating a new instance per call, as the history
    /// windows do, costs only one settings read.
    /// </summary>
    public class ApiOperations
    {
        /// <summary>
        /// Each endpoint path is appended to this string with its own leading slash, so a setting
        /// that ends in a slash gives a double slash in every URL.
        /// </summary>
        private string baseUrl = "";

        // Constructor to initialize the baseUrl from Properties.Settings
        public ApiOperations()
        {
            // Copied once here, so a setting changed later affects only instances created
            // afterwards.
            this.baseUrl = Properties.Settings.Default.ApiBaseUrl;
        }

        // Helper method to create an HttpRequestMessage with content
        private HttpRequestMessage CreateRequest(string endpoint, HttpContent content = null)
        {
            // Every endpoint, the pure reads included, is called with POST; the method is fixed
            // here rather than chosen per call.
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            // Reads such as GetCategory pass no content, so their request goes out with no body at
            // all.
            if (content != null)
            {
                request.Content = content;
            }
            // The null-conditional check lets calls made with no user object, or with no token
            // yet, go out without the header instead of failing.
            if (Globals.LoggedInUser?.token != null)
            {
                // Added per request rather than to the shared client's default headers, so a later
                // login takes effect on the next call without touching the client.
                request.Headers.Add("token", Globals.LoggedInUser.token);
            }

            return request;
        }

        // User authentication
        public async Task<User> AuthenticateUser(string username, string password, string deviceID)
        {
            try
            {
                var endpoint = $"{this.baseUrl}/ralvoria/ua/login";
                // Json.NET keeps the anonymous type's member names as written, so the keys go out
                // with exactly this mixed casing: UserName, password, DeviceID.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    UserName = username,
                    password = password,
                    DeviceID = deviceID
                }), System.Text.Encoding.UTF8, "application/json");

                var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Only a 200 counts as success; any other status, other 2xx codes included, is
                // turned into an exception carrying the body.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<User>(responseContent);
                }
                else
                {
                    throw new Exception(responseContent);
                }
            }
            catch (Exception)
            {
                // A non-200 status, a network error or a body that will not parse all end here as
                // null. Callers can only test for null and never see the server's message.
                return null;
            }
        }

        // Method to register a new user
        public async Task<bool> Register(string username, string password)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/register";
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                username = username,
                password = password
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // This method never returns false: a non-200 throws with the body as its message and
            // transport errors propagate, so callers need a try/catch.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                throw new Exception(responseContent);
            }
        }

        // Method to finish registration
        public async Task<HttpStatusCode> FinishRegister(string username, string password, string code)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/finishregister";
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                username = username,
                password = password,
                code = code
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // There are three outcomes. A 200 or a 401 comes back as a value, so a caller can
            // handle a 401 without a catch; any other status throws with the body as its message.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return HttpStatusCode.OK;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return HttpStatusCode.Unauthorized;
            }
            else
            {
                throw new Exception(responseContent);
            }
        }

        // Method to send a password reset code
        public async Task<bool> SendResetCode(string username)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/requestpasswordcode";
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                username = username,
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Same contract as Register: true on a 200, otherwise an exception.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                throw new Exception(responseContent);
            }
        }

        // Method to update the password
        public async Task<HttpStatusCode> UpdatePassword(string username, string password, string code)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/updatepassword";
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                username = username,
                password = password,
                code = code
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Same contract as FinishRegister: OK and Unauthorized are returned, and anything else
            // is thrown.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return HttpStatusCode.OK;
            }
            else if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                return HttpStatusCode.Unauthorized;
            }
            else
            {
                throw new Exception(responseContent);
            }
        }

        // Method to get stock history
        public async Task<List<DataPoint>> GetStockHistory(string code, ScannerOptions options)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/getHistory";
            // options is serialized on its own first, so the server receives it as a string
            // holding escaped JSON inside the outer object, not as a nested object.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                options = JsonConvert.SerializeObject(options),
                symbol = code
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The status code is not checked. A non-JSON body makes Json.NET throw, and a body of
            // null returns null rather than an empty list.
            return JsonConvert.DeserializeObject<List<DataPoint>>(responseContent);
        }

        // Method to get scanner history
        public async Task<List<DataPoint>> GetScannerHistory(ScannerOptions options)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/getScannerHistory_V2";
            // Uses the same double encoding of options as GetStockHistory, with no symbol field.
            var content = new StringContent(JsonConvert.SerializeObject(new
            {
                options = JsonConvert.SerializeObject(options)
            }), System.Text.Encoding.UTF8, "application/json");

            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<DataPoint>>(responseContent);
        }

        // Method to get category details
        public async Task<List<StrikeInstrumentCategory>> GetCategory()
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/getcategories";
            // Sends no body and does no status check; the list is whatever the reply body
            // deserializes to.
            var response = await Globals.client.SendAsync(CreateRequest(endpoint)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<StrikeInstrumentCategory>>(responseContent);
        }

        // Method to load all symbols
        public async Task<List<UASymbols>> LoadSymbols()
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/getsymbols";
            // Same request shape as GetCategory, differing only in endpoint and element type.
            var response = await Globals.client.SendAsync(CreateRequest(endpoint)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<UASymbols>>(responseContent);
        }

        // Method to load all percentiles at the moment
        public async Task<List<StrikeInstrumentSubCategory>> LoadPercentiles()
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/getpercentiles";
            var response = await Globals.client.SendAsync(CreateRequest(endpoint)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<StrikeInstrumentSubCategory>>(responseContent);
        }

        // Method to load all profiles
        public async Task<List<StrikeProfilesUA>> GetStrikeProfiles()
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/getprofiles";
            var response = await Globals.client.SendAsync(CreateRequest(endpoint)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<StrikeProfilesUA>>(responseContent);
        }

        // Method to create default workspace and migrate
        public async Task<bool> CreateDefaultWorkspaceAndMigrate()
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/CreateDefaultWorkspaceAndMigrate";
            // Serializing the string "[]" yields a JSON string literal, so the body is the four
            // characters "[]" with their quotes, not an empty array.
            var content = new StringContent(JsonConvert.SerializeObject("[]"), System.Text.Encoding.UTF8, "application/json");
            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The reply body must be a JSON boolean; the method returns what the server reports,
            // not the HTTP status.
            return JsonConvert.DeserializeObject<bool>(responseContent);
        }

        // Method to save workspace
        public async Task<bool> SaveWorkspace(StrikeProfilesUA newProfile)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/SaveWorkspace";
            // The whole profile object is posted as the body. The three workspace methods differ
            // only in endpoint.
            var content = new StringContent(JsonConvert.SerializeObject(newProfile), System.Text.Encoding.UTF8, "application/json");
            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<bool>(responseContent);
        }

        // Method to save workspace as a new profile
        public async Task<bool> SaveAsWorkspace(StrikeProfilesUA newProfile)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/SaveAsWorkspace";
            var content = new StringContent(JsonConvert.SerializeObject(newProfile), System.Text.Encoding.UTF8, "application/json");
            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<bool>(responseContent);
        }

        // Method to delete workspace
        public async Task<bool> DeleteWorkspace(StrikeProfilesUA newProfile)
        {
            var endpoint = $"{this.baseUrl}/ralvoria/ua/DeleteWorkspace";
            var content = new StringContent(JsonConvert.SerializeObject(newProfile), System.Text.Encoding.UTF8, "application/json");
            var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
            var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<bool>(responseContent);
        }

        // Method to set default profile
        internal async Task<bool> SetDefaultProfile(StrikeProfilesUA profile)
        {
            try
            {
                var endpoint = $"{this.baseUrl}/ralvoria/ua/SetDefaultProfile";
                var content = new StringContent(JsonConvert.SerializeObject(profile), System.Text.Encoding.UTF8, "application/json");
                var response = await Globals.client.SendAsync(CreateRequest(endpoint, content)).ConfigureAwait(false);
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Returns true once any reply body has been read, whatever its status, so only
                // transport errors signal failure.
                return true;
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception, so callers see the original exception
                // and stack trace.
                throw;
            }
        }

    }
}

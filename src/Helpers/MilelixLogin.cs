using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DradaTra.Properties;
using DradaTra.SQLite;
using MilelixRealtimeAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Client of the service's log-in: signs the agent in, keeps the returned line, tokens and
    /// statuses, sends status changes and raises the agent's realtime events.
    /// </summary>
    public class MilelixLogin
    {
        public class LoginStatus
        {
            public int LoginStatusId { get; set; }
            public string LoginStatusName { get; set; }
            public string LoginStatusColor { get; set; }
        }

        /// <summary>
        /// Statuses of the last log-in, or of the local cache when the service was out of reach.
        /// </summary>
        public static List<LoginStatus> LoginStatusList;

        /// <summary>
        /// Tokens stored by the last log-in or refresh.
        /// </summary>
        public static MilelixLoginTokenInfo Tokens;

        // One feed serves the agent's events, whichever MilelixLogin signed in last.
        private static MilelixRealtimeListener realtimeListener;

        public string ExtensionUsername;
        public string ExtensionPassword;
        public string ServerIP;
        public bool IsSRtp;
        public bool SoftphonePopupButton;

        public event EventHandler<MilelixRealtimeResponseArgs> LoginStatusChangeEvent;
        public event EventHandler<MilelixRealtimeResponseArgs> StartRecButton;
        public event EventHandler LoginStatusSendComplete;

        /// <summary>
        /// Service address taken from the RefreshTokenUrl setting, e.g. /login on its host.
        /// </summary>
        public static string ServiceUrl(string path)
        {
            return new Uri(new Uri(Settings.Default.RefreshTokenUrl), path).ToString();
        }

        /// <summary>
        /// Signs in with a user name and password, or with an SSO token (providerId 1 Microsoft, 2
        /// Google). Returns 0 on success, -1 for a wrong user or password, -3 when the service
        /// cannot be reached and -2 for any other error.
        /// </summary>
        public int SendLogin(string userName, string password, string code, string authResult, int providerId)
        {
            var request = new JObject
            {
                ["UserName"] = userName,
                ["Password"] = password,
                ["Code"] = code,
                ["AuthResult"] = authResult,
                ["ProviderId"] = providerId
            };
            JObject answer;
            int result = Post("/login", request, null, out answer);
            if (result != 0)
                return result;

            Settings.Default.MilelixLoginEmail = providerId == 1 ? "MicrosoftAuth" : providerId == 2 ? "GoogleAuth" : userName;
            Settings.Default.MilelixHashPassWord = string.IsNullOrEmpty(password) ? "" : Hash(password);
            var db = new DB();
            db.InitDB();
            Tokens = new MilelixLoginTokenInfo((string)answer["Token"], (string)answer["TokenExpiry"], (string)answer["RefreshToken"], (string)answer["RefreshTokenExpiry"]);
            db.SettingSave(new MilelixSetting
            {
                VcLoginUser = Settings.Default.MilelixLoginEmail,
                VcLoginHashPassword = Settings.Default.MilelixHashPassWord,
                VcToken = Tokens.Token,
                VcTokenExpiry = Tokens.TokenExpiry,
                VcRefreshToken = Tokens.RefreshToken,
                VcRefreshTokenExpiry = Tokens.RefreshTokenExpiry
            });
            Accept(answer, db);
            return 0;
        }

        /// <summary>
        /// Signs in again with the stored token; when the service refuses it, or useRefreshToken is
        /// set, the stored refresh token first buys new tokens. With the service out of reach the
        /// cached statuses are used. Returns as SendLogin.
        /// </summary>
        public int SendReLogin(bool useRefreshToken, bool sendDefaultStatus)
        {
            var db = new DB();
            db.InitDB();
            var setting = db.LoadSettingFromDb();
            JObject answer = null;
            int result = useRefreshToken ? -1 : Post("/relogin", new JObject(), setting.VcToken, out answer);
            if (result == -1)
            {
                JObject tokens;
                result = Post("/refresh", new JObject(), setting.VcRefreshToken, out tokens);
                if (result == 0)
                {
                    var tokenInfo = new MilelixLoginTokenInfo((string)tokens["Token"], (string)tokens["TokenExpiry"], (string)tokens["RefreshToken"], (string)tokens["RefreshTokenExpiry"]);
                    db.SettingUpdateToken(setting.VcToken, tokenInfo);
                    Tokens = tokenInfo;
                    result = Post("/relogin", new JObject(), tokenInfo.Token, out answer);
                }
            }
            if (result == -3)
                LoginStatusList = db.GetLoginStatusListFromDb();
            if (result != 0)
                return result;
            Accept(answer, db);
            if (sendDefaultStatus)
                SetLoginStatus(Settings.Default.DefaultUserLoginStatus, true);
            return 0;
        }

        /// <summary>
        /// Sends the agent's status before it returns, so that a program about to exit has sent
        /// it. LoginStatusSendComplete is raised once the service has answered; with wait false on
        /// a worker thread.
        /// </summary>
        public void SetLoginStatus(int loginStatusId, bool wait)
        {
            JObject answer;
            int result = Post("/status", new JObject { ["LoginStatusId"] = loginStatusId }, new DB().LoadSettingFromDb().VcToken, out answer);
            if (result != 0)
                MilelixLogger.LOGGER.Error("SetLoginStatus failed: " + result);
            if (wait)
                LoginStatusSendComplete?.Invoke(this, EventArgs.Empty);
            else
                new Thread(() => LoginStatusSendComplete?.Invoke(this, EventArgs.Empty)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Fills LoginStatusList with the statuses cached by the last log-in.
        /// </summary>
        public static void LoadCachedStatuses()
        {
            var db = new DB();
            db.InitDB();
            LoginStatusList = db.GetLoginStatusListFromDb();
        }

        /// <summary>
        /// Stops the agent's realtime events (on sign-out).
        /// </summary>
        public static void StopRealtime()
        {
            realtimeListener?.Stop();
        }

        /// <summary>
        /// Keeps the line, the user and the statuses of a successful log-in, and listens to the
        /// agent's realtime events.
        /// </summary>
        private void Accept(JObject answer, DB db)
        {
            var line = answer["Extension"];
            ExtensionUsername = (string)line["Username"];
            ExtensionPassword = (string)line["Password"];
            ServerIP = (string)line["ServerIP"];
            IsSRtp = (bool)line["IsSRtp"];
            SoftphonePopupButton = (bool)answer["SoftphonePopupButton"];
            Settings.Default.SoftphonePopupButton = SoftphonePopupButton;
            Settings.Default.SoftphoneMuteRecording = (bool)answer["SoftphoneMuteRecording"];
            Settings.Default.SoftphoneEndCallStatusEnabled = (bool)answer["SoftphoneEndCallStatusEnabled"];
            Settings.Default.SoftphoneHideSSO = (bool)answer["SoftphoneHideSSO"];
            Settings.Default.SoftphoneDisableDND = (bool)answer["SoftphoneDisableDND"];
            Settings.Default.SpeedDialsTeamExtensions = answer["SpeedDialsTeamExtensions"].ToObject<List<SpeedDialsJsonMapper>>();

            Settings.Default.MilelixUserName = (string)answer["UserName"];
            Settings.Default.MilelixUserID = (string)answer["UserID"];
            Settings.Default.MilelixUserCode = (string)answer["UserCode"];

            LoginStatusList = answer["Statuses"].ToObject<List<LoginStatus>>();
            db.ClearLoginStatusTable();
            db.InsertIntoLoginStatusTable(LoginStatusList);

            realtimeListener?.Stop();
            realtimeListener = new MilelixRealtimeListener(ServiceUrl("/realtime?token=" + Uri.EscapeDataString((string)answer["Token"] ?? "")), "EXTENSION", "CALL");
            realtimeListener.EventReceived += RealtimeEvent;
            realtimeListener.Start();
        }

        private void RealtimeEvent(object sender, MilelixRealtimeResponseArgs e)
        {
            // CALL events are the agent's own calls (answered, hung up); EXTENSION events carry the
            // team's statuses, this agent's among them.
            string reason = (string)((JToken)e.Data)["reason"];
            if (e.Name == "EXTENSION" && reason == "userStatusUpdate")
                LoginStatusChangeEvent?.Invoke(this, e);
            else if (e.Name == "CALL")
                StartRecButton?.Invoke(this, e);
        }

        /// <summary>
        /// Posts JSON to the service. 0 with the answer, -1 when the service refuses the user or
        /// token (401), -3 when it cannot be reached, -2 otherwise.
        /// </summary>
        private static int Post(string path, JObject request, string bearer, out JObject answer)
        {
            answer = null;
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    if (!string.IsNullOrEmpty(bearer))
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + bearer;
                    answer = JsonConvert.DeserializeObject<JObject>(client.UploadString(ServiceUrl(path), request.ToString(Formatting.None)), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    return 0;
                }
            }
            catch (WebException ex)
            {
                MilelixLogger.LOGGER.Error("MilelixLogin " + path + ": " + ex.Message);
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                    return -3;
                return response.StatusCode == HttpStatusCode.Unauthorized ? -1 : -2;
            }
            catch (JsonException ex)
            {
                MilelixLogger.LOGGER.Error("MilelixLogin " + path + ": " + ex.Message);
                return -2;
            }
        }

        private static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }
    }
}

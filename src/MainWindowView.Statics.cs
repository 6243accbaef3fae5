/*
 * Holds the static settings every MainWindowView instance shares: default heights for four panels,
 * a dial-input character filter, the Google sign-in scopes and client identity, and the statistics
 * and login state that change at runtime.
 */
using System;
using System.Windows;
using Google.Apis.Auth.OAuth2;
using Google.Apis.People.v1;
using System.Text.RegularExpressions;
using DradaTra.Models;


namespace DradaTra
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        #region Constants

        private static readonly double _HeightTabCallHistoryByDefault = 500.0;
        private static readonly double _HeightTabSpeedDialListByDefault = 420.0;
        private static readonly double _HeightStatusLogListDefault = 240.0;
        private static readonly double _HeightBreaksDurationDefault = 270.0;
        
        /// <summary>
        /// Matches any single character other than a digit, #, * or P; in "555-12#" only "-"
        /// matches.
        /// </summary>
        private static readonly string _RegexPatternDialInput = @"[^\d#*P]";

        /// <summary>
        /// Static initializers run in textual order, so this must follow the pattern field;
        /// otherwise the pattern would still be null.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _RegexDialInput =
            new Regex(_RegexPatternDialInput);

        #endregion






        #region Google services
        /// <summary>
        /// Requested together at Google sign-in, mixing plain OpenID scope names with PeopleService
        /// scope constants.
        /// </summary>
        static string[] Scopes =
        {
            "profile",
            "openid",
            "email",
            PeopleService.Scope.Contacts,
            PeopleService.Scope.UserinfoProfile, //to view your personal info, including any personal info you've made publicly available
            PeopleService.Scope.PlusLogin,       //to know who you are on Google
            PeopleService.Scope.UserinfoEmail,   //to know your email address
            PeopleService.Scope.UserEmailsRead   //to view your email addresses
        };

        static string ApplicationName = "People API .NET Quickstart";

        private static ClientSecrets secrets = new ClientSecrets()
        {
            ClientId = "<google-client-id>",
            ClientSecret = "<google-client-secret>"
        };
        #endregion

        private static DateTime LastStatisticsUpdate = DateTime.Now;

        /// <summary>
        /// Starts null, so any reader must handle the case where it is not yet set.
        /// </summary>
        private static SoftphoneDashboardStatistics DashboardStatistics = null;

        /// <summary>
        /// Static and public, so one value is shared across all windows.
        /// </summary>
        public static bool loginStatusTriggered = false;
        public static bool loginStatusFromMonitorTrigger = false;
    }
}

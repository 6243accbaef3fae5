using System;
using System.Linq;
using System.Net;
using DradaTra.Helpers;
using Newtonsoft.Json;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Answer of the SSO lookup: ID -1 no SSO, 1 Microsoft, 2 Google.
    /// </summary>
    public class ResponseSAML
    {
        public int ID { get; set; }
    }

    public static class SamlHelper
    {
        /// <summary>
        /// The domain of a user principal name or e-mail ("a@b.com" gives "b.com"); "" without one.
        /// </summary>
        public static string GetDomain(string upn)
        {
            int at = (upn ?? "").LastIndexOf('@');
            return at < 0 ? "" : upn.Substring(at + 1).ToLowerInvariant();
        }

        /// <summary>
        /// Asks the service whether the domain signs in through SSO; -1 when it does not or the
        /// service cannot tell.
        /// </summary>
        public static ResponseSAML IsSamlDomain(string domain)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var details = JsonConvert.DeserializeObject<Saml.SamlDomainDetails>(
                        client.DownloadString(MilelixLogin.ServiceUrl("/saml?domain=" + Uri.EscapeDataString(domain))));
                    return new ResponseSAML { ID = details?.ID ?? -1 };
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("IsSamlDomain exception", ex);
                return new ResponseSAML { ID = -1 };
            }
        }

        /// <summary>
        /// Forgets the Microsoft accounts cached by MSAL, so the next SSO log-in asks again.
        /// </summary>
        public static void SamlLogout()
        {
            foreach (var account in App.PublicClientApp.GetAccountsAsync().Result.ToList())
                App.PublicClientApp.RemoveAsync(account).Wait();
        }
    }
}

/*
 * Holds an access token, a refresh token and their expiry values, all set together by the
 * constructor.
 */
using Microsoft.Graph;

namespace DradaTra.Helpers
{
    public class MilelixLoginTokenInfo
    {
        public string Token;
        /// <summary>
        /// Expiries are kept as raw strings, and nothing here parses them.
        /// </summary>
        public string TokenExpiry;
        public string RefreshToken;
        public string RefreshTokenExpiry;

        public MilelixLoginTokenInfo(string token, string tokenExpiry, string refreshToken, string refreshTokenExpiry)
        {
            Token = token;
            TokenExpiry = tokenExpiry;
            RefreshToken = refreshToken;
            RefreshTokenExpiry = refreshTokenExpiry;
        }

    }
}

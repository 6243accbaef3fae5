/*
 * Holds login user, hashed password, and access and refresh tokens with their expiries, all as
 * strings.
 */
namespace DradaTra.Helpers
{
    public class MilelixSetting
    {
        public string VcLoginUser;
        public string VcLoginHashPassword;
        public string VcToken;
        public string VcTokenExpiry;
        public string VcRefreshToken;
        public string VcRefreshTokenExpiry;
    }

}

using System.IO;
using Microsoft.Identity.Client;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Keeps MSAL's user token cache in a file, so a Microsoft sign-in survives a restart.
    /// </summary>
    public static class TokenCacheHelper
    {
        public static readonly string CacheFilePath = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Milelix", "msalcache.bin");

        private static readonly object FileLock = new object();

        public static void EnableSerialization(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(args =>
            {
                lock (FileLock)
                    args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath) ? File.ReadAllBytes(CacheFilePath) : null);
            });
            tokenCache.SetAfterAccess(args =>
            {
                if (!args.HasStateChanged) return;
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath));
                    File.WriteAllBytes(CacheFilePath, args.TokenCache.SerializeMsalV3());
                }
            });
        }
    }
}

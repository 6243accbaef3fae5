using System.Configuration;

namespace DradaTra.Tests
{
    /// <summary>
    /// The program's Properties.Settings.Default (an internal class), reached through its public
    /// base type.
    /// </summary>
    public static class AppSettings
    {
        public static ApplicationSettingsBase Default =>
            (ApplicationSettingsBase)typeof(DradaTra.Helpers.MilelixLogin).Assembly.GetType("DradaTra.Properties.Settings").GetProperty("Default").GetValue(null);
    }
}

/*
 * Checks the SQLite storage layer on a fresh database file per test, so these tests never touch
 * the default database that the sign-in tests use. NewDb points DB at a unique temporary file and
 * creates its tables. Settings rows, token updates and sign-out are then read back through
 * LoadSettingFromDb. Call history is written through CallHistoryController and reloaded with
 * InitializeHistory.
 */
using System;
using System.IO;
using System.Linq;
using DradaTra.Enums;
using DradaTra.Helpers;
using DradaTra.SQLite;
using Xunit;

namespace DradaTra.Tests
{
    public class StorageTests
    {
        private static DB NewDb()
        {
            // A GUID file name keeps each test's database apart, and InitDB must report success
            // before the test goes on.
            var db = new DB { DbFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite") };
            Assert.True(db.InitDB());
            return db;
        }

        [Fact]
        public void Settings_NewestActiveRowIsLoadedTokensUpdateAndSignOutClearsIt()
        {
            var db = NewDb();
            // Two rows are saved, and the later one, "agent", is the one loaded.
            db.SettingSave(new MilelixSetting { VcLoginUser = "old", VcToken = "t0" });
            db.SettingSave(new MilelixSetting { VcLoginUser = "agent", VcToken = "t1", VcRefreshToken = "r1" });
            Assert.Equal("agent", db.LoadSettingFromDb().VcLoginUser);

            // The update is keyed by the current token t1. The expiry strings are stored and read
            // back exactly as given.
            db.SettingUpdateToken("t1", new MilelixLoginTokenInfo("t2", "2030-01-01", "r2", "2030-02-01"));
            var updated = db.LoadSettingFromDb();
            Assert.Equal("t2", updated.VcToken);
            Assert.Equal("r2", updated.VcRefreshToken);
            Assert.Equal("2030-02-01", updated.VcRefreshTokenExpiry);

            db.SettingSignOut();
            // After sign-out a row still loads, but its token is null.
            Assert.Null(db.LoadSettingFromDb().VcToken);
        }

        [Fact]
        public void CallHistory_StoredCallsComeBackNewestFirstWithTypeAndDuration()
        {
            // The history is filtered by the MilelixUserID in the shared settings.
            AppSettings.Default["MilelixUserID"] = "101";
            var history = new CallHistoryController { db = NewDb() };
            var start = DateTime.Now.AddMinutes(-10);
            history.AddHistoryCalls(start, "Dana", "0541112222", CALL_HISTORY_TYPES.MISSED, TimeSpan.Zero, "");
            history.AddHistoryCalls(start.AddMinutes(5), "Support", "200", CALL_HISTORY_TYPES.OUTGOING, TimeSpan.FromSeconds(12.5), "");
            // Added calls are listed in memory before any reload.
            Assert.Equal(2, history.callHistoryList.Count);

            history.InitializeHistory();
            var calls = history.callHistoryList.ToList();
            // The reload orders newest first, so the outgoing call made 5 minutes later leads.
            // Caller IDs are trimmed before comparing.
            Assert.Equal(new[] { "200", "0541112222" }, calls.Select(c => c.CallerID.Trim()));
            Assert.Equal(CALL_HISTORY_TYPES.OUTGOING, calls[0].CallType);
            Assert.Equal(TimeSpan.FromSeconds(12), calls[0].duration); // the INT column keeps whole seconds
            Assert.Equal(CALL_HISTORY_TYPES.MISSED, calls[1].CallType);

            // Another user's history is not shown.
            AppSettings.Default["MilelixUserID"] = "102";
            history.InitializeHistory();
            // With user 102 set, the reload shows none of user 101's calls.
            Assert.Equal(0, history.callHistoryList.Count);
        }
    }
}

/*
 * Stores call history, saved login settings and login statuses in one SQLite file under the user's
 * local application data. InitDB creates the folder, the file and any missing tables. After that,
 * each public method opens a new connection into the shared dbCon field, runs its SQL and closes
 * it. ExecuteQuery opens nothing: it runs on whatever dbCon its caller has just opened. Because
 * every method replaces the same dbCon, calls on one instance must not overlap.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObservableImmutable;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DradaTra.Enums;
using DradaTra.Helpers;
using DradaTra.Properties;

namespace DradaTra.SQLite
{
    public class DB
    {

        #region DB Connection and folder create

        /// <summary>
        /// Shared by every method. Each method that opens a connection assigns a new one here, and
        /// ExecuteQuery and isTableExists run on whatever this field holds.
        /// </summary>
        private SQLiteConnection dbCon;

        /// <summary>
        /// Every connection string is built from this path, so changing it redirects all later
        /// calls.
        /// </summary>
        public string DbFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"Milelix\JalviNix.sqlite");

        /// <summary>
        /// Returns false only when an exception reaches this catch. The table helpers catch their
        /// own errors, so a failed CREATE still ends in true.
        /// </summary>
        public bool InitDB()
        {
            try
            {


                //Create the folder and the file
                Directory.CreateDirectory(Path.GetDirectoryName(DbFilePath));
                // An existing file is kept, so earlier data survives each start.
                if (!File.Exists(DbFilePath))
                    SQLiteConnection.CreateFile(DbFilePath);

                dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;");
                dbCon.Open();

                //Create tables if note exist
                if (!isTableExists("calls"))
                {
                    // The index is created only together with a new calls table, so a file that
                    // already has the table gets no index here.
                    createCallsTable();
                    createCallsTableIndex();
                }
                if (!isTableExists("Setting"))
                {
                    createSettingTable();
                }
                if (!isTableExists("LoginStatus"))
                {
                    createLoginStatusTable();
                }
                // Closes and disposes the connection; later methods open their own.
                CloseCon();
                return true;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("InitDB exception", ex);
                return false;
            }
        }

        private void createCallsTable()
        {

            try
            {
                // SoftPhoneCallId grows with each insert, which gives LoadCallsFromDb its
                // newest-first order. RecordUrl is not written by AddCallToDB and stays NULL.
                string sql_create_table = "CREATE TABLE calls ( [SoftPhoneCallId] INTEGER PRIMARY KEY   AUTOINCREMENT, "
                                                + "[CallerID] NCHAR (20)  NOT NULL, [CallerName] NCHAR (40) NOT NULL, "
                                                + "[CallStart] DATETIME NOT NULL, [Duration] INT NOT NULL, [CallType] INT NOT NULL, "
                                                + "[RecordUrl] NCHAR (1024) NULL, [TransferedTo] NCHAR (20) NULL, "
                                                + "[UserName] NCHAR (50) NOT NULL, [UserID] INT NOT NULL)";
                SQLiteCommand cmd = new SQLiteCommand(sql_create_table, dbCon);
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("createCallsTable Error ...", ex);

            }
        }

        private void createCallsTableIndex()
        {

            try
            {
                // Serves the UserID filter in LoadCallsFromDb.
                string sql_create_table = "CREATE INDEX idx_calls_UserID ON calls([UserID]); ";
                SQLiteCommand cmd = new SQLiteCommand(sql_create_table, dbCon);
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("createCallsTableIndex Error ...", ex);

            }
        }


        private void createSettingTable()
        {

            try
            {
                // SettingStatus 1 marks a row that LoadSettingFromDb may return, and 2 marks a
                // signed-out row. Token expiries are kept as text.
                string sql_create_table = "CREATE TABLE Setting ( [SettingId] INTEGER PRIMARY KEY   AUTOINCREMENT, "
                                                + "[VcLoginUser]        NCHAR (50)    NULL, "
                                                + "[VcLoginHashPassword]      NCHAR (50)    NULL, "
                                                + "[version]      NCHAR (30)    NULL, "
                                                + "[SettingStatus]     int    NULL, "
                                                + "[VcToken]   NCHAR (500)    NULL, "
                                                + "[VcTokenExpiry]   NCHAR (500)    NULL, "
                                                + "[VcRefreshToken]   NCHAR (500)    NULL, "
                                                + "[VcRefreshTokenExpiry]   NCHAR (500)    NULL"
                                                + " )";
                SQLiteCommand cmd = new SQLiteCommand(sql_create_table, dbCon);
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("createSettingTable Error ...", ex);

            }
        }

        private void createLoginStatusTable()
        {

            try
            {
                // Id is only a row key; lookups read LoginStatusId, which is not unique.
                string sql_create_table = "CREATE TABLE LoginStatus ( [Id] INTEGER PRIMARY KEY AUTOINCREMENT, [LoginStatusId] int NOT NULL, "
                                                + "[LoginStatusName] NCHAR (50) NOT NULL, "
                                                + "[LoginStatusColor] NCHAR (20) NOT NULL)";
                SQLiteCommand cmd = new SQLiteCommand(sql_create_table, dbCon);
                cmd.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("createLoginStatusTable Error ...", ex);

            }
        }
        /// <summary>
        /// Inserts a new row instead of updating, with version '0.0.0' and status 1.
        /// LoadSettingFromDb takes the highest SettingId with status 1, so the newest save wins.
        /// </summary>
        public void SettingSave(MilelixSetting setting)
        {
            try
            {
                dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
                dbCon.Open();

                string sql_insert_custom_setting = "INSERT INTO `Setting`(`VcLoginUser`, `VcLoginHashPassword`, `version`, `SettingStatus`, `VcToken`, `VcTokenExpiry`, `VcRefreshToken`, `VcRefreshTokenExpiry` ) "
                                                 + "VALUES (@VcLoginUser, @VcLoginHashPassword, '0.0.0', 1, @VcToken, @VcTokenExpiry, @VcRefreshToken, @VcRefreshTokenExpiry);";

                SQLiteCommand cmd = new SQLiteCommand(sql_insert_custom_setting, dbCon);
                // AsText turns null into an empty string, so a missing value reads back as empty
                // text.
                cmd.Parameters.AddWithValue("@VcLoginUser", AsText(setting.VcLoginUser));
                cmd.Parameters.AddWithValue("@VcLoginHashPassword", AsText(setting.VcLoginHashPassword));
                cmd.Parameters.AddWithValue("@VcToken", AsText(setting.VcToken));
                cmd.Parameters.AddWithValue("@VcTokenExpiry", AsText(setting.VcTokenExpiry));
                cmd.Parameters.AddWithValue("@VcRefreshToken", AsText(setting.VcRefreshToken));
                cmd.Parameters.AddWithValue("@VcRefreshTokenExpiry", AsText(setting.VcRefreshTokenExpiry));
                cmd.ExecuteNonQuery();
                // Reached only on success; on failure the catch disposes the connection instead.
                dbCon.Close();

            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("createSettingTable Error ...", ex);
                dbCon?.Dispose();

            }
        }

        /// <summary>
        /// Marks every active row as signed out. After this, LoadSettingFromDb finds no active row
        /// and returns a new, unfilled MilelixSetting.
        /// </summary>
        public void SettingSignOut()
        {
            try
            {
                dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
                dbCon.Open();

                string sql_insert_custom_setting = "UPDATE `Setting` SET `SettingStatus`=2 WHERE `SettingStatus`=1 ";

                SQLiteCommand cmd = new SQLiteCommand(sql_insert_custom_setting, dbCon);
                cmd.ExecuteNonQuery();
                dbCon.Close();

            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("createSettingTable Error ...", ex);
                dbCon?.Dispose();

            }
        }

        /// <summary>
        /// Return true or false if table exist at the database, 
        /// return true if table exist, return false if table doesn't exist.
        /// </summary>
        private bool isTableExists(string tableName)
        {

            int rows = 0;

            // Runs on the current dbCon without opening it, so InitDB opens the connection before
            // calling this.
            if (tableName == null || dbCon == null)
            {

                return false;
            }

            // COUNT(*) yields exactly one row holding 0 or 1, so the loop below reads it once. The
            // table name is bound as a parameter.
            string sql_table_exist = "SELECT COUNT(*) as TableCount FROM sqlite_master WHERE type = 'table' AND name = @tableName";
            SQLiteCommand cmd = new SQLiteCommand(sql_table_exist, dbCon);
            cmd.Parameters.AddWithValue("@tableName", tableName);

            //Load the results into a sqlite reader
            SQLiteDataReader dbTableReader = cmd.ExecuteReader();

            //Read the table count
            while (dbTableReader.Read())
                rows = int.Parse(dbTableReader["TableCount"].ToString());

            //Clean up after ourselves
            dbTableReader.Dispose();

            //If we have a value greater than 0, then our table exists
            return rows > 0;

        }

        /// <summary>
        /// Maps null to an empty string and anything else to its ToString text; for example, the
        /// integer 42 becomes the text 42.
        /// </summary>
        private static string AsText(object value)
        {
            return value?.ToString() ?? string.Empty;
        }
        #endregion

        #region ExecuteNonQuery, execute sql query, Return the affected rows, return -500 for fail

        /// <summary>
        /// Opens its own connection, runs the statement and closes it, also when it fails. Returns
        /// the affected row count, or -500 on any exception, so callers must test for -500 rather
        /// than catch.
        /// </summary>
        public int ExecuteNonQuery(string SqlStr)
        {
            int res;
            try
            {
                dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
                dbCon.Open();
                res = new SQLiteCommand(SqlStr, dbCon).ExecuteNonQuery();
                CloseCon();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("ExecuteNonQuery Error ...: ", ex);
                // CloseCon is skipped when an exception is thrown, so the connection is disposed
                // here.
                dbCon?.Dispose();
                // No real affected-row count is negative, so -500 cannot be confused with a
                // result.
                res = -500;
            }
            return res;
        }

        public int ExecuteNonQuery(string SqlStr, params SQLiteParameter[] parameters)
        {
            int res;
            try
            {
                dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
                dbCon.Open();
                var cmd = new SQLiteCommand(SqlStr, dbCon);
                // Parameters are matched to the SQL by name; an empty array runs the statement
                // with nothing bound.
                cmd.Parameters.AddRange(parameters);
                res = cmd.ExecuteNonQuery();
                CloseCon();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("ExecuteNonQuery Error ...: ", ex);
                dbCon?.Dispose();
                res = -500;
            }
            return res;
        }

        /// <summary>
        /// Throws if dbCon was never assigned. A disposed connection cannot be reopened, so each
        /// method builds a new one.
        /// </summary>
        public void CloseCon()
        {
            dbCon.Close();
            dbCon.Dispose();
        }


        /// <summary>
        /// Opens nothing, so dbCon must already be open. On failure it logs and returns null.
        /// Otherwise the caller owns the reader and must dispose it before closing the connection.
        /// </summary>
        public SQLiteDataReader ExecuteQuery(string SqlStr)
        {
            SQLiteDataReader res;
            try
            {
                SQLiteCommand str = new SQLiteCommand(SqlStr, dbCon);
                res = str.ExecuteReader();

            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("ExecuteNonQuery Error ...: ", ex);
                return null;
            }
            return res;
        }

        #endregion

        #region Login Status

        /// <summary>
        /// With no stored user name, it first checks that the LoginStatus table exists, so a new
        /// file gives an empty list. With a user name it queries directly; if the table is missing,
        /// ExecuteQuery returns null, which also gives an empty list. Parse errors are not caught
        /// here and reach the caller after finally disposes the connection.
        /// </summary>
        internal List<MilelixLogin.LoginStatus> GetLoginStatusListFromDb()
        {
            var loginlist = new List<MilelixLogin.LoginStatus>();
            int isExists = 0;
            dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
            try
            {
                // Only logs; nothing is created in this branch.
                if (Settings.Default.MilelixUserName.Length <= 0 && !File.Exists(DbFilePath))
                {
                    MilelixLogger.LOGGER.Info("Create SQlite DB");
                }
                dbCon.Open();


                if (Settings.Default.MilelixUserName.Length <= 0)
                {
                    var sql = "SELECT count(1) as LoginStatusExists  FROM sqlite_master WHERE type='table' AND name='LoginStatus';";
                    var sqlite_loginstatus_res = ExecuteQuery(sql);
                    if (sqlite_loginstatus_res != null)
                    {
                        while (sqlite_loginstatus_res.Read())
                        {
                            isExists = int.Parse(sqlite_loginstatus_res["LoginStatusExists"].ToString());

                        }
                        sqlite_loginstatus_res.Dispose();
                    }

                    // isExists stays 0 when the existence query failed, so no rows are read.
                    if (isExists > 0)
                    {
                        var sql_select_loginstatus = "SELECT LoginStatusId , LoginStatusName, LoginStatusColor from LoginStatus";
                        var sqlite_loginstatus_Reader = ExecuteQuery(sql_select_loginstatus);
                        if (sqlite_loginstatus_Reader == null)
                        {
                            dbCon.Close();
                            return loginlist;
                        }
                        // int.Parse throws on a non-numeric LoginStatusId, which ends the whole
                        // load.
                        while (sqlite_loginstatus_Reader.Read())
                        {
                            loginlist.Add(new MilelixLogin.LoginStatus
                            {
                                LoginStatusId = int.Parse(sqlite_loginstatus_Reader["LoginStatusId"].ToString()),
                                LoginStatusName = sqlite_loginstatus_Reader["LoginStatusName"].ToString(),
                                LoginStatusColor = sqlite_loginstatus_Reader["LoginStatusColor"].ToString(),
                            });

                        }
                        sqlite_loginstatus_Reader.Dispose();
                    }

                }
                else
                {


                    var sql_select_loginstatus = "SELECT LoginStatusId , LoginStatusName, LoginStatusColor from LoginStatus";
                    var sqlite_loginstatus_Reader = ExecuteQuery(sql_select_loginstatus);
                    if (sqlite_loginstatus_Reader == null)
                    {
                        dbCon.Close();
                        return loginlist;
                    }
                    while (sqlite_loginstatus_Reader.Read())
                    {
                        loginlist.Add(new MilelixLogin.LoginStatus
                        {
                            LoginStatusId = int.Parse(sqlite_loginstatus_Reader["LoginStatusId"].ToString()),
                            LoginStatusName = sqlite_loginstatus_Reader["LoginStatusName"].ToString(),
                            LoginStatusColor = sqlite_loginstatus_Reader["LoginStatusColor"].ToString(),
                        });

                    }
                    sqlite_loginstatus_Reader.Dispose();
                    dbCon.Close();
                }
                return loginlist;
            }
            finally
            {
                // Runs on every exit, including exceptions from Open or from parsing.
                dbCon?.Dispose();
            }
        }
        #endregion

        #region CallsHistory Item CRUD operations

        /// <summary>
        /// Returns at most 500 calls of the current user, newest first. Rows that fail to convert
        /// are logged and skipped.
        /// </summary>
        public ObservableImmutableList<HistoryCall> LoadCallsFromDb()
        {
            var res = new ObservableImmutableList<HistoryCall>();

            // With no user id there is no filter value, so an empty list is returned before the
            // file is opened.
            if (string.IsNullOrEmpty(Settings.Default.MilelixUserID))
                return res;


            dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
            dbCon.Open();
            // The id is parsed and printed back, so only an integer enters the SQL: " 42 " becomes
            // '42'. A non-numeric id makes int.Parse throw to the caller. SQLite applies the INT
            // column's affinity to the quoted text, so '42' matches the stored 42.
            var sqlite_select_rdr = ExecuteQuery("SELECT [SoftPhoneCallId] ,[CallerID] ,[CallerName] ,[CallStart] ,[Duration] ,[CallType] ,[RecordUrl] ,[TransferedTo] FROM [calls] WHERE [UserID] = '" + int.Parse(Settings.Default.MilelixUserID.Trim()).ToString() + "' ORDER BY Calls.SoftPhoneCallId DESC LIMIT 500;");
            if (sqlite_select_rdr == null)
            {
                CloseCon();
                return res;
            }

            while (sqlite_select_rdr.Read())
            {
                try
                {
                    // CallStart is parsed with the current culture, matching the ToString text
                    // that AddCallToDB stored. A culture change between writing and reading can
                    // make DateTime.Parse fail for that row.
                    res.Add(new HistoryCall
                    {
                        CallerID = sqlite_select_rdr["CallerID"].ToString(),
                        CallerName = sqlite_select_rdr["CallerName"].ToString(),
                        CallStart = DateTime.Parse(sqlite_select_rdr["CallStart"].ToString()),
                        CallType = (CALL_HISTORY_TYPES)int.Parse(sqlite_select_rdr["CallType"].ToString()),
                        TransferedTo = sqlite_select_rdr["TransferedTo"].ToString(),
                        // [Duration] is declared INT, so the reader converts a fractional value to
                        // whole seconds before int.Parse reads it.
                        duration = TimeSpan.FromSeconds(int.Parse(sqlite_select_rdr["duration"].ToString())),
                    });

                }
                catch (Exception ex)
                {
                    // A row that fails to convert is skipped, and the loop goes on with the next
                    // one.
                    Debug.WriteLine(ex);
                    MilelixLogger.LOGGER.ErrorException("LoadCallsFromDb exception", ex);

                }

            }

            // The reader is disposed before CloseCon closes its connection.
            sqlite_select_rdr.Dispose();
            CloseCon();
            return res;
        }
        #endregion

        #region Settings Item CRUD operations
        /// <summary>
        /// Reads the newest row still marked active. When there is none, or the query fails, it
        /// returns a new MilelixSetting with no values read.
        /// </summary>
        public MilelixSetting LoadSettingFromDb()
        {
            var res = new MilelixSetting();

            dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
            dbCon.Open();

            var sqlite_select_rdr = ExecuteQuery("SELECT   VcLoginUser "
                + " ,VcLoginHashPassword"
                + ", VcToken"
                + ",  VcTokenExpiry"
                + ",  VcRefreshToken"
                + ",  VcRefreshTokenExpiry "
                + " FROM [Setting]"
                + " WHERE `SettingStatus`=1 "
                + "   ORDER BY `SettingId` DESC"
                + "   LIMIT 1;");

            if (sqlite_select_rdr == null) { CloseCon(); return res; }

            // LIMIT 1 makes this loop run at most once.
            while (sqlite_select_rdr.Read())
            {
                try
                {
                    res.VcLoginUser = sqlite_select_rdr["VcLoginUser"].ToString();
                    res.VcLoginHashPassword = sqlite_select_rdr["VcLoginHashPassword"].ToString();
                    res.VcToken = sqlite_select_rdr["VcToken"].ToString();
                    res.VcTokenExpiry = sqlite_select_rdr["VcTokenExpiry"].ToString();
                    res.VcRefreshToken = sqlite_select_rdr["VcRefreshToken"].ToString();
                    res.VcRefreshTokenExpiry = sqlite_select_rdr["VcRefreshTokenExpiry"].ToString();

                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("LoadSettingFromDb exception", ex);
                }
            }

            sqlite_select_rdr.Dispose();
            CloseCon();
            return res;
        }


        /// <summary>
        /// Finds rows by their current token text, so every row holding previousToken is updated,
        /// signed-out rows included. When none match, nothing changes and no error is raised. A
        /// null previousToken becomes empty text and matches rows saved with an empty token.
        /// </summary>
        public void SettingUpdateToken( string previousToken,MilelixLoginTokenInfo _MilelixLoginTokenInfo)
        {
            try
            {
                dbCon = new SQLiteConnection("Data Source=" + DbFilePath + ";Version=3;datetimeformat=CurrentCulture;");
                dbCon.Open();

                string sql_insert_custom_setting = "UPDATE `Setting` SET `VcToken`= @VcToken,`VcTokenExpiry`= @VcTokenExpiry,`VcRefreshToken`= @VcRefreshToken,`VcRefreshTokenExpiry`= @VcRefreshTokenExpiry WHERE `VcToken`=@PreviousToken";
                SQLiteCommand cmd = new SQLiteCommand(sql_insert_custom_setting, dbCon);
                cmd.Parameters.AddWithValue("@VcToken", AsText(_MilelixLoginTokenInfo.Token));
                cmd.Parameters.AddWithValue("@VcTokenExpiry", AsText(_MilelixLoginTokenInfo.TokenExpiry));
                cmd.Parameters.AddWithValue("@VcRefreshToken", AsText(_MilelixLoginTokenInfo.RefreshToken));
                cmd.Parameters.AddWithValue("@VcRefreshTokenExpiry", AsText(_MilelixLoginTokenInfo.RefreshTokenExpiry));
                cmd.Parameters.AddWithValue("@PreviousToken", AsText(previousToken));
                cmd.ExecuteNonQuery();
                dbCon.Close();

            }
            catch (System.Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("SettingUpdateToken Error ...", ex);
                dbCon?.Dispose();

            }
        }
        #endregion
        #region Calls Events CRUD operations
        /// <summary>
        /// Requires MilelixUserID to hold an integer; otherwise int.Parse throws before the try
        /// below and the call is not recorded.
        /// </summary>
        protected internal void AddCallToDB(HistoryCall hc)
        {
            var sql = " INSERT INTO [calls] ( "
                      + "[CallerID],[CallerName],[CallStart],[Duration],[CallType],[TransferedTo] ,[UserName] ,[UserID] "
                      + ") VALUES (@CallerID, @CallerName, @CallStart, @Duration, @CallType, @TransferedTo, @UserName, @UserID)";
            // All values are bound as text. CallStart uses the current culture's ToString, which
            // LoadCallsFromDb parses back; CallType uses its enum number; Duration uses total
            // seconds, e.g. 83.5 for 1 min 23.5 s; UserName uses the login email.
            var parameters = new[]
            {
                new SQLiteParameter("@CallerID", AsText(hc.CallerID)),
                new SQLiteParameter("@CallerName", AsText(hc.CallerName)),
                new SQLiteParameter("@CallStart", hc.CallStart.ToString()),
                new SQLiteParameter("@Duration", hc.duration.TotalSeconds.ToString()),
                new SQLiteParameter("@CallType", ((int)hc.CallType).ToString()),
                new SQLiteParameter("@TransferedTo", AsText(hc.TransferedTo)),
                new SQLiteParameter("@UserName", Settings.Default.MilelixLoginEmail.Trim()),
                new SQLiteParameter("@UserID", int.Parse(Settings.Default.MilelixUserID.Trim()).ToString())
            };

            try
            {
                // ExecuteNonQuery logs its own SQL errors and returns -500 instead of throwing, so
                // a failed insert shows only in tmp.
                var tmp = ExecuteNonQuery(sql, parameters);
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("SOFTLOG: INSERT INTO [calls] Error" + ex);
            }

        }
        #endregion

        #region LoginStatus CRUD
        /// <summary>
        /// CREATE TABLE IF NOT EXISTS guarantees a table for the delete. A table made by InitDB
        /// keeps its typed schema; otherwise an untyped three-column table is created. The delete
        /// then removes every row, and each statement uses its own connection.
        /// </summary>
        protected internal void ClearLoginStatusTable()
        {
            ExecuteNonQuery("CREATE TABLE IF NOT EXISTS LoginStatus (LoginStatusId, LoginStatusName, LoginStatusColor)");
            ExecuteNonQuery("Delete from `LoginStatus`");
        }

        /// <summary>
        /// Runs one statement and one connection per status, with no shared transaction. A failed
        /// insert, logged as -500, leaves the other rows in place, and a null list throws.
        /// </summary>
        protected internal void InsertIntoLoginStatusTable(List<MilelixLogin.LoginStatus> list)
        {
            foreach (var status in list)
            {
                // LoginStatusId is bound as a number; the two texts pass through AsText, so null
                // values become empty text.
                ExecuteNonQuery("INSERT INTO 'LoginStatus'('LoginStatusId','LoginStatusName','LoginStatusColor') VALUES (@LoginStatusId, @LoginStatusName, @LoginStatusColor);",
                    new SQLiteParameter("@LoginStatusId", status.LoginStatusId),
                    new SQLiteParameter("@LoginStatusName", AsText(status.LoginStatusName)),
                    new SQLiteParameter("@LoginStatusColor", AsText(status.LoginStatusColor)));
            }
        }
        #endregion
    }


}

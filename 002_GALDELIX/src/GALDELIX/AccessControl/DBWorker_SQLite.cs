/*
 * Keeps a user, version and event store in two SQLite files at once, one under the common
 * application data folder and one beside the executing assembly, and mirrors every write to both.
 * OpenDatabase must run first: it fills m_SqlConn, and if the files cannot be opened it creates
 * them, builds the schema, seeds users and writes a version row through CreateDatabaseAndTables.
 * Reads try the connections in order and stop at the first one that returns data. LoginUser,
 * Logout and RestorePrevUser keep the logged-in user in m_CurrentUserInfo, and AddEvents stamps
 * each event row with that user's ID at the moment of insertion.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GALDELIX.AccessControl
{
    internal class DBWorker_SQLite
    {
        /// <summary>
        /// One connection per path returned by GetDatabaseFiles, in the same order; entries are set
        /// to null by CloseDatabase, so code that reads them must run after OpenDatabase.
        /// </summary>
        private SQLiteConnection[] m_SqlConn;
        /// <summary>
        /// Builds the two candidate paths as &lt;folder&gt;\&lt;assembly name without
        /// extension&gt;\&lt;dbFileName&gt;; for example, an assembly at C:\App\GALDELIX.dll and
        /// "ac.db" give &lt;CommonApplicationData&gt;\GALDELIX\ac.db and C:\App\GALDELIX\ac.db.
        /// </summary>
        protected static string[] GetDatabaseFiles(string dbFileName)
        {
            string dllLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string ProgramData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string ExeFileDir = System.IO.Path.GetDirectoryName(dllLocation);
            string fileSubPath = System.IO.Path.Combine(System.IO.Path.GetFileNameWithoutExtension(dllLocation), dbFileName);
            string[] files = new string[] { System.IO.Path.Combine(ProgramData, fileSubPath), System.IO.Path.Combine(ExeFileDir, fileSubPath) };
            // The folder of a missing file is created so that SQLite can later create the file
            // itself when FailIfMissing is turned off.
            for (int i = 0; i < files.Length; i++)
            {
                if (!System.IO.File.Exists(files[i])) System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(files[i]));
            }
            return files;
        }
        /// <summary>
        /// Runs the whole schema on every open connection, seeds the system users and writes the
        /// version row; on any error it closes the connections and deletes the given files so the
        /// next OpenDatabase starts from scratch. Returns null on success, otherwise the first
        /// error message.
        /// </summary>
        protected string CreateDatabaseAndTables(string[] dbFiles)
        {
            // Eight statements: the Versions and Users tables, three event tables with identical
            // columns, and an index on DateTimeLocal for each event table. Users.Login is UNIQUE,
            // so seeding a duplicate login makes AddUser fail.
            string[] createScripts = new string[]{"CREATE TABLE ["+C_Table_Versions+"] ([" + C_Table_Versions_UpdateID_AI + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, [" +
                C_Table_Versions_DBVersionID + "] INTEGER NOT NULL, [" + C_Table_Versions_SWVersion+"] TEXT NOT NULL, ["+
                C_Table_Versions_UpdatedTS + "] TIMESTAMP DEFAULT CURRENT_TIMESTAMP)",
                 "CREATE TABLE ["+C_Table_Users+"] ([" + C_Table_Users_ID_AI + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, [" +
                 C_Table_Users_Login + "] TEXT NOT NULL UNIQUE, [" + C_Table_Users_FIO + "] TEXT NOT NULL, ["+
                 C_Table_Users_PwdHash + "] BLOB, [" + C_Table_Users_Flags64 + "] INTEGER NOT NULL, ["+
                 C_Table_Users_Enabled + "] BOOLEAN NOT NULL, ["+ C_Table_Users_InitDate + "] TIMESTAMP DEFAULT CURRENT_TIMESTAMP, [" +
                 C_Table_Users_Provider+"] INTEGER)",
                "CREATE TABLE ["+C_Table_Events_Users+"] ([" + C_Table_Events_ID_AI + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, [" +
                C_Table_Events_DateTimeLocal + "] INTEGER NOT NULL, [" + C_Table_Events_DateTimeUTC + "] INTEGER NOT NULL, [" +
                C_Table_Events_LoggedUserID + "] INTEGER NOT NULL REFERENCES [" +C_Table_Events_Users+"] ([" + C_Table_Users_ID_AI + "]), [" +
                C_Table_Events_EventCode + "] INTEGER NOT NULL, [" + C_Table_Events_EventData + "] BLOB, [" +
                C_Table_Events_EventMessage + "] TEXT)",
                "CREATE TABLE ["+C_Table_Events_System+"] ([" + C_Table_Events_ID_AI + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, [" +
                C_Table_Events_DateTimeLocal + "] INTEGER NOT NULL, [" + C_Table_Events_DateTimeUTC + "] INTEGER NOT NULL, [" +
                C_Table_Events_LoggedUserID + "] INTEGER REFERENCES [" + C_Table_Events_Users + "] ([" + C_Table_Users_ID_AI + "]), [" +
                C_Table_Events_EventCode + "] INTEGER NOT NULL, [" + C_Table_Events_EventData + "] BLOB, [" +
                C_Table_Events_EventMessage + "] TEXT)",
                "CREATE TABLE ["+C_Table_Events_Settings+"] ([" + C_Table_Events_ID_AI + "] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, [" +
                C_Table_Events_DateTimeLocal + "] INTEGER NOT NULL, [" + C_Table_Events_DateTimeUTC + "] INTEGER NOT NULL, [" +
                C_Table_Events_LoggedUserID + "] INTEGER NOT NULL REFERENCES [" + C_Table_Events_Users + "] ([" + C_Table_Users_ID_AI + "]), [" +
                C_Table_Events_EventCode + "] INTEGER NOT NULL, [" + C_Table_Events_EventData + "] BLOB, [" +
                C_Table_Events_EventMessage + "] TEXT)",
                "CREATE INDEX ["+C_Table_Events_Users+"_Index_DateTimeLocal] ON ["+ C_Table_Events_Users + "] ([" +C_Table_Events_DateTimeLocal+"]);",
                "CREATE INDEX ["+C_Table_Events_System+"_Index_DateTimeLocal] ON ["+ C_Table_Events_System + "] ([" +C_Table_Events_DateTimeLocal+"]);",
                "CREATE INDEX ["+C_Table_Events_Settings+"_Index_DateTimeLocal] ON ["+ C_Table_Events_Settings + "]  ([" +C_Table_Events_DateTimeLocal+"]);"};
            string errorMessage = null;
            string[] Scripts = createScripts;
            int n = 0;
            SQLiteCommand cmd = null;
            try
            {
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    for (int i = 0; i < Scripts.Length; i++)
                    {
                        // A fresh command is made per statement; cmd stays non-null only when
                        // ExecuteNonQuery throws, which is why it is disposed again after the
                        // catch.
                        cmd = new SQLiteCommand(m_SqlConn[j]);
                        cmd.CommandText = Scripts[i];
                        cmd.ExecuteNonQuery();
                        n++;
                        cmd.Dispose();
                        cmd = null;
                    }
                }
                // Each pair holds the user record and its password hash; AddUser writes each pair
                // to all connections, and the loop stops at the first failure so the files get
                // deleted.
                var info = UserInfo.GetSystemUsersInfo(m_AutologinName, m_AutologinFlags);
                for (int i = 0; i < info.Length; i++)
                {
                    string errMsg = AddUser(info[i].Key, info[i].Value);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        errorMessage = errMsg;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(errorMessage))
                    errorMessage = AddVersions();
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
            if (!string.IsNullOrEmpty(errorMessage))
            {
                CloseDatabase();
                // Deletion errors are swallowed per file so that one locked or missing file does
                // not stop the other from being removed.
                for (int i = 0; i < dbFiles.Length; i ++)
                    try
                    {
                        System.IO.File.Delete(dbFiles[i]);
                    }
                    catch { }
            }
            return errorMessage;
        }
        /// <summary>
        /// Inserts one Versions row per connection with C_DBVersionID and the executing assembly's
        /// version string; UpdateID and UpdatedTS are filled by the AUTOINCREMENT key and the
        /// CURRENT_TIMESTAMP default.
        /// </summary>
        protected string AddVersions()
        {
            string errorMsg = null;
            SQLiteCommand cmd = null;
            try
            {
                string SWVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                int rowsAffected = 0;
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    // Parameter names and types come from C_Table_Versions_Columns, so index 1 is
                    // DBVersionID and index 2 is SWVersion.
                    var paramDBvID = new SQLiteParameter("@" + C_Table_Versions_Columns[1].Item1, C_Table_Versions_Columns[1].Item2);
                    var paramSW = new SQLiteParameter("@" + C_Table_Versions_Columns[2].Item1, C_Table_Versions_Columns[2].Item2);
                    paramDBvID.Value = C_DBVersionID;
                    paramSW.Value = SWVersion;
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(paramDBvID);
                    cmd.Parameters.Add(paramSW);
                    cmd.CommandText = string.Format("INSERT INTO [{0}] ([{1}],[{2}]) VALUES ({3},{4})", C_Table_Versions, C_Table_Versions_Columns[1].Item1, C_Table_Versions_Columns[2].Item1, paramDBvID.ParameterName, paramSW.ParameterName);
                    rowsAffected += cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    cmd = null;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            if (cmd != null)
                cmd.Dispose();
            return errorMsg;
        }
        /// <summary>
        /// Returns a list with at most one record, taken from the first connection whose query
        /// yields a row, or null when no connection has a row or a query throws (errorMsg then
        /// holds the message).
        /// </summary>
        protected IList<DbVersionInfo> GetDbVersions(bool onlyLastRecord, out string errorMsg)
        {
            errorMsg = null;
            List<DbVersionInfo> res = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader cmdReader = null;
            try
            {
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    string sql = "SELECT ";
                    // With onlyLastRecord the query is SELECT
                    // MAX(UpdateID),[DBVersionID],[SWVersion],[UpdatedTS]; SQLite fills the bare
                    // columns from the row holding the maximum, so the newest update is returned.
                    // Without it, all four columns are listed and the first row of the plain
                    // SELECT is read.
                    if (onlyLastRecord)
                        sql += "MAX(" + C_Table_Versions_Columns[0].Item1 + ")";
                    for (int i = onlyLastRecord ? 1 : 0; i < C_Table_Versions_Columns.Length; i++)
                    {
                        if (i != 0)
                            sql += ',';
                        sql += '[' + C_Table_Versions_Columns[i].Item1 + ']';
                    }
                    sql += " FROM [" + C_Table_Versions + "]";
                    cmd.CommandText = sql;
                    cmdReader = cmd.ExecuteReader();
                    if (cmdReader.Read())
                    {
                        // Fields are read by position: 0 UpdateID or its MAX, 1 DBVersionID, 2
                        // SWVersion, 3 UpdatedTS.
                        var record = new DbVersionInfo(cmdReader.GetInt32(0), cmdReader.GetInt32(1), cmdReader.GetString(2), cmdReader.GetDateTime(3));
                        if (res == null)
                            res = new List<DbVersionInfo>();
                        res.Add(record);
                        // The break leaves cmd and cmdReader open so the finally block closes
                        // them.
                        break;
                    }
                    else
                    {
                        cmdReader.Close();
                        cmdReader = null;
                        cmd.Dispose();
                        cmd = null;
                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                res = null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cmdReader != null && !cmdReader.IsClosed)
                    cmdReader.Close();
            }
            return res;
        }
        protected string AddUser(UserInfo newUserInfo, byte[] _PwdHash32)
        {
            string errorMsg = null;
            SQLiteCommand cmd = null;
            try
            {
                int rowsAffected = 0;
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    string sqlCmd = "INSERT INTO [" + C_Table_Users + "] (";
                    string parameterValues = ") VALUES (";
                    for (int i = 1; i < C_Table_Users_Columns.Length; i++)
                    {
                        if (i != C_Table_Users_Columns_Imdex_LogTS)
                        {
                            var param = new SQLiteParameter("@" + C_Table_Users_Columns[i].Item1, C_Table_Users_Columns[i].Item2);
                            if (C_Table_Users_Columns[i].Item3.HasValue)
                                param.Size = C_Table_Users_Columns[i].Item3.Value;
                            // The parameter count tells whether a comma is needed, because
                            // skipping index 6 breaks the link between i and the position in the
                            // list.
                            if (cmd.Parameters.Count != 0)
                            {
                                sqlCmd += ',';
                                parameterValues += ',';
                            }
                            sqlCmd += '[' + C_Table_Users_Columns[i].Item1 + ']';
                            parameterValues += param.ParameterName;
                            cmd.Parameters.Add(param);
                        }
                    }
                    parameterValues += ')';
                    cmd.CommandText = sqlCmd + parameterValues;
                    // Parameter positions follow the skipped columns: 0 Login, 1 FIO, 2 PwdHash, 3
                    // Flags64, 4 Enabled, 5 Provider.
                    cmd.Parameters[0].Value = newUserInfo.Login;
                    cmd.Parameters[1].Value = newUserInfo.FIO;
                    cmd.Parameters[2].Value = _PwdHash32;
                    // A logged-in user cannot create an account with a higher level than their
                    // own: the new row then gets the current user's flags instead of the requested
                    // ones.
                    if (m_CurrentUserInfo != null && newUserInfo.UserLevel > m_CurrentUserInfo.UserLevel)
                        cmd.Parameters[3].Value = m_CurrentUserInfo.Flags64;
                    else
                        cmd.Parameters[3].Value = newUserInfo.Flags64;
                    cmd.Parameters[4].Value = true;
                    // Provider records the ID of the user who created the row, or NULL when nobody
                    // is logged in, as during seeding.
                    cmd.Parameters[5].Value = m_CurrentUserInfo != null ? m_CurrentUserInfo.UserID : (object)DBNull.Value;
                    rowsAffected += cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    cmd = null;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            if (cmd != null)
                cmd.Dispose();
            return errorMsg;
        }

        #region - AccessControl -
        protected readonly string m_dbFileName = null;
        protected readonly string m_AutologinName = null;
        protected readonly ulong m_AutologinFlags = 0;
        /// <summary>
        /// Version number written by AddVersions into each new database.
        /// </summary>
        protected int C_DBVersionID = 1002;
        public DBWorker_SQLite(string dbFileName, string autologinName, ulong autologinFlags)
        {
            m_dbFileName = dbFileName;
            m_AutologinName = autologinName;
            m_AutologinFlags = autologinFlags;
        }
        protected static string C_Table_Versions = "Versions";
        protected static string C_Table_Versions_UpdateID_AI = "UpdateID";
        protected static string C_Table_Versions_DBVersionID = "DBVersionID";
        protected static string C_Table_Versions_SWVersion = "SWVersion";
        protected static string C_Table_Versions_UpdatedTS = "UpdatedTS";
        /// <summary>
        /// Each tuple is column name, DbType for the parameter, and an optional size; the positions
        /// are used as fixed indexes by the query code.
        /// </summary>
        private static readonly Tuple<string, System.Data.DbType, int?>[] C_Table_Versions_Columns = new Tuple<string, System.Data.DbType, int?>[]
        {   new Tuple<string, DbType, int?>(C_Table_Versions_UpdateID_AI,System.Data.DbType.Int32, null),
            new Tuple<string, DbType, int?>(C_Table_Versions_DBVersionID,System.Data.DbType.Int32, null),
            new Tuple<string, DbType, int?>(C_Table_Versions_SWVersion,System.Data.DbType.String, null),
            new Tuple<string, DbType, int?>(C_Table_Versions_UpdatedTS,System.Data.DbType.DateTime2, null),};

        protected static string C_Table_Users = "Users";
        protected static string C_Table_Users_ID_AI = "ID";
        protected static string C_Table_Users_Login = "Login";
        protected static string C_Table_Users_FIO = "FIO";
        protected static string C_Table_Users_PwdHash = "PwdHash";
        protected static string C_Table_Users_Flags64 = "Flags64";
        protected static string C_Table_Users_Enabled = "Enabled";
        protected static string C_Table_Users_InitDate = "InitDate";
        protected static string C_Table_Users_Provider = "Provider";
        /// <summary>
        /// Positions matter: 1 Login, 3 PwdHash and 6 InitDate are picked out by index in AddUser
        /// and LoginUser, and PwdHash carries a size of 32, matching a SHA-256 digest.
        /// </summary>
        private static readonly Tuple<string, System.Data.DbType, int?>[] C_Table_Users_Columns = new Tuple<string, System.Data.DbType, int?>[]
        {   new Tuple<string, DbType, int?>(C_Table_Users_ID_AI, System.Data.DbType.Int64, null),
            new Tuple<string, DbType, int?>(C_Table_Users_Login, System.Data.DbType.String, null),
            new Tuple<string, DbType, int?>(C_Table_Users_FIO,System.Data.DbType.String, null),
            new Tuple<string, DbType, int?>(C_Table_Users_PwdHash, System.Data.DbType.Binary, 32),
            new Tuple<string, DbType, int?>(C_Table_Users_Flags64, System.Data.DbType.UInt64, null),
            new Tuple<string, DbType, int?>(C_Table_Users_Enabled, System.Data.DbType.Boolean, null),
            new Tuple<string, DbType, int?>(C_Table_Users_InitDate, System.Data.DbType.DateTime, null),
            new Tuple<string, DbType, int?>(C_Table_Users_Provider, System.Data.DbType.Int32, null) };
        protected static string C_Table_Events_Users = "Events_Users";
        protected static string C_Table_Events_System = "Events_System";
        protected static string C_Table_Events_Settings = "Events_Settings";
        protected static string C_Table_Events_ID_AI = "ID";
        protected static string C_Table_Events_DateTimeLocal = "DateTimeLocal";
        protected static string C_Table_Events_DateTimeUTC = "DateTimeUTC";
        protected static string C_Table_Events_LoggedUserID = "LoggedUserID";
        protected static string C_Table_Events_EventCode = "EventCode";
        protected static string C_Table_Events_EventData = "EventData";
        protected static string C_Table_Events_EventMessage = "EventMessage";

        /// <summary>
        /// Index 0 (the auto key) is never inserted; AddEvents binds positions 1 to 6 by number in
        /// its switch.
        /// </summary>
        private static readonly Tuple<string, System.Data.DbType, int?>[] C_Table_Events_Columns = new Tuple<string, System.Data.DbType, int?>[]
        {   new Tuple<string, DbType, int?>(C_Table_Events_ID_AI, System.Data.DbType.Int64, null),
            new Tuple<string, DbType, int?>(C_Table_Events_DateTimeLocal, System.Data.DbType.Int64, null),
            new Tuple<string, DbType, int?>(C_Table_Events_DateTimeUTC,System.Data.DbType.Int64, null),
            new Tuple<string, DbType, int?>(C_Table_Events_LoggedUserID, System.Data.DbType.Int32, null),
            new Tuple<string, DbType, int?>(C_Table_Events_EventCode, System.Data.DbType.Int32, null),
            new Tuple<string, DbType, int?>(C_Table_Events_EventData, System.Data.DbType.Binary, null),
            new Tuple<string, DbType, int?>(C_Table_Events_EventMessage, System.Data.DbType.String, null) };
        /// <summary>
        /// Position of InitDate in C_Table_Users_Columns, which AddUser leaves out of its INSERT.
        /// </summary>
        private const int C_Table_Users_Columns_Imdex_LogTS = 6;

        /// <summary>
        /// Holds the user replaced by the last LoginUser while someone was already logged in, for
        /// RestorePrevUser.
        /// </summary>
        protected UserInfo m_PrevUserInfo = null;
        protected UserInfo m_CurrentUserInfo = null;
        /// <summary>
        /// Hashes pwd with SHA-256 over its UTF-16LE bytes and looks for a row with that login and
        /// hash, connection by connection, taking the first match. An empty or null pwd matches
        /// only rows whose PwdHash IS NULL. On success it becomes the current user and login events
        /// are written; on no match it returns null with errorMsg null.
        /// </summary>
        public UserInfo LoginUser(string login, string pwd, out string errorMsg)
        {
            errorMsg = null;
            UserInfo res = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader cmdReader = null;
            byte[] hashedpwd = null;
            if (!string.IsNullOrEmpty(pwd))
            {
                var sha = System.Security.Cryptography.SHA256.Create();
                var inputBytes = System.Text.Encoding.Unicode.GetBytes(pwd);
                hashedpwd = sha.ComputeHash(inputBytes, 0, inputBytes.Length);
            }
            try
            {
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    var paramLogin = new SQLiteParameter("@" + C_Table_Users_Columns[1].Item1, C_Table_Users_Columns[1].Item2);
                    var paramPwd = new SQLiteParameter("@" + C_Table_Users_Columns[3].Item1, C_Table_Users_Columns[3].Item2);
                    paramLogin.Value = login;
                    paramPwd.Value = hashedpwd != null ? hashedpwd : (object)DBNull.Value;
                    string sql = "SELECT ";
                    // PwdHash (index 3) is left out of the select list, so reader positions are 0
                    // ID, 1 Login, 2 FIO, 3 Flags64, 4 Enabled, 5 InitDate, 6 Provider.
                    for (int i = 0; i < C_Table_Users_Columns.Length; i++)
                    {
                        if (i != 3)
                        {
                            if (i != 0)
                                sql += ',';
                            sql += '[' + C_Table_Users_Columns[i].Item1 + ']';
                        }
                    }
                    sql += " FROM [" + C_Table_Users;
                    if (hashedpwd != null)
                        sql += string.Format("] WHERE ([{0}]={1} AND [{2}]={3})", C_Table_Users_Columns[1].Item1, paramLogin.ParameterName, C_Table_Users_Columns[3].Item1, paramPwd.ParameterName);
                    else
                        sql += string.Format("] WHERE ([{0}]={1} AND [{2}] IS NULL)", C_Table_Users_Columns[1].Item1, paramLogin.ParameterName, C_Table_Users_Columns[3].Item1);
                    cmd.CommandText = sql;
                    cmd.Parameters.Add(paramLogin);
                    cmd.Parameters.Add(paramPwd);
                    cmdReader = cmd.ExecuteReader();
                    if (cmdReader.Read())
                    {
                        ulong flags64 = (ulong)cmdReader.GetInt64(3);
                        // The level is the top four bits of Flags64; for example
                        // 0x2000000000000005 gives 2, and 0xF000000000000000 gives 15.
                        int userLevel = (int)((flags64 & 0xF000000000000000) >> 60);
                        long userID = cmdReader.GetInt64(0);
                        // For level 15 the stored login and FIO are not used: the login shown is
                        // the numeric ID and FIO is empty.
                        if (userLevel == 0xF)
                            res = new UserInfo(userID, userID.ToString(), string.Empty, flags64, cmdReader.GetBoolean(4));
                        else
                            res = new UserInfo(userID, cmdReader.GetString(1), cmdReader.GetString(2), flags64, cmdReader.GetBoolean(4));
                        res.InitDate = cmdReader.GetDateTime(5);
                        //OPTIONAL:
                        if (!cmdReader.IsDBNull(6))
                            res.ProviderID = cmdReader.GetInt32(6);
                        break;
                    }
                    else
                    {
                        cmdReader.Close();
                        cmdReader = null;
                        cmd.Dispose();
                        cmd = null;
                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                res = null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cmdReader != null && !cmdReader.IsClosed)
                    cmdReader.Close();
            }
            if (res != null)
            {
                // The new user is set before AddEvents runs, so the login event row carries the
                // new user's ID.
                if (m_CurrentUserInfo == null)
                {
                    m_CurrentUserInfo = res;
                    EventInfo eventInfo = EventInfo.MakeUserActionInfo(DateTime.Now, Events_UserActionCode.UserLoginOK, null, null);
                    AddEvents(eventInfo.EventType, new EventInfo[] { eventInfo });
                }
                else
                {
                    // Both events are written in one AddEvents call after the switch, so the
                    // logout row also carries the new user's ID, and the first event's EventType
                    // chooses the table for both.
                    var eventInfoLogout = EventInfo.MakeUserActionInfo(DateTime.Now, Events_UserActionCode.UserLogout, null, null);
                    m_PrevUserInfo = m_CurrentUserInfo;
                    m_CurrentUserInfo = res;
                    var eventInfoLogin = EventInfo.MakeUserActionInfo(DateTime.Now, Events_UserActionCode.UserLoginOK, null, null);
                    AddEvents(eventInfoLogout.EventType, new EventInfo[] { eventInfoLogout, eventInfoLogin });
                }
            }
            return res;
        }
        /// <summary>
        /// Returns the enabled logins whose level lies strictly above Root and at most Developer,
        /// from the first connection that yields any; it returns null both when none match and when
        /// a query throws (errorMsg then holds the message).
        /// </summary>
        public IList<String> GetAvailableUsers(out string errorMsg)
        {
            var logins = new List<string>();
            errorMsg = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader cmdReader = null;
            try
            {
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    // Selects Login and Flags64 from enabled rows, so reader position 1 is
                    // Flags64.
                    cmd.CommandText = string.Format("SELECT [{1}],[{2}] FROM [{0}] WHERE ({3}=1)", C_Table_Users, C_Table_Users_Columns[1].Item1,
                        C_Table_Users_Columns[4].Item1, C_Table_Users_Columns[5].Item1);
                    cmdReader = cmd.ExecuteReader();
                    while (cmdReader.Read())
                    {
                        ulong flags64 = (ulong)cmdReader.GetInt64(1);
                        int userLevel = (int)((flags64 & 0xF000000000000000) >> 60);
                        string login = cmdReader.GetString(0);
                        if ((int)UserLevel.Root < userLevel && userLevel <= (int)UserLevel.Developer)
                            logins.Add(login);
                    }
                    cmdReader.Close();
                    cmdReader = null;
                    cmd.Dispose();
                    cmd = null;
                    if (logins.Count > 0)
                        break;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                logins = null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cmdReader != null && !cmdReader.IsClosed)
                    cmdReader.Close();
            }
            if (logins != null && logins.Count == 0)
                logins = null;
            return logins;
        }
        /// <summary>
        /// Finds the first enabled user whose level equals Root on the first connection that has
        /// one; returns null when there is none or when the query throws.
        /// </summary>
        public string GetAutologinNameFromDb(out string errorMsg)
        {
            string Login = null;
            errorMsg = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader cmdReader = null;
            try
            {
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = string.Format("SELECT [{1}],[{2}] FROM [{0}] WHERE ({3}=1)", C_Table_Users, C_Table_Users_Columns[1].Item1,
                        C_Table_Users_Columns[4].Item1, C_Table_Users_Columns[5].Item1);
                    cmdReader = cmd.ExecuteReader();
                    while (cmdReader.Read())
                    {
                        ulong flags64 = (ulong)cmdReader.GetInt64(1);
                        int userLevel = (int)((flags64 & 0xF000000000000000) >> 60);
                        string login = cmdReader.GetString(0);
                        if ((int)UserLevel.Root == userLevel)
                        {
                            Login = login;
                            break;
                        }
                    }
                    cmdReader.Close();
                    cmdReader = null;
                    cmd.Dispose();
                    cmd = null;
                    if (Login != null)
                        break;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                Login = null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cmdReader != null && !cmdReader.IsClosed)
                    cmdReader.Close();
            }
            return Login;
        }

        /// <summary>
        /// The logout event is written before the user is cleared so that the row still carries the
        /// leaving user's ID; calling it with nobody logged in does nothing.
        /// </summary>
        public void Logout()
        {
            if (m_CurrentUserInfo != null)
            {
                var eventInfo = EventInfo.MakeUserActionInfo(DateTime.Now, Events_UserActionCode.UserLogout, null, null);
                AddEvents(eventInfo.EventType, new EventInfo[] { eventInfo });
                m_CurrentUserInfo = null;
            }
        }
        /// <summary>
        /// Swaps the previous user back in and writes a logout and a login event, both stamped with
        /// the restored user's ID; CanRestorePrevUser tells whether a previous user is stored.
        /// </summary>
        public void RestorePrevUser()
        {
            var eventInfoLogout = EventInfo.MakeUserActionInfo(DateTime.Now, Events_UserActionCode.UserLogout, null, null);
            m_CurrentUserInfo = m_PrevUserInfo;
            m_PrevUserInfo = null;
            var eventInfoLogin = EventInfo.MakeUserActionInfo(DateTime.Now, Events_UserActionCode.UserLoginOK, null, null);
            AddEvents(eventInfoLogout.EventType, new EventInfo[] { eventInfoLogout, eventInfoLogin });
        }
        public bool CanRestorePrevUser()
        {
            return (m_PrevUserInfo != null);
        }
        /// <summary>
        /// Writes all given events as one multi-row INSERT into the table selected by eventsType on
        /// each connection. An unknown type, a null array or an empty array writes nothing and
        /// returns null; otherwise it returns null on success or the exception message.
        /// </summary>
        public string AddEvents(EventTypeEnum eventsType, params EventInfo[] _events)
        {
            string errorMsg = null;
            string tbl = null;
            switch (eventsType)
            {
                case EventTypeEnum.Event_User:
                    tbl = C_Table_Events_Users;
                    break;
                case EventTypeEnum.Event_System:
                    tbl = C_Table_Events_System;
                    break;
                case EventTypeEnum.Event_Settings:
                    tbl = C_Table_Events_Settings;
                    break;
            }
            if (tbl == null)
                return errorMsg;
            if (_events == null || _events.Length == 0)
                return errorMsg;
            SQLiteCommand cmd = null;
            try
            {
                string sqlCommand = "INSERT INTO ["+tbl+"] (";
                for (int i = 1; i < C_Table_Events_Columns.Length; i++)
                {
                    if (i > 1)
                        sqlCommand += ',';
                    sqlCommand += '[' + C_Table_Events_Columns[i].Item1+']';
                }
                sqlCommand += ')';
                int rowsAffected = 0;
                for (int j = 0; j < m_SqlConn.Length; j++)
                {
                    cmd = new SQLiteCommand(m_SqlConn[j]);
                    cmd.CommandType = CommandType.Text;
                    string values = " VALUES ";
                    for (int i = 0; i < _events.Length; i++)
                    {
                        if (i != 0)
                            values += ',';
                        values += '(';
                        for (int n = 1; n < C_Table_Events_Columns.Length; n++)
                        {
                            // The row index is appended to each name so that rows do not share
                            // parameters; for two events the names are @DateTimeLocal0 to
                            // @EventMessage0 and then @DateTimeLocal1 to @EventMessage1.
                            var param = new SQLiteParameter("@" + C_Table_Events_Columns[n].Item1 + i.ToString(), C_Table_Events_Columns[n].Item2);
                            if (C_Table_Events_Columns[n].Item3.HasValue)
                                param.Size = C_Table_Events_Columns[n].Item3.Value;
                            if (n > 1)
                                values += ',';
                            values += param.ParameterName;
                            switch (n)
                            {
                                case 1:
                                    // Times are stored as DateTime.Ticks in INTEGER columns, not
                                    // as text timestamps.
                                    param.Value = _events[i].EventDateTimeLocal.Ticks;
                                    break;
                                case 2:
                                    param.Value = _events[i].EventDateTimeUTC.Ticks;
                                    break;
                                case 3:
                                    // The user ID comes from m_CurrentUserInfo when the insert
                                    // runs, not from the event, and it is NULL when nobody is
                                    // logged in.
                                    param.Value = m_CurrentUserInfo != null ? m_CurrentUserInfo.UserID : (object)DBNull.Value;
                                    break;
                                case 4:
                                    param.Value = _events[i].EventCode;
                                    break;
                                case 5:
                                    param.Value = _events[i].EventData != null ? _events[i].EventData : (object)DBNull.Value;
                                    break;
                                case 6:
                                    param.Value = _events[i].EventMessage != null ? _events[i].EventMessage : (object)DBNull.Value;
                                    break;
                            }
                            cmd.Parameters.Add(param);
                        }
                        values += ')';
                    }
                    cmd.CommandText = sqlCommand + values;
                    rowsAffected += cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    cmd = null;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
            }
            if (cmd != null)
                cmd.Dispose();
            return errorMsg;
        }
        /// <summary>
        /// Wraps one system event; the table is chosen from the EventType that
        /// EventInfo.MakeSystemActionInfo assigns.
        /// </summary>
        public string AddSystemEvent(Events_SystemActionCode eventCode, string message = null, byte[] data=null)
        {
            EventInfo evs = EventInfo.MakeSystemActionInfo(eventCode, data, message);
            return AddEvents(evs.EventType, new EventInfo[] { evs });
        }
        public UserInfo CurrentUserInfo { get { return m_CurrentUserInfo; } }
        /// <summary>
        /// Closes and disposes each connection and nulls the entry, so IsOpened then reports false;
        /// the array itself is kept.
        /// </summary>
        public void CloseDatabase()
        {
            for (int i = 0; i < m_SqlConn.Length; i++)
            {
                if (m_SqlConn[i] != null)
                {
                    if (m_SqlConn[i].State == System.Data.ConnectionState.Open)
                        m_SqlConn[i].Close();
                    m_SqlConn[i].Dispose();
                    m_SqlConn[i] = null;
                }
            }
        }
        /// <summary>
        /// First opens both files with FailIfMissing set. If any open fails, it closes everything,
        /// reopens with FailIfMissing off so that SQLite creates the files, and builds them with
        /// CreateDatabaseAndTables. Returns null on success, otherwise the message of the last
        /// failure, with all connections closed.
        /// </summary>
        public string OpenDatabase()
        {
            string errMsg = null;
            string[] files = GetDatabaseFiles(m_dbFileName);
            m_SqlConn = new SQLiteConnection[files.Length];
            SQLiteConnectionStringBuilder[] connStringBuilder = new SQLiteConnectionStringBuilder[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                connStringBuilder[i] = new SQLiteConnectionStringBuilder();
                connStringBuilder[i].DataSource = files[i];
                connStringBuilder[i].DateTimeFormat = SQLiteDateFormats.InvariantCulture;
                connStringBuilder[i].UseUTF16Encoding = true;
                connStringBuilder[i].Version = 3;
                connStringBuilder[i].ToFullPath = true;
                // Both files use the same password setting, derived from m_dbFileName, so each
                // file can be opened with the same builder.
                connStringBuilder[i].Password = "DB_PASSWORD_PREFIX" + m_dbFileName;
                connStringBuilder[i].CacheSize = 4096 * 4;
                connStringBuilder[i].PageSize = 4096;
                connStringBuilder[i].FailIfMissing = true;
                connStringBuilder[i].SyncMode = SynchronizationModes.Full;
            }
            try
            {
                for (int i = 0; i < files.Length; i++)
                {
                    // An exception stops the loop, so later connections may not be created;
                    // CloseDatabase skips the null entries.
                    m_SqlConn[i] = new SQLiteConnection(connStringBuilder[i].ConnectionString);
                    m_SqlConn[i].Open();
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            if (!string.IsNullOrEmpty(errMsg))
            {
                CloseDatabase();
                for (int i = 0; i < connStringBuilder.Length; i++)
                {
                    connStringBuilder[i].FailIfMissing = false;
                    // New connection objects are made because CloseDatabase disposed and nulled
                    // the old ones.
                    m_SqlConn[i] = new SQLiteConnection(connStringBuilder[i].ConnectionString);
                }
                errMsg = null;
                try
                {
                    for (int i = 0; i < files.Length; i++)
                        m_SqlConn[i].Open();
                }
                catch (Exception ex1)
                {
                    errMsg = ex1.Message;
                }
                if (string.IsNullOrEmpty(errMsg))
                    errMsg = CreateDatabaseAndTables(files);
                if (!string.IsNullOrEmpty(errMsg))
                    CloseDatabase();
            }
            return errMsg;
        }
        /// <summary>
        /// True only when m_SqlConn exists and every entry is non-null and Open; one closed file
        /// makes it false.
        /// </summary>
        public bool IsOpened 
        {
            get
            {
                int i = 0;
                if(m_SqlConn != null)
                {
                    for (int j = 0; j < m_SqlConn.Length; j++)
                    {
                        if (m_SqlConn[j] != null && m_SqlConn[j].State == System.Data.ConnectionState.Open)
                            i++;
                    }
                }
                return m_SqlConn != null && i == m_SqlConn.Length; 
            } 
        }
        #endregion
    }
}

/*
 * Stores verification protocols with their measurement points, counter types with their
 * permissible-error tables, operators and SPU devices in one SQLite file. Every operation opens
 * its own connection through Open, which on first use in this instance creates the folder and runs
 * the schema script, and builds parameterized statements through Command. Decimals are stored as
 * invariant-culture text, times as DateTime ticks, booleans as 0/1 and NaN floats as NULL; the
 * Read helpers and ReadProtocol reverse each mapping. SaveProtocol writes a protocol and all its
 * points in one transaction and fills in the ids the database assigns. SearchProtocols returns
 * protocol rows without points, and LoadProtocol returns one protocol with them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace SPUDBModule
{
    /// <summary>
    /// Невизуальный компонент модуля: база данных протоколов поверки (протоколы, точки, типы
    /// счётчиков, операторы). Хост создаёт его и передаёт формам в списке компонентов.
    /// База - файл SQLite; схема создаётся при первом обращении.
    /// </summary>
    public class SPUDBModule
    {
        /// <summary> Файл базы данных по умолчанию: SPU3Checks.sqlite в папке данных пользователя </summary>
        public static readonly string S_DefaultDatabaseFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SPU3", "SPU3Checks.sqlite");

        /// <summary> Файл базы данных протоколов </summary>
        public readonly string DatabaseFile;

        /// <summary>
        /// Per instance, and set only after every schema statement has run, so a failure part way
        /// makes the next Open run the whole script again; the IF NOT EXISTS clauses make repeated
        /// runs harmless.
        /// </summary>
        private bool m_SchemaReady = false;

        /// <summary>
        /// Statements run in this order, so CounterTypes exists before CounterTypeErrors references
        /// it and Protocols before Points. FlowSpeedMin, FlowSpeedMax, FlowSpeed, RatioError and
        /// VcntMaxRatioError are TEXT because decimals are written with invariant-culture ToString
        /// and read back with decimal.Parse.
        /// </summary>
        private static readonly string[] S_Schema =
        {
            "CREATE TABLE IF NOT EXISTS SpuDevices (SpuDeviceId INTEGER PRIMARY KEY, SPUName TEXT, SPUDeviceSN TEXT NOT NULL UNIQUE)",
            "CREATE TABLE IF NOT EXISTS Operators (OperatorId INTEGER PRIMARY KEY, OperatorLogin TEXT NOT NULL UNIQUE, AFlags INTEGER NOT NULL, Enabled INTEGER NOT NULL, PwdHash BLOB, InfoRAW BLOB)",
            "CREATE TABLE IF NOT EXISTS CounterTypes (DeviceTypeId INTEGER PRIMARY KEY, DeviceTypeName TEXT NOT NULL, FlowSpeedMin TEXT NOT NULL, FlowSpeedMax TEXT NOT NULL)",
            "CREATE TABLE IF NOT EXISTS CounterTypeErrors (DeviceTypeId INTEGER NOT NULL REFERENCES CounterTypes(DeviceTypeId), FlowSpeed TEXT NOT NULL, RatioError TEXT NOT NULL)",
            "CREATE TABLE IF NOT EXISTS Protocols (ProtocolId INTEGER PRIMARY KEY, SpuDeviceId INTEGER NOT NULL, OperatorId INTEGER NOT NULL, OperatorName TEXT,"
                + " DeviceTypeId INTEGER NOT NULL, DeviceTypeName TEXT, CounterSerNumber TEXT, CounterFirstValue TEXT, CounterLastValue TEXT,"
                + " AbonentID TEXT, AbonentProviderID TEXT, BeginCheckTime INTEGER NOT NULL, DoneCheckTime INTEGER NOT NULL, CheckModeId INTEGER NOT NULL,"
                + " InputDataOfModeRAW BLOB, CheckResult INTEGER, DataHash BLOB)",
            "CREATE INDEX IF NOT EXISTS Protocols_SerNumber ON Protocols (CounterSerNumber)",
            "CREATE TABLE IF NOT EXISTS Points (PointId INTEGER PRIMARY KEY, ProtocolId INTEGER NOT NULL REFERENCES Protocols(ProtocolId), MeasNumber INTEGER NOT NULL,"
                + " Diapason INTEGER NOT NULL, ModeId INTEGER NOT NULL, Vet REAL, Vet_Work REAL, Vet_Std REAL, Vcnt1 TEXT, Vcnt2 TEXT, Vcnt TEXT,"
                + " VcntMaxRatioError TEXT, VcntRatioError REAL, PointIsGood INTEGER, MeasuringTimeMS INTEGER, StartMeasureDT_Utc INTEGER,"
                + " SpuParamsStatInfoRAW BLOB, CheckModeDataRAW BLOB, DataHash BLOB)",
        };

        /// <summary>
        /// Uses the per-user application-data path in S_DefaultDatabaseFile.
        /// </summary>
        public SPUDBModule() : this(S_DefaultDatabaseFile)
        {
        }

        public SPUDBModule(string databaseFile)
        {
            // Only the path is kept; no file or folder is touched until the first Open.
            DatabaseFile = databaseFile;
        }

        /// <summary> Открыть базу (при первом обращении - создать файл и таблицы) </summary>
        private SQLiteConnection Open()
        {
            // SQLite creates a missing database file but not missing folders, so the folder is
            // made first. A relative DatabaseFile is resolved against the current directory.
            if (!m_SchemaReady)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(DatabaseFile));
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
            }
            // A new connection on each call; every caller disposes it with a using block.
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabaseFile);
            conn.Open();
            if (!m_SchemaReady)
            {
                // Runs on the first successful open of this instance only.
                foreach (string sql in S_Schema)
                    Command(conn, sql).ExecuteNonQuery();
                m_SchemaReady = true;
            }
            return conn;
        }

        private static SQLiteCommand Command(SQLiteConnection conn, string sql, params object[] nameValues)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return cmd;
        }

        /// <summary> NaN в SQLite не хранится (становится NULL), поэтому NaN пишется как NULL и читается обратно как NaN </summary>
        private static object Real(float x)
        {
            // Widened to double; for example 1.5f is stored as 1.5, and NaN gives null, which
            // Command turns into NULL.
            return float.IsNaN(x) ? (object)null : (double)x;
        }

        private static float ReadReal(IDataRecord r, string column)
        {
            object v = r[column];
            return (v is DBNull) ? float.NaN : (float)Convert.ToDouble(v);
        }

        private static string ReadText(IDataRecord r, string column)
        {
            object v = r[column];
            // NULL gives null; any non-NULL value must be text, or the cast throws.
            return (v is DBNull) ? null : (string)v;
        }

        private static byte[] ReadBlob(IDataRecord r, string column)
        {
            object v = r[column];
            // NULL gives null; any non-NULL value must be a BLOB, or the cast throws.
            return (v is DBNull) ? null : (byte[])v;
        }

        #region СПУ и операторы

        /// <summary> ID установки в базе по её заводскому номеру (новая установка добавляется) </summary>
        internal int GetSpuDeviceId(string spuName, string spuDeviceSN)
        {
            // Creates the device row if needed and then reads its id, so the caller always gets an
            // id.
            using (SQLiteConnection conn = Open())
            {
                // INSERT OR IGNORE relies on the UNIQUE constraint on SPUDeviceSN. For a serial
                // number already stored, nothing is inserted and the stored name is kept. A null
                // serial number is stored as "", so every device without one shares a single row.
                Command(conn, "INSERT OR IGNORE INTO SpuDevices (SPUName, SPUDeviceSN) VALUES (@name, @sn)",
                    "@name", spuName, "@sn", spuDeviceSN ?? "").ExecuteNonQuery();
                // Runs in both cases and returns the id of the new row or of the existing one.
                return Convert.ToInt32(Command(conn, "SELECT SpuDeviceId FROM SpuDevices WHERE SPUDeviceSN = @sn",
                    "@sn", spuDeviceSN ?? "").ExecuteScalar());
            }
        }

        /// <summary> Список операторов </summary>
        internal List<SPUOperatorInfo> GetOperators()
        {
            // Operators are ordered by login.
            List<SPUOperatorInfo> list = new List<SPUOperatorInfo>();
            using (SQLiteConnection conn = Open())
            using (SQLiteDataReader r = Command(conn, "SELECT * FROM Operators ORDER BY OperatorLogin").ExecuteReader())
            {
                while (r.Read())
                {
                    // Enabled is stored as 0/1 and read back as a bool; PwdHash and InfoRAW can be
                    // null.
                    list.Add(new SPUOperatorInfo
                    {
                        Operator_Id = Convert.ToInt32(r["OperatorId"]),
                        OperatorLogin = ReadText(r, "OperatorLogin"),
                        Operator_AFlags = Convert.ToInt32(r["AFlags"]),
                        Enabled = Convert.ToInt32(r["Enabled"]) != 0,
                        OperatorPwdHash = ReadBlob(r, "PwdHash"),
                        OperatorInfoRAW = ReadBlob(r, "InfoRAW"),
                    });
                }
            }
            return list;
        }

        /// <summary> Сохранить оператора (новый - Operator_Id &lt; 0 - получает ID) </summary>
        internal void SaveOperator(SPUOperatorInfo op)
        {
            using (SQLiteConnection conn = Open())
            {
                // The INSERT and the UPDATE below share this parameter array, but only the UPDATE
                // text uses @id.
                object[] values = { "@login", op.OperatorLogin, "@flags", op.Operator_AFlags, "@enabled", op.Enabled ? 1 : 0,
                                    "@pwd", op.OperatorPwdHash, "@info", op.OperatorInfoRAW, "@id", op.Operator_Id };
                // A negative Operator_Id marks a new operator; any other value updates the row
                // with that id. An id with no row updates nothing and raises no error.
                if (op.Operator_Id < 0)
                {
                    Command(conn, "INSERT INTO Operators (OperatorLogin, AFlags, Enabled, PwdHash, InfoRAW) VALUES (@login, @flags, @enabled, @pwd, @info)", values).ExecuteNonQuery();
                    // The new INTEGER PRIMARY KEY is written back into the caller's object, so a
                    // later save of the same object becomes an UPDATE.
                    op.Operator_Id = (int)conn.LastInsertRowId;
                }
                else
                {
                    Command(conn, "UPDATE Operators SET OperatorLogin = @login, AFlags = @flags, Enabled = @enabled, PwdHash = @pwd, InfoRAW = @info WHERE OperatorId = @id", values).ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Типы счётчиков

        /// <summary> Список типов счётчиков с допускаемыми погрешностями </summary>
        internal List<CounterTypeInfo> GetCounterTypes()
        {
            // The result list is ordered by type name. The error tables are attached in a second
            // pass.
            List<CounterTypeInfo> list = new List<CounterTypeInfo>();
            using (SQLiteConnection conn = Open())
            {
                // Maps each type id to its object so that the rows of the second query can find
                // their type.
                Dictionary<int, CounterTypeInfo> byId = new Dictionary<int, CounterTypeInfo>();
                using (SQLiteDataReader r = Command(conn, "SELECT * FROM CounterTypes ORDER BY DeviceTypeName").ExecuteReader())
                {
                    while (r.Read())
                    {
                        CounterTypeInfo ct = new CounterTypeInfo
                        {
                            DeviceTypeID = Convert.ToInt32(r["DeviceTypeId"]),
                            DeviceTypeName = ReadText(r, "DeviceTypeName"),
                            FlowSpeedMin = decimal.Parse((string)r["FlowSpeedMin"], CultureInfo.InvariantCulture),
                            FlowSpeedMax = decimal.Parse((string)r["FlowSpeedMax"], CultureInfo.InvariantCulture),
                        };
                        list.Add(ct);
                        byId[ct.DeviceTypeID] = ct;
                    }
                }
                // Has no ORDER BY; the rows go into a keyed collection, so their order does not
                // matter.
                using (SQLiteDataReader r = Command(conn, "SELECT * FROM CounterTypeErrors").ExecuteReader())
                {
                    while (r.Read())
                    {
                        CounterTypeInfo ct;
                        // Error rows whose type id is not in CounterTypes are skipped. If two rows
                        // share a flow speed, the row read later overwrites the earlier value.
                        if (byId.TryGetValue(Convert.ToInt32(r["DeviceTypeId"]), out ct))
                            ct.RatioErrorByFlowSpeed[decimal.Parse((string)r["FlowSpeed"], CultureInfo.InvariantCulture)]
                                = decimal.Parse((string)r["RatioError"], CultureInfo.InvariantCulture);
                    }
                }
            }
            return list;
        }

        /// <summary> Сохранить тип счётчика (новый - DeviceTypeID &lt; 0 - получает ID) </summary>
        internal void SaveCounterType(CounterTypeInfo ct)
        {
            // The transaction lets the type row and its error table change together; if anything
            // throws before Commit, disposing the transaction rolls it all back.
            using (SQLiteConnection conn = Open())
            using (SQLiteTransaction tr = conn.BeginTransaction())
            {
                object[] values = { "@name", ct.DeviceTypeName, "@min", ct.FlowSpeedMin.ToString(CultureInfo.InvariantCulture),
                                    "@max", ct.FlowSpeedMax.ToString(CultureInfo.InvariantCulture), "@id", ct.DeviceTypeID };
                // A negative DeviceTypeID marks a new type; any other value updates the row with
                // that id.
                if (ct.DeviceTypeID < 0)
                {
                    Command(conn, "INSERT INTO CounterTypes (DeviceTypeName, FlowSpeedMin, FlowSpeedMax) VALUES (@name, @min, @max)", values).ExecuteNonQuery();
                    // The id is set here, before the loop, so the error rows inserted below
                    // reference the new type.
                    ct.DeviceTypeID = (int)conn.LastInsertRowId;
                }
                else
                {
                    Command(conn, "UPDATE CounterTypes SET DeviceTypeName = @name, FlowSpeedMin = @min, FlowSpeedMax = @max WHERE DeviceTypeId = @id", values).ExecuteNonQuery();
                    // For an existing type, all stored error rows are deleted and the current
                    // table is written again by the loop. A new type has no rows to delete.
                    Command(conn, "DELETE FROM CounterTypeErrors WHERE DeviceTypeId = @id", "@id", ct.DeviceTypeID).ExecuteNonQuery();
                }
                // An empty RatioErrorByFlowSpeed leaves the type with no error rows.
                foreach (KeyValuePair<decimal, decimal> kv in ct.RatioErrorByFlowSpeed)
                {
                    Command(conn, "INSERT INTO CounterTypeErrors (DeviceTypeId, FlowSpeed, RatioError) VALUES (@id, @flow, @err)",
                        "@id", ct.DeviceTypeID, "@flow", kv.Key.ToString(CultureInfo.InvariantCulture),
                        "@err", kv.Value.ToString(CultureInfo.InvariantCulture)).ExecuteNonQuery();
                }
                // Without this Commit, the Dispose of the using block rolls back every statement
                // above.
                tr.Commit();
            }
        }

        #endregion

        #region Протоколы и точки

        /// <summary>
        /// Сохранить протокол с его точками. Номер протокола (ProtocolNumber) и ID точек
        /// назначает база; хэши протокола и точек вычисляются по сохраняемым данным.
        /// </summary>
        internal void SaveProtocol(CounterCheckResultData data, int spuDeviceId, int operatorId)
        {
            // One hasher serves the protocol and all its points.
            ISPUHashCalc hasher = new SPUDbHasher();
            using (SQLiteConnection conn = Open())
            using (SQLiteTransaction tr = conn.BeginTransaction())
            {
                // DataHash is left out of the insert because the hash is computed only after the
                // database assigns ProtocolNumber. Times are stored as raw ticks, with no Kind;
                // CheckResult null, true and false become NULL, 1 and 0. The OperatorName column
                // receives data.OperatorID.
                Command(conn, "INSERT INTO Protocols (SpuDeviceId, OperatorId, OperatorName, DeviceTypeId, DeviceTypeName, CounterSerNumber,"
                    + " CounterFirstValue, CounterLastValue, AbonentID, AbonentProviderID, BeginCheckTime, DoneCheckTime, CheckModeId, InputDataOfModeRAW, CheckResult)"
                    + " VALUES (@spu, @op, @opName, @typeId, @typeName, @sn, @first, @last, @abonent, @provider, @begin, @done, @mode, @modeRaw, @result)",
                    "@spu", spuDeviceId, "@op", operatorId, "@opName", data.OperatorID, "@typeId", data.CounterType.DeviceTypeID,
                    "@typeName", data.CounterType.DeviceTypeName, "@sn", data.CounterSerNumber, "@first", data.CounterFirstValue,
                    "@last", data.CounterLastValue, "@abonent", data.AbonentID, "@provider", data.AbonentProviderID,
                    "@begin", data.BeginCheckTime.Ticks, "@done", data.DoneCheckTime.Ticks, "@mode", (int)data.CheckModeId,
                    "@modeRaw", data.InputDataOfModeRAW, "@result", data.CheckResult == null ? (object)null : (data.CheckResult.Value ? 1 : 0)).ExecuteNonQuery();
                // The new ProtocolId becomes ProtocolNumber and is also the key written into every
                // point row.
                data.ProtocolNumber = (int)conn.LastInsertRowId;
                data.UpdateMyDataHash(hasher, spuDeviceId, operatorId, null);
                // A second statement stores the hash in the row that was just inserted.
                Command(conn, "UPDATE Protocols SET DataHash = @hash WHERE ProtocolId = @id", "@hash", data.MyDataHash, "@id", data.ProtocolNumber).ExecuteNonQuery();

                // Each point gets ProtocolId before its hash is computed, so the point hash is
                // computed with it set; PointId is assigned only after the hash.
                foreach (CheckedPointData p in data.CheckedPointsList)
                {
                    p.ProtocolId = data.ProtocolNumber;
                    p.UpdateMyDataHash(hasher, null);
                    Command(conn, "INSERT INTO Points (ProtocolId, MeasNumber, Diapason, ModeId, Vet, Vet_Work, Vet_Std, Vcnt1, Vcnt2, Vcnt, VcntMaxRatioError,"
                        + " VcntRatioError, PointIsGood, MeasuringTimeMS, StartMeasureDT_Utc, SpuParamsStatInfoRAW, CheckModeDataRAW, DataHash)"
                        + " VALUES (@protocol, @num, @diap, @mode, @vet, @vetWork, @vetStd, @vcnt1, @vcnt2, @vcnt, @maxErr, @err, @good, @timeMs, @start, @stat, @modeData, @hash)",
                        "@protocol", p.ProtocolId, "@num", (int)p.MeasNumber, "@diap", (int)p.Diapason, "@mode", (int)p.ModeId,
                        "@vet", Real(p.Vet), "@vetWork", Real(p.Vet_Work), "@vetStd", Real(p.Vet_Std),
                        "@vcnt1", p.DataFromCounter.Vcnt1, "@vcnt2", p.DataFromCounter.Vcnt2, "@vcnt", p.Vcnt,
                        "@maxErr", p.VcntMaxRatioError.ToString(CultureInfo.InvariantCulture),
                        "@err", p.VcntRatioError == null ? null : Real(p.VcntRatioError.Value),
                        "@good", p.PointIsGood == null ? (object)null : (p.PointIsGood.Value ? 1 : 0),
                        "@timeMs", p.MeasuringTimeMS, "@start", p.StartMeasureDT_Utc.Ticks,
                        "@stat", p.SpuParamsStatInfoRAW, "@modeData", p.CheckModeDataRAW, "@hash", p.MyDataHash).ExecuteNonQuery();
                    // The row id of each point is written back into the caller's object.
                    p.PointId = (int)conn.LastInsertRowId;
                }
                // The protocol and its points become visible only here, all at once.
                tr.Commit();
            }
        }

        /// <summary>
        /// Найти протоколы (без точек). Если задан номер протокола, остальные критерии не
        /// учитываются; пустые критерии (null, DateTime.MinValue, CheckModeEnum.Undefined) - любые.
        /// </summary>
        internal List<CounterCheckResultData> SearchProtocols(SearchCriterias_CheckResults criterias)
        {
            // Each returned protocol comes from ReadProtocol and has an empty point list.
            List<CounterCheckResultData> list = new List<CounterCheckResultData>();
            using (SQLiteConnection conn = Open())
            {
                SQLiteCommand cmd;
                // A protocol number overrides every other criterion and gives at most one row.
                if (criterias.ProtocolNumber != null)
                {
                    cmd = Command(conn, "SELECT * FROM Protocols WHERE ProtocolId = @id", "@id", criterias.ProtocolNumber.Value);
                }
                else
                {
                    // Each clause of the form "@x IS NULL OR" lets a single statement ignore unset
                    // criteria. A counter number such as "123" becomes "%123%" and matches any
                    // serial number containing it. @from is the start of BeginDate's day and @to
                    // the start of the day after LastDate, so a LastDate of 10 March includes
                    // checks finished at any time that day. Both dates are compared with
                    // DoneCheckTime.
                    cmd = Command(conn, "SELECT * FROM Protocols WHERE (@sn IS NULL OR CounterSerNumber LIKE @sn)"
                        + " AND (@from IS NULL OR DoneCheckTime >= @from) AND (@to IS NULL OR DoneCheckTime < @to)"
                        + " AND (@mode IS NULL OR CheckModeId = @mode) ORDER BY ProtocolId",
                        "@sn", string.IsNullOrEmpty(criterias.CounterNumber) ? null : "%" + criterias.CounterNumber + "%",
                        "@from", criterias.BeginDate == DateTime.MinValue ? (object)null : criterias.BeginDate.Date.Ticks,
                        "@to", criterias.LastDate == DateTime.MinValue ? (object)null : criterias.LastDate.Date.AddDays(1).Ticks,
                        "@mode", criterias.CheckMode == CheckModeEnum.Undefined ? (object)null : (int)criterias.CheckMode);
                }
                using (SQLiteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        int spuDeviceId, operatorId;
                        // The device and operator ids are not used by search results.
                        list.Add(ReadProtocol(r, out spuDeviceId, out operatorId));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Загрузить протокол с точками; null - нет такого. MyDataHash протокола и точек - хэши,
        /// сохранённые в базе; spuDeviceId и operatorId - для проверки хэша протокола.
        /// </summary>
        internal CounterCheckResultData LoadProtocol(int protocolNumber, out int spuDeviceId, out int operatorId)
        {
            // The out values stay -1 when no protocol has this number.
            spuDeviceId = -1;
            operatorId = -1;
            CounterCheckResultData data = null;
            using (SQLiteConnection conn = Open())
            {
                using (SQLiteDataReader r = Command(conn, "SELECT * FROM Protocols WHERE ProtocolId = @id", "@id", protocolNumber).ExecuteReader())
                {
                    if (r.Read())
                        data = ReadProtocol(r, out spuDeviceId, out operatorId);
                }
                // Null tells the caller that no such protocol exists.
                if (data == null)
                    return null;
                // Points are ordered by measurement number, and PointId keeps the insert order
                // among points with the same number.
                using (SQLiteDataReader r = Command(conn, "SELECT * FROM Points WHERE ProtocolId = @id ORDER BY MeasNumber, PointId", "@id", protocolNumber).ExecuteReader())
                {
                    while (r.Read())
                    {
                        CheckedPointData p = new CheckedPointData();
                        p.PointId = Convert.ToInt32(r["PointId"]);
                        p.ProtocolId = Convert.ToInt32(r["ProtocolId"]);
                        p.MeasNumber = Convert.ToByte(r["MeasNumber"]);
                        p.Diapason = Convert.ToByte(r["Diapason"]);
                        p.ModeId = Convert.ToByte(r["ModeId"]);
                        p.Vet = ReadReal(r, "Vet");
                        p.Vet_Work = ReadReal(r, "Vet_Work");
                        p.Vet_Std = ReadReal(r, "Vet_Std");
                        p.DataFromCounter = new SPU3_MeasDataFromCounter(p.CheckMode);
                        p.DataFromCounter.Vcnt1 = ReadText(r, "Vcnt1");
                        p.DataFromCounter.Vcnt2 = ReadText(r, "Vcnt2");
                        p.Vcnt = ReadText(r, "Vcnt");
                        // Has no NULL check: SaveProtocol always writes this column as text.
                        p.VcntMaxRatioError = decimal.Parse((string)r["VcntMaxRatioError"], CultureInfo.InvariantCulture);
                        // The explicit DBNull check keeps a missing value null rather than NaN.
                        // Because Real stored a NaN ratio error as NULL, a saved NaN is read back
                        // as null.
                        p.VcntRatioError = (r["VcntRatioError"] is DBNull) ? (float?)null : ReadReal(r, "VcntRatioError");
                        p.PointIsGood = (r["PointIsGood"] is DBNull) ? (bool?)null : Convert.ToInt32(r["PointIsGood"]) != 0;
                        p.MeasuringTimeMS = Convert.ToInt32(r["MeasuringTimeMS"]);
                        // Point start times are marked UTC; the protocol times in ReadProtocol
                        // keep DateTimeKind.Unspecified.
                        p.StartMeasureDT_Utc = new DateTime(Convert.ToInt64(r["StartMeasureDT_Utc"]), DateTimeKind.Utc);
                        p.SpuParamsStatInfoRAW = ReadBlob(r, "SpuParamsStatInfoRAW");
                        p.CheckModeDataRAW = ReadBlob(r, "CheckModeDataRAW");
                        // The hash stored in the database is loaded, not recomputed, so the caller
                        // can compare it with a freshly computed one.
                        p.MyDataHash = ReadBlob(r, "DataHash");
                        data.CheckedPointsList.Add(p);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Shared by SearchProtocols and LoadProtocol, and reads the current row only; the point
        /// list is left as the constructor creates it.
        /// </summary>
        private static CounterCheckResultData ReadProtocol(IDataRecord r, out int spuDeviceId, out int operatorId)
        {
            CounterCheckResultData data = new CounterCheckResultData();
            spuDeviceId = Convert.ToInt32(r["SpuDeviceId"]);
            operatorId = Convert.ToInt32(r["OperatorId"]);
            data.ProtocolNumber = Convert.ToInt32(r["ProtocolId"]);
            data.OperatorID = ReadText(r, "OperatorName");
            data.CounterType.DeviceTypeID = Convert.ToInt32(r["DeviceTypeId"]);
            data.CounterType.DeviceTypeName = ReadText(r, "DeviceTypeName");
            data.CounterSerNumber = ReadText(r, "CounterSerNumber");
            data.CounterFirstValue = ReadText(r, "CounterFirstValue");
            data.CounterLastValue = ReadText(r, "CounterLastValue");
            data.AbonentID = ReadText(r, "AbonentID");
            data.AbonentProviderID = ReadText(r, "AbonentProviderID");
            data.BeginCheckTime = new DateTime(Convert.ToInt64(r["BeginCheckTime"]));
            data.DoneCheckTime = new DateTime(Convert.ToInt64(r["DoneCheckTime"]));
            data.CheckModeId = Convert.ToByte(r["CheckModeId"]);
            data.InputDataOfModeRAW = ReadBlob(r, "InputDataOfModeRAW");
            data.CheckResult = (r["CheckResult"] is DBNull) ? (bool?)null : Convert.ToInt32(r["CheckResult"]) != 0;
            data.MyDataHash = ReadBlob(r, "DataHash");
            return data;
        }

        #endregion
    }
}

/*
 * Keeps a local SQLite history with one History row per guid, plus a QuXiao table of file path and
 * guid pairs. The single instance is built with the type, and its constructor creates both tables
 * if they are absent, so a failure there surfaces as a TypeInitializationException on first use.
 * Every call opens its own connection inside the same lock, so calls from different threads of
 * this process run one at a time. Insert and Query log and swallow database errors, while the
 * QuXiao methods let them reach the caller. Insert raises the global insert event only after a
 * successful write.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace OCRClientV3
{
    /// <summary>
    /// 历史记录数据库OCRClientV3.db：History每个guid一行，QuXiao为最近一次取消的文件
    /// </summary>
    public sealed class SQLiteWrapper
    {
        private static readonly string[] columns = { "pagetype", "time", "type", "guid", "filePath", "scanCount", "size", "result", "taskNo", "schoolId", "subjectId" };
        private static readonly SQLiteWrapper instance = new SQLiteWrapper();
        /// <summary>
        /// The database file is placed in the application's base directory, not the current working
        /// directory.
        /// </summary>
        private readonly string connectionString = "Data Source=" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OCRClientV3.db");
        private readonly object dbLock = new object();

        private SQLiteWrapper()
        {
            // string.Join gives "pagetype TEXT, time TEXT, ..., subjectId TEXT, PRIMARY KEY
            // (guid)"; the upsert in Insert depends on this key on guid.
            Execute("CREATE TABLE IF NOT EXISTS History (" + string.Join(" TEXT, ", columns) + " TEXT, PRIMARY KEY (guid))");
            // QuXiao has no key, so the same pair can be stored more than once.
            Execute("CREATE TABLE IF NOT EXISTS QuXiao (filePath TEXT, guid TEXT)");
        }

        public static SQLiteWrapper GetInstance()
        {
            return instance;
        }

        private void Execute(string sql, params object[] values)
        {
            // A new connection is opened and disposed on every call. The lock keeps the reads and
            // writes of this process from overlapping on the file.
            lock (dbLock)
            {
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Parameters are named @p0, @p1, ... by position, so the SQL must use
                            // these names in argument order. A null value is bound as an empty
                            // string, so this class never stores NULL.
                            cmd.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 同一guid只保留一行，后来的记录覆盖前面的；time为空时保留原时间，新行则取当前时间
        /// </summary>
        public void Insert(string pagetype, string time, string type, string guid, string filePath, string scanCount, string size, string result, string taskNo, string schoolId, string subjectId)
        {
            try
            {
                // @p1 is the time to store: when the argument is empty it becomes the current
                // local time as yyyyMMddHHmmss, while @p11 keeps the raw argument. A new guid gets
                // @p1. For an existing guid, an empty @p11 keeps History.time and any other value
                // overwrites it, and every other column is overwritten either way. Example: a call
                // with time "T1", then a call with null, leaves T1. The upsert keeps the row's
                // original rowid.
                Execute("INSERT INTO History (" + string.Join(", ", columns) + ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10) "
                    + "ON CONFLICT(guid) DO UPDATE SET pagetype = excluded.pagetype, time = CASE WHEN @p11 = '' THEN History.time ELSE excluded.time END, "
                    + "type = excluded.type, filePath = excluded.filePath, scanCount = excluded.scanCount, size = excluded.size, result = excluded.result, "
                    + "taskNo = excluded.taskNo, schoolId = excluded.schoolId, subjectId = excluded.subjectId",
                    pagetype, string.IsNullOrEmpty(time) ? DateTime.Now.ToString("yyyyMMddHHmmss") : time, type, guid, filePath, scanCount, size, result, taskNo, schoolId, subjectId, time);
            }
            catch (Exception ex)
            {
                // Returning here skips the event, so listeners only hear about writes that
                // succeeded.
                LocalLog.GetInstance().Info("数据库写入失败：" + ex.ToString());
                return;
            }
            // Copying the handler to a local first means a handler removed by another thread
            // between the check and the call cannot lead to calling null.
            EventHandler ehInsert = OCRClientV3_Global.ehInsert;
            if (ehInsert != null)
            {
                // No EventArgs are passed, so a listener learns only that something was written,
                // not which row.
                ehInsert(this, null);
            }
        }

        /// <summary>
        /// 全部记录，新的在前，每行按Insert的列顺序
        /// </summary>
        public List<List<string>> Query()
        {
            List<List<string>> rows = new List<List<string>>();
            try
            {
                lock (dbLock)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        // When time holds 14-digit yyyyMMddHHmmss text, as Insert fills in, text
                        // order matches time order. Rows with equal times fall back to rowid,
                        // latest first insertion first.
                        using (SQLiteCommand cmd = new SQLiteCommand("SELECT " + string.Join(", ", columns) + " FROM History ORDER BY time DESC, rowid DESC", conn))
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                List<string> row = new List<string>();
                                for (int i = 0; i < columns.Length; i++)
                                {
                                    // Each column is read as a string; a NULL would become an
                                    // empty string through DBNull.ToString.
                                    row.Add(reader[i].ToString());
                                }
                                rows.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error part-way returns the rows read so far instead of throwing, so an empty
                // list can mean either no rows or a failure.
                LocalLog.GetInstance().Info("数据库查询失败：" + ex.ToString());
            }
            return rows;
        }

        public void ClearQuXiaoTable()
        {
            // Unlike Insert and Query, errors here are not caught.
            Execute("DELETE FROM QuXiao");
        }

        public void InsertQuXiaoTable(string filePath, string guid)
        {
            Execute("INSERT INTO QuXiao (filePath, guid) VALUES (@p0, @p1)", filePath, guid);
        }
    }
}

/*
 * Checks SQLiteWrapper's history table: Insert takes eleven string columns, and Query returns each
 * row as a list of strings with the guid in column 3. Each test uses a fresh guid or far-future
 * times, so rows left from earlier tests or runs don't affect the assertions. The class also
 * checks that every Insert raises the static ehInsert event, and that the cancel table holds only
 * the rows added since its last clear.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace OCRClientV3.Tests
{
    [Collection("server")]
    public class HistoryDbTests
    {
        private readonly SQLiteWrapper db = SQLiteWrapper.GetInstance();

        private List<List<string>> RowsOf(string guid)
        {
            // Query returns the whole table, so rows are filtered down to this test's guid.
            return db.Query().Where(row => row[3] == guid).ToList();
        }

        [Fact]
        public void InsertKeepsOneRowPerGuidAndItsFirstTime()
        {
            string guid = Guid.NewGuid().ToString("N");
            db.Insert("会课答题卡", "20240102030405", "扫描答题卡", guid, "/tmp/a.pdf", "3", "1024", "未开始", "0", "0", "0");
            db.Insert("会课答题卡", "", "扫描答题卡", guid, "/tmp/a.pdf", "", "1024", "上传中", "T1", null, "0");
            // Three inserts with one guid. The test expects a single row that keeps the first
            // non-empty time while every other column takes the latest values. For example, column
            // 5 goes "3" then "" and ends "", and column 9 goes "0" then null and ends as "".
            db.Insert("会课答题卡", null, "扫描答题卡", guid, "/tmp/a.pdf", "", "1024", "重新上传", "T1", null, "0");

            List<List<string>> rows = RowsOf(guid);
            Assert.Single(rows);
            Assert.Equal(new[] { "会课答题卡", "20240102030405", "扫描答题卡", guid, "/tmp/a.pdf", "", "1024", "重新上传", "T1", "", "0" }, rows[0]);
        }

        [Fact]
        public void NewRowWithoutTimeTakesNow()
        {
            string guid = Guid.NewGuid().ToString("N");
            db.Insert("第三方答题卡", "", "上传PDF", guid, "/tmp/b.pdf", "", "2048", "未开始", "0", "0", "0");
            // Times are stored as yyyyMMddHHmmss. A five-minute window allows for clock drift and
            // slow runs.
            DateTime time = DateTime.ParseExact(RowsOf(guid)[0][1], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            Assert.True(Math.Abs((time - DateTime.Now).TotalMinutes) < 5);
        }

        [Fact]
        public void QueryListsNewestFirst()
        {
            string older = Guid.NewGuid().ToString("N");
            string newer = Guid.NewGuid().ToString("N");
            // Times in 2029 and 2030 sort above any row written now. The newer row is inserted
            // first, so a pass cannot come from insertion order.
            db.Insert("会课答题卡", "20300101000000", "上传PDF", newer, "", "", "0", "上传完成", "0", "0", "0");
            db.Insert("会课答题卡", "20290101000000", "上传PDF", older, "", "", "0", "上传完成", "0", "0", "0");
            List<string> guids = db.Query().Select(row => row[3]).ToList();
            Assert.True(guids.IndexOf(newer) < guids.IndexOf(older));
        }

        [Fact]
        public void InsertRaisesEhInsert()
        {
            int raised = 0;
            EventHandler handler = (sender, e) => raised++;
            // ehInsert is static. The handler is removed in finally so a failing Insert doesn't
            // leave it counting in other tests.
            OCRClientV3_Global.ehInsert += handler;
            try
            {
                db.Insert("会课答题卡", "", "上传PDF", Guid.NewGuid().ToString("N"), "", "", "0", "未开始", "0", "0", "0");
            }
            finally
            {
                OCRClientV3_Global.ehInsert -= handler;
            }
            // Exactly one raise is expected per Insert call.
            Assert.Equal(1, raised);
        }

        [Fact]
        public void CancelTableHoldsTheLastCancel()
        {
            db.InsertQuXiaoTable("/tmp/old.pdf", "old");
            // The clear between the inserts means only c1 and d1 should remain, in insertion
            // order.
            db.ClearQuXiaoTable();
            db.InsertQuXiaoTable("/tmp/c.pdf", "c1");
            db.InsertQuXiaoTable("/tmp/d.pdf", "d1");

            // Reads the QuXiao table straight from OCRClientV3.db in the base directory, the file
            // the wrapper is expected to use.
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OCRClientV3.db")))
            {
                conn.Open();
                List<string> guids = new List<string>();
                // Ordering by rowid gives insertion order.
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT guid FROM QuXiao ORDER BY rowid", conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        guids.Add(reader.GetString(0));
                    }
                }
                Assert.Equal(new[] { "c1", "d1" }, guids);
            }
        }
    }
}

/*
 * Integration tests for the parcel, user, bill and sort-plan tables, run through
 * TransactionDatabase, DaoPacketInfo and DbHelper against a live database. Open registers the
 * provider, sets the culture, reads the configuration and points TransactionDatabase at
 * DbManager's camera factory. Each test creates rows under random barcodes or ids, so separate
 * runs do not share rows, and deletes them by those keys in finally even when an assertion fails.
 * The last test swaps in a factory aimed at an unused port to check the failure values, then
 * restores the camera factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using AlleRel.Common.Log;
using AlleRel.Database;
using AlleRel.Database.Beans;
using AlleRel.Database.Dao;
using AlleRel.Transaction.Impl;
using Xunit;

namespace AlleRel.Tests
{
    // Runs on the MariaDB that .ci/run starts (App.config: allerel@127.0.0.1:3306, src/Database/schema.sql).
    public class DatabaseTests
    {
        // .NET reads system.data from no config: register the provider App.config's Database section names.
        // The station runs zh-CN, whose DateTime text RecordPacketInfo stores in recordDate.
        private static void AsOnStation()
        {
            // Registration lets DbProviderFactories resolve the invariant name "MySqlConnector"; a
            // later call with the same name replaces the entry, so calling this once per test does
            // no harm.
            DbProviderFactories.RegisterFactory("MySqlConnector", MySqlConnector.MySqlConnectorFactory.Instance);
            CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
        }

        // What RenbeviaBootStrap.Init does for the database.
        private static void Open()
        {
            AsOnStation();
            // ReadConfiguration comes first, so Init works from the settings it has just loaded.
            DbManager.Instance.ReadConfiguration();
            DbManager.Instance.Init();
            // From here on, TransactionDatabase uses the camera factory that Init has just
            // created.
            TransactionDatabase.Instance.Init(DbManager.Instance.CameraDbFactory);
        }

        /// <summary>
        /// "T" plus the first 15 hex digits of a new Guid gives 16 characters, which makes a
        /// collision with another run's barcode unlikely.
        /// </summary>
        private static string NewBarcode() { return "T" + Guid.NewGuid().ToString("N").Substring(0, 15); }

        private static string Record(string barcode)
        {
            // The empty picPath and the station code S01 are the values the upload test reads
            // back.
            var packet = new BeanPacketInfo { barcode = barcode, weight = "1.5", picPath = "", guid = Guid.NewGuid().ToString(), nextStaCode = "S01" };
            // RecordPacketInfo returns the number of rows written: 1 here, and 0 when the database
            // is down, as the last test shows.
            Assert.Equal(1, TransactionDatabase.Instance.RecordPacketInfo(packet));
            // The guid is the handle that updatePackFlag and deletePackFlag take later.
            return packet.guid;
        }

        private static Dictionary<string, object> ByBarcode(string barcode)
        {
            // The key carries its comparison operator: "barcode=" keeps rows whose barcode equals
            // the value, in the same form as "retryCount>" below.
            return new Dictionary<string, object> { { "barcode=", barcode } };
        }

        /// <summary>
        /// A shorthand for the camera database's DbHelper, used to edit and clean up rows directly.
        /// </summary>
        private static DbHelper Helper { get { return DbManager.Instance.CameraDbHelper; } }

        [Fact]
        public void BootStrapInitOpensTheDatabase()
        {
            // Only the provider and the culture are set up here; RenbeviaBootStrap.Init has to
            // read the configuration and open the database itself.
            AsOnStation();
            string barcode = NewBarcode();
            // Earlier tests may have opened the database: only Init may open it here.
            TransactionDatabase.Instance.Init(null);
            DbOperatorFactory before = DbManager.Instance.CameraDbFactory;
            try
            {
                RenbeviaBootStrap.Instance.Init();
                // NotSame compares references, so a new factory object shows that Init built it
                // rather than keeping the earlier one.
                Assert.NotSame(before, DbManager.Instance.CameraDbFactory);
                // Record asserts one written row, so Init must have given TransactionDatabase a
                // working factory after the null set above.
                Record(barcode);
                Assert.True(TransactionDatabase.Instance.isBarCodeExist(barcode));
                // The paging query also finds exactly one row with this barcode in pages of 25.
                Assert.Equal(1, DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(barcode)).RowCount);
            }
            finally
            {
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", barcode);
                RenbeviaBootStrap.Instance.ShutDown();
                // Clears Logger's shutdown flag so that later tests log to the file again.
                Logger.Instance.Init();
            }
        }

        [Fact]
        public void ParcelRecordLivesFromScanThroughUploadToDeletion()
        {
            Open();
            string a = NewBarcode(), b = NewBarcode();
            try
            {
                string uuidA = Record(a), uuidB = Record(b);
                Assert.True(TransactionDatabase.Instance.isBarCodeExist(a));
                // The weight is changed while the record still waits for upload; the read-back
                // below shows the new value.
                TransactionDatabase.Instance.updatePackWeight(a, "3.25");

                // Only records older than the window are uploaded.
                Func<List<BeanPacketInfo>> pending = () => TransactionDatabase.Instance.GetUploadPackInfo(5)
                    .Where(p => p.barcode == a || p.barcode == b).ToList();
                // Records just written are inside the window given as 5; the update below moves
                // them 10 minutes back, outside it.
                Assert.Empty(pending());
                var old = new Dictionary<string, object> { { "recordDate", DateTime.Now.AddMinutes(-10).ToString("yyyy-MM-dd HH:mm:ss") } };
                foreach (string barcode in new[] { a, b })
                {
                    // UpdateData returns the rows changed, so 1 shows that each barcode matches
                    // exactly one record.
                    Assert.Equal(1, Helper.UpdateData(DaoPacketInfo.DATABASE_TABLE_NAME, old, "barcode", barcode));
                }
                BeanPacketInfo gotA = pending().Single(p => p.barcode == a);
                // Tuple equality checks three fields at once: the later weight, the guid from
                // Record and the next station code.
                Assert.Equal(("3.25", uuidA, "S01"), (gotA.weight, gotA.guid, gotA.nextStaCode));
                Assert.Contains(pending(), p => p.guid == uuidB);

                // Uploaded: no longer pending nor counted as existing, and its weight stays.
                TransactionDatabase.Instance.updatePackFlag("'" + uuidA + "'", 1);
                // updatePackFlag takes the guid already wrapped in single quotes, the same form
                // deletePackFlag receives for several guids below.
                Assert.False(TransactionDatabase.Instance.isBarCodeExist(a));
                TransactionDatabase.Instance.updatePackWeight(a, "9");
                // The weight column comes back as text, since it is compared as an object with the
                // string "3.25".
                Assert.Equal("3.25", DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(a)).QueryDataTable.Rows[0]["weight"]);
                // Three failed uploads stop the retries.
                TransactionDatabase.Instance.updatePackFlag("'" + uuidB + "'", 2);
                // Each flag-2 update counts one failed upload: after two the record is still
                // offered, and after the third it is not.
                TransactionDatabase.Instance.updatePackFlag("'" + uuidB + "'", 2);
                Assert.Contains(pending(), p => p.guid == uuidB);
                TransactionDatabase.Instance.updatePackFlag("'" + uuidB + "'", 2);
                Assert.Empty(pending());

                // deletePackFlag takes one comma-separated list of single-quoted guids and removes
                // both records in one call.
                TransactionDatabase.Instance.deletePackFlag("'" + uuidA + "','" + uuidB + "'");
                Assert.Equal(0, DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(a)).RowCount);
                Assert.Equal(0, DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(b)).RowCount);
            }
            finally
            {
                // Cleaning up by barcode also covers a failed assertion that stopped the test
                // before deletePackFlag ran.
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", a);
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", b);
            }
        }

        [Fact]
        public void OfflineLoginFindsAValidStoredUserAndItsRole()
        {
            Open();
            string name = NewBarcode();
            try
            {
                // The status "valid" and the role 2 are stored so that the lookup below can find
                // the user and hand back the role.
                var user = new BeanUserInfo { userid = "42", username = name, userpwd = "md5pwd", status = "valid", clientprogramrole = 2 };
                Assert.Equal(1, TransactionDatabase.Instance.RecordUserInfo(user));
                int role;
                // The password is matched as the stored text: the same string succeeds and another
                // one fails, as the next assert shows.
                Assert.True(TransactionDatabase.Instance.isUserExist(name, "md5pwd", out role));
                Assert.Equal(2, role);
                Assert.False(TransactionDatabase.Instance.isUserExist(name, "other", out role));
            }
            finally
            {
                Helper.DeleteData(DaoUserInfo.DATABASE_TABLE_NAME, "username", name);
            }
        }

        [Fact]
        public void SlotIsFoundByAreaThenByCityFromTheBillsAddress()
        {
            Open();
            // An 8-hex-digit tag inside every place name keeps these rows apart from real plans
            // and from other runs.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8), bill = NewBarcode();
            string province = "浙江" + id + "省", city = "杭州" + id + "市", area = "西湖" + id;
            try
            {
                // The bill's area carries the 区 suffix; the plan row below stores the area without
                // it.
                Helper.AddData(DbManager.TABLE_BILL_INFO, new Dictionary<string, object> { { "billcode", bill }, { "province", province }, { "city", city }, { "area", area + "区" } });
                Helper.AddData(DbManager.TABLE_SORT_PLAN, new Dictionary<string, object> { { "province", province }, { "city", city }, { "area", area }, { "slot", "7" } });
                // An empty value is left to the column's default; the slot may be given as a number.
                Assert.Equal(1, Helper.AddData(DbManager.TABLE_SORT_PLAN, new Dictionary<string, object> { { "province", province }, { "city", city }, { "area", "" }, { "slot", 9 } }));

                string p, c, a;
                // getAddrByCode returns 1 for a bill it finds and fills in province, city and area
                // exactly as stored.
                Assert.Equal(1, TransactionDatabase.Instance.getAddrByCode(bill, out p, out c, out a));
                Assert.Equal((province, city, area + "区"), (p, c, a));
                // The area's 区 suffix is dropped; a city given without 市 still matches.
                Assert.Equal(7, TransactionDatabase.Instance.getFactSlotAddr(p, city.Replace("市", ""), a));
                // An area without a plan falls back to the city's row without area, by province prefix.
                Assert.Equal(9, TransactionDatabase.Instance.getFactSlotAddr("浙江", c, "滨江区"));
                // A province with no matching plan gives 0, the same value the test with the
                // database down expects.
                Assert.Equal(0, TransactionDatabase.Instance.getFactSlotAddr("江苏", c, "滨江区"));
            }
            finally
            {
                Helper.DeleteData(DbManager.TABLE_BILL_INFO, "billcode", bill);
                // Deleting by city removes both plan rows, the one with an area and the one
                // without.
                Helper.DeleteData(DbManager.TABLE_SORT_PLAN, "city", city);
            }
        }

        [Fact]
        public void RecordsPanelPagesFiltersUpdatesAndDeletes()
        {
            Open();
            // oddCode holds a single quote and a trailing backslash, characters that end or escape
            // an SQL string literal.
            string barcode = NewBarcode(), fixedCode = NewBarcode(), oddCode = "O'" + NewBarcode() + "\\";
            try
            {
                // Three records share one barcode; only the third is marked as failed.
                Record(barcode);
                Record(barcode);
                string retried = Record(barcode);
                TransactionDatabase.Instance.updatePackFlag("'" + retried + "'", 2);

                // PanelPacketsInfo: pages of 25 (here 2), newest first, barcode and retry filters as DoQueryItem adds them.
                DbPageData page = DaoPacketInfo.GetPacketInfoByPage(2, 1, ByBarcode(barcode));
                // 3 rows at 2 per page give 2 pages, and the first page holds 2 rows.
                Assert.Equal((3, 2, 2), (page.RowCount, page.PageCount, page.QueryDataTable.Rows.Count));
                // Newest first puts the failed record, written last, on top with retryCount 1;
                // comparing it as an object with 1 also shows that the column comes back as a
                // 32-bit int.
                Assert.Equal(1, page.QueryDataTable.Rows[0]["retryCount"]);
                // Page 2 holds the one remaining row.
                Assert.Single(DaoPacketInfo.GetPacketInfoByPage(2, 2, ByBarcode(barcode)).QueryDataTable.Rows);
                var maps = ByBarcode(barcode);
                // retryCount=0 leaves the two untouched records, and retryCount>0 below leaves
                // only the failed one.
                maps.Add("retryCount=", "0");
                Assert.Equal(2, DaoPacketInfo.GetPacketInfoByPage(25, 1, maps).RowCount);
                maps.Remove("retryCount=");
                maps.Add("retryCount>", "0");
                Assert.Equal(1, DaoPacketInfo.GetPacketInfoByPage(25, 1, maps).RowCount);
                // A null map and an empty map both mean no filter, so all rows are counted, these
                // three at least.
                Assert.True(DaoPacketInfo.GetPacketInfoByPage(25, 1, null).RowCount >= 3);
                Assert.True(DaoPacketInfo.GetPacketInfoByPage(25, 1, new Dictionary<string, object>()).RowCount >= 3);
                // GetCount with a null condition map counts these rows as well.
                Assert.True(Helper.GetCount(DaoPacketInfo.DATABASE_TABLE_NAME, null, "recordDate", "", "") >= 3);
                // A typed barcode is matched as it is, quote and backslash included.
                Record(oddCode);
                // Exactly one row shows that the quote and the backslash were stored as data and
                // matched back unchanged.
                Assert.Equal(1, DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(oddCode)).RowCount);

                // UpdateBarCode's edit and the panel's delete, by the row's id.
                string id = page.QueryDataTable.Rows[1]["id"].ToString();
                // Rows[1] of the first page is the second-newest record; the edit changes its
                // barcode and reports one row changed.
                Assert.Equal(1, DaoPacketInfo.UpdatePacketInfoById(id, fixedCode));
                var row = DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(fixedCode)).QueryDataTable.Rows[0];
                // The edit keeps the id and also sets picPath to the new barcode plus ".jpg".
                Assert.Equal((id, fixedCode + ".jpg"), (row["id"].ToString(), row["picPath"].ToString()));
                Assert.Equal(1, DaoPacketInfo.DeletePacketInfoById(id));
                Assert.Equal(0, DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(fixedCode)).RowCount);
                // Only the edited record left the original barcode, so two of the three remain.
                Assert.Equal(2, DaoPacketInfo.GetPacketInfoByPage(25, 1, ByBarcode(barcode)).RowCount);
            }
            finally
            {
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", barcode);
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", fixedCode);
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", oddCode);
            }
        }

        [Fact]
        public void BatchImportCommitsEveryChunkAndFailuresShow()
        {
            Open();
            string barcode = NewBarcode();
            // The same dictionary is added three times, so the table must accept duplicate
            // barcodes.
            var row = new Dictionary<string, object> { { "barcode", barcode }, { "weight", "1" } };
            try
            {
                // Three statements, committed one by one; the connection then takes further commands.
                Assert.Equal(3, Helper.BatchAddData(DaoPacketInfo.DATABASE_TABLE_NAME, new List<Dictionary<string, object>> { row, row, row }, 1, 1));
                // A DbOperator made directly from the factory checks transactions and readers;
                // using disposes it at the end of the block.
                using (DbOperator op = DbManager.Instance.CameraDbFactory.CreateDbOperator())
                {
                    var update = new KeyValuePair<string, List<DbParameter>>("update tb_packet_info set weight='2' where barcode=?b", new List<DbParameter> { op.CreateDbParameter("?b", barcode, DbType.String) });
                    // One update statement that touches the three rows returns 3, the number of
                    // rows changed, not the number of statements.
                    Assert.Equal(3, op.ExecuteUpdateTrans(new List<KeyValuePair<string, List<DbParameter>>> { update }, 1));
                    // The type of the scalar depends on the provider, hence Convert.ToInt32 before
                    // comparing.
                    Assert.Equal(1, Convert.ToInt32(op.ExecuteScalar("select 1")));
                    // A failed query leaves no reader of an earlier one.
                    op.ExecuteQuery("select 1");
                    op.Reader.Close();
                    // The missing table makes this query fail; Reader is then null rather than the
                    // closed reader of select 1, and no exception reaches the test.
                    op.ExecuteQuery("select * from tb_no_such_table");
                    Assert.Null(op.Reader);
                }
                // A row the table refuses fails the import.
                row["barcode"] = barcode + new string('0', 40);
                // 40 extra zeros make a barcode the table refuses, and BatchAddData then returns
                // -1 instead of a count.
                Assert.Equal(-1, Helper.BatchAddData(DaoPacketInfo.DATABASE_TABLE_NAME, new List<Dictionary<string, object>> { row }));
            }
            finally
            {
                Helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "barcode", barcode);
            }
        }

        [Fact]
        public void DatabaseDownGivesFailureValues()
        {
            Open();
            // The connection string below points at this port on loopback, where the test expects
            // no database, so every call meets a failed connection.
            int closedPort = LoopbackFtpServer.FreePort();
            var down = new DbOperatorFactory();
            down.Init("Server=127.0.0.1;Port=" + closedPort + ";Database=allerel;Uid=allerel;Pwd=allerel;", "MySqlConnector", "down");
            // TransactionDatabase uses the unreachable factory until finally puts the camera
            // factory back.
            TransactionDatabase.Instance.Init(down);
            try
            {
                string barcode = NewBarcode();
                var packet = new BeanPacketInfo { barcode = barcode, weight = "1", picPath = "", guid = Guid.NewGuid().ToString(), nextStaCode = "" };
                // Each call reports the failure through its usual result instead of throwing: 0
                // rows written, false, an empty list and slot 0.
                Assert.Equal(0, TransactionDatabase.Instance.RecordPacketInfo(packet));
                Assert.False(TransactionDatabase.Instance.isBarCodeExist(barcode));
                Assert.Empty(TransactionDatabase.Instance.GetUploadPackInfo(5));
                int role;
                Assert.False(TransactionDatabase.Instance.isUserExist("u", "p", out role));
                Assert.Equal(0, TransactionDatabase.Instance.getFactSlotAddr("浙江", "杭州", "西湖区"));

                var helper = new DbHelper(down);
                // A failed page query gives RowCount 0 and a null table, so a caller has to check
                // QueryDataTable before reading rows.
                DbPageData page = helper.GetDataPage(DaoPacketInfo.DATABASE_TABLE_NAME, 25, 1, null);
                Assert.Equal(0, page.RowCount);
                Assert.Null(page.QueryDataTable);
                // DeleteData and BatchAddData use -1 for a failed connection, unlike
                // RecordPacketInfo's 0.
                Assert.Equal(-1, helper.DeleteData(DaoPacketInfo.DATABASE_TABLE_NAME, "id", "1"));
                Assert.Equal(-1, helper.BatchAddData(DaoPacketInfo.DATABASE_TABLE_NAME, new List<Dictionary<string, object>> { new Dictionary<string, object> { { "barcode", "1" } } }));
            }
            finally
            {
                // TransactionDatabase is a shared singleton, so the following tests need the
                // camera factory back.
                TransactionDatabase.Instance.Init(DbManager.Instance.CameraDbFactory);
            }
        }
    }
}

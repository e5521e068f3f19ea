/*
 * Builds SQL for one database from table names and column-to-value maps, then runs it through
 * DbOperator objects taken from the factory given to the constructor. Every database call takes a
 * fresh operator inside a using block, so its connection is closed when that call ends. Map values
 * are bound as "?"-prefixed parameters converted to strings, while table and column names are
 * joined into the text as given. Errors are logged and turned into 0, -1 or null instead of being
 * thrown, and paging uses the "limit offset,count" form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlleRel.Common.Excel;
using AlleRel.Common.Log;

namespace AlleRel.Database
{
    public class DbHelper
    {
        /// <summary>
        /// Each method below asks it for a new DbOperator per call.
        /// </summary>
        private DbOperatorFactory pool;//数据库操作池，这个对象被创建的时候就有固定的连接个数，后续访问数据池的时候不会出现线程安全问题

        public DbHelper(DbOperatorFactory _pool)
        {
            pool = _pool;
        }
        /// <summary>
        /// 检查数据库是否已经连接
        /// </summary>
        /// <returns></returns>
        public bool HeartBeat()
        {
            bool ret = false;

            try
            {
                // The operator is disposed on leaving the block, which closes its connection, so
                // the check reflects only the connection this call was given, and nothing stays
                // open afterwards.
                using (DbOperator dbOperator = pool.CreateDbOperator())
                {
                    if (dbOperator == null)
                    {
                        return ret;
                    }

                    // Any state but Open, including Connecting, counts as not connected.
                    if (dbOperator.Connection.State == ConnectionState.Open)
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 更新表
        /// </summary>
        /// <param name="table">包含了被更新的数据</param>
        /// <returns>返回被更新的行数</returns>
        public int UpdateTable(DataTable table)
        {
            return 0;
        }

        /// <summary>
        /// 分页查询数据
        /// </summary>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="maps">查询条件</param>
        /// <param name="currentPage"></param>
        /// <returns></returns>
        public DbPageData GetDataPage(string tableName, int pageSize, int currentPage, Dictionary<string, object> maps)
        {
            // The first page is 1. A currentPage of 0 or a negative pageSize returns null, while a
            // pageSize of 0 gives a page with no rows and zero page counts.
            if (currentPage <= 0 || pageSize < 0)
            {
                return null;
            }

            // The total comes from a separate count query with the same conditions, run on its own
            // connection before the page itself is read.
            DbPageData page = new DbPageData(GetCount(tableName, maps, null, null, null), pageSize);
            page.CurrentPage = currentPage;

            string sql = "select * from " + tableName;
            Dictionary<string, object> values = new Dictionary<string, object>();

            // Appends the where clause, which ends in " order by id desc ", and fills values with
            // the ?c0, ?c1 ... parameters it refers to.
            sql += CreateConditionString(maps, null, null, null, values);

            // Example: currentPage 3 and pageSize 20 append " limit 40,20", which selects rows 41
            // to 60 in descending id order.
            sql = sql + " limit " + (currentPage - 1) * pageSize + "," + pageSize;
            // QueryDataTable gives null both for an empty page and for a failed query, so callers
            // must test it.
            page.QueryDataTable = QueryDataTable(sql, values);
            return page;
        }

        /// <summary>
        /// 增条目
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="maps">数据</param>
        /// <returns></returns>
        public int AddData(string tableName, Dictionary<string, object> maps)
        {
            // A null or empty map skips the database entirely and returns 0.
            if (maps != null && maps.Count != 0)
            {
                string sql = "insert into " + tableName + "(";

                foreach (string key in maps.Keys)
                {
                    // Pairs whose value is null or "" are left out, so those columns take the
                    // column's default in the inserted row.
                    if (key != null && !"".Equals(key) && maps[key] != null && !"".Equals(maps[key]))
                    {
                        sql += key + ",";
                    }
                }
                sql = sql.Trim().TrimEnd(",".ToCharArray());

                sql += ") values(";
                Dictionary<string, object> values = new Dictionary<string, object>();
                // Values are walked in the same order as Keys and filtered by the same value test,
                // so for non-empty keys the n-th placeholder ?vn lines up with the n-th listed
                // column.
                foreach (object value in maps.Values)
                {
                    if (value != null && !"".Equals(value))
                    {
                        string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "v" + values.Count;
                        sql += paramName + ",";
                        values.Add(paramName, value);
                    }
                }
                // Example: {barcode:"A1", weight:""} gives "insert into t(barcode) values(?v0)",
                // with ?v0 bound to "A1".
                sql = sql.Trim().TrimEnd(",".ToCharArray());
                sql += ")";
                // The result rules are those of the private ExecuteUpdate overloads below.
                return ExecuteUpdate(sql, values);
            }
            return 0;
        }

        /// <summary>
        /// 批量增条目
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="list"></param>
        public int BatchAddData(string tableName, List<Dictionary<string, object>> list , int batchSize = 500, int commitSize = 1000)
        {
            // Column order is taken from the first row's keys, and each later row is read by those
            // names, so every row needs at least those keys with non-null values. A missing key or
            // a null value throws out of this method, which has no catch.
            List<string> sqls = new List<string>();
            if (list != null && list.Count != 0)
            {
                Dictionary<string, object> dic;

                string columnNames = "";
                int columnNum = 0;
                foreach (string key in list[0].Keys)
                {
                    columnNames += key + ",";
                    columnNum++;
                }

                // The trailing comma leaves an empty last element, so strColumns holds one more
                // entry than there are columns; only the first dic.Count entries are read.
                string[] strColumns = columnNames.Split(new char[] { ',' });
                string insertString = "";
                for (int i = 0; i < list.Count; i++)
                {
                    dic = list[i];
                    insertString += "('";
                    for (int j=0;j< dic.Count;j++)
                    {
                        // Values are not parameters here. Each value is converted with ToString,
                        // escaped, and written inside single quotes, so numbers also arrive as
                        // quoted literals.
                        string value = EscapeValue(dic[strColumns[j]].ToString());
                        insertString += value + "','";
                    }

                    // Example: values a and b build "('a','b','"; the two trims leave "('a','b'",
                    // and the next line closes it as "('a','b'),".
                    insertString = insertString.Trim().TrimEnd("'".ToCharArray());
                    insertString = insertString.Trim().TrimEnd(",".ToCharArray());
                    insertString += "),";

                    if (i + 1 > 0) //条数大于0
                    {
                        // Example: 1200 rows with batchSize 500 produce three statements carrying
                        // 500, 500 and 200 rows. A batchSize of 0 makes the modulo throw.
                        if ((i + 1) % batchSize == 0 || i == list.Count - 1)//如果是最后一行或者是预设的条数，就生成插入字符
                        {
                            string tempSql = "insert into {0}({1}) values{2}";
                            tempSql = string.Format(tempSql, tableName, columnNames.TrimEnd(new char[] { ',' }), insertString.TrimEnd(new char[] { ',' }));
                            sqls.Add(tempSql);
                            insertString = "";
                        }
                    }
                    // Progress is reported once per row while statements are built, and DbOperator
                    // reports again while running them.
                    ExcelImportHelper.Instance.changeProgress("正在处理数据", i + 1, list.Count);

                }
            }
            // Statements run in transactions committed every commitSize statements, not every
            // commitSize rows; a null or empty list reaches here with no statements at all.
            return ExecuteUpdateTrans(sqls, commitSize);
        }

        /// <summary>
        /// 更新表数据
        /// </summary>
        /// <param name="maps">更新的数据</param>
        /// <param name="condition">条件列</param>
        /// <param name="value">条件值</param>
        /// <returns></returns>
        public int UpdateData(string tableName, Dictionary<string, object> maps, string condition, string value)
        {
            // Example: maps {barcode:"X", picPath:"X.jpg"}, condition "id" and value "5" give
            // "update t set barcode=?p0, picPath=?p1 where id=?w".
            string sql = "update " + tableName + " set";
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (maps != null && maps.Count != 0)
            {
                foreach (string key in maps.Keys)
                {
                    // Null and "" values are skipped, so this method cannot set a column to empty
                    // or to null.
                    if (maps[key] != null && (!maps[key].Equals("")))
                    {
                        string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "p" + values.Count;
                        sql = sql + " " + key + "=" + paramName + ",";
                        values.Add(paramName, maps[key]);
                    }
                }
                sql = sql.Trim().TrimEnd(",".ToCharArray());
            }
            // Without a condition, no where clause is added, and every row of the table is
            // updated.
            if (condition != null && !condition.Equals(""))
            {
                string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "w";
                sql = sql + " where " + condition + "=" + paramName;
                values.Add(paramName, value);
            }
            return ExecuteUpdate(sql, values);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int DeleteData(string tableName, string condition, string value)
        {
            // As in UpdateData, an empty condition deletes every row of the table; the value is
            // bound as a string, so a null value becomes "".
            string sql = "delete from " + tableName;
            Dictionary<string, object> values = new Dictionary<string, object>();
            if (condition != null && !condition.Equals(""))
            {
                string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "w";
                sql = sql + " where " + condition + "=" + paramName;
                values.Add(paramName, value);
            }

            return ExecuteUpdate(sql, values);
        }

        /// <summary>
        /// 清空表
        /// </summary>
        /// <returns></returns>
        public int TruncateTable(string tableName)
        {
            // Uses the overload without parameters because nothing is bound in this statement.
            string sql = "truncate " + tableName;
            return ExecuteUpdate(sql);
        }

        /// <summary>
        /// 查询条目总数
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="maps"></param>
        /// <param name="dateColumn"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public int GetCount(string tableName, Dictionary<string, object> maps, string dateColumn, string beginTime, string endTime)
        {
            int count = 0;
            try
            {
                string sql = "select count(*) from " + tableName;
                Dictionary<string, object> values = new Dictionary<string, object>();

                // Uses the same condition text as GetDataPage, including its trailing order by, so
                // counts and pages filter alike.
                sql += CreateConditionString(maps, dateColumn, beginTime, endTime, values);

                using (DbOperator dbOperator = pool.CreateDbOperator())
                {
                    // DbOperator.ExecuteScalar gives a boxed -1 when the connection is not open
                    // and null when the command fails; Convert.ToInt32 turns these into -1 and 0.
                    count = Convert.ToInt32(dbOperator.ExecuteScalar(sql, CreateParameters(dbOperator, values)));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
                count = 0;
            }


            return count;
        }

        /// <summary>
        /// 按照传入的条件构建查询字符串
        /// </summary>
        /// <param name="maps">列名连同比较符（如 "barcode="）与其值</param>
        /// <param name="dateColumn"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="values">收集条件值的参数名称与参数值</param>
        /// <returns></returns>
        private string CreateConditionString(Dictionary<string, object> maps, string dateColumn, string beginTime, string endTime, Dictionary<string, object> values)
        {
            // Every branch starts from " where" and trims away what goes unused, and the order by
            // clause is always added last.
            string sql = " where";

            if (maps != null && maps.Count > 0)
            {
                // "1=1" lets each condition be appended with a trailing " and", however many
                // conditions survive the null filter.
                sql += " 1=1 and";
                foreach (string key in maps.Keys)
                {
                    if (maps[key] != null && (!maps[key].Equals("")))
                    {
                        string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "c" + values.Count;
                        // The key already carries its comparison operator, so no "=" is inserted
                        // between the key and the placeholder.
                        sql += " " + key + paramName + " and";
                        values.Add(paramName, maps[key]);
                    }
                }
                if (dateColumn == null || "".Equals(dateColumn))
                {
                    // Example: {"barcode=":"A1"} becomes " where 1=1 and barcode=?c0 " once the
                    // last " and" is trimmed.
                    sql = sql.TrimEnd().TrimEnd("and".ToCharArray());
                }

            }

            if (dateColumn != null && !"".Equals(dateColumn))
            {
                if (beginTime != null && !"".Equals(beginTime))
                {
                    // Both bounds are inclusive and are inlined as escaped, quoted text rather
                    // than bound, so they are used in exactly the form the caller passes.
                    sql += " " + dateColumn + ">='" + EscapeValue(beginTime) + "' and";
                }
                if (endTime != null && !"".Equals(endTime))
                {
                    sql += " " + dateColumn + "<='" + EscapeValue(endTime) + "' and";
                }
                // Removes the last " and"; when there were no maps and neither time was given, it
                // also removes the bare " where".
                sql = sql.TrimEnd().TrimEnd("and".ToCharArray()).TrimEnd("where".ToCharArray());
            }

            if (maps == null || maps.Count == 0)
            {
                if (dateColumn == null || "".Equals(dateColumn))
                {
                    // With no maps and no date column, the text shrinks to " " before the order by
                    // is added, so no where clause is produced.
                    sql = sql.TrimEnd().TrimEnd("where".ToCharArray());
                }

            }

            // Every queried table needs an id column, since the count query carries this clause
            // too.
            sql += " order by id desc ";

            return sql;
        }

        /// <summary>
        /// 转义写入SQL字符串常量的值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Doubles backslashes and single quotes for use inside a quoted literal; e.g. a'b\c
            // becomes a''b\\c.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 执行查询并返回查询的DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values">参数名称与参数值</param>
        /// <returns></returns>
        private DataTable QueryDataTable(string sql, Dictionary<string, object> values)
        {

            DataTable dt = null;
            try
            {
                //注意using只能回收本地管理的(非托管)资源，也只会对释放实现了IDisposable接口的对象生效！
                using (DbOperator dbOperator = pool.CreateDbOperator())
                {
                    // When the query fails, ExecuteQuery only logs, and Reader stays null. The
                    // HasRows access below then throws, and the catch returns null.
                    dbOperator.ExecuteQuery(sql, CreateParameters(dbOperator, values));
                    DbDataReader reader = dbOperator.Reader;
                    // A query with no rows returns null rather than an empty DataTable.
                    if (reader.HasRows)
                    {
                        dt = new DataTable();
                        dt.Load(reader);
                    }
                    // Closes the reader before the using block closes the connection.
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("QueryDataTable", ex.Message);
                dt = null;
            }

            return dt;
        }
        /// <summary>
        /// 执行非查询SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private int ExecuteUpdate(string sql)
        {
            int ret = 0;
            try
            {
                //注意using只能回收本地管理的(非托管)资源，也只会对释放实现了IDisposable接口的对象生效！
                using (DbOperator dbOperator = pool.CreateDbOperator())
                {
                    // DbOperator itself returns -1 for a closed connection and 0 when the command
                    // throws, so this catch adds -1 only for exceptions that escape the operator.
                    ret = dbOperator.ExecuteUpdate(sql);
                }
            }
            catch (Exception ex)
            {
                ret = -1;
                Logger.LogError(null, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 执行带参数的非查询SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values">参数名称与参数值</param>
        /// <returns></returns>
        private int ExecuteUpdate(string sql, Dictionary<string, object> values)
        {
            int ret = 0;
            try
            {
                using (DbOperator dbOperator = pool.CreateDbOperator())
                {
                    // Follows the same result rules as the overload above; the parameters are
                    // created by this same operator, so they come from its provider.
                    ret = dbOperator.ExecuteUpdate(sql, CreateParameters(dbOperator, values));
                }
            }
            catch (Exception ex)
            {
                ret = -1;
                Logger.LogError(null, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 把参数名称与参数值转为字符串类型的SQL参数
        /// </summary>
        /// <param name="dbOperator"></param>
        /// <param name="values">参数名称与参数值</param>
        /// <returns></returns>
        private static List<DbParameter> CreateParameters(DbOperator dbOperator, Dictionary<string, object> values)
        {
            List<DbParameter> paramsList = new List<DbParameter>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                // Every value is bound as DbType.String through Convert.ToString, so 5 becomes "5"
                // and null becomes "".
                paramsList.Add(dbOperator.CreateDbParameter(pair.Key, Convert.ToString(pair.Value), DbType.String));
            }
            return paramsList;
        }

        /// <summary>
        /// 执行多条非查询SQL语句。待回滚的！
        /// </summary>
        /// <param name="sqls"></param>
        /// <returns></returns>
        private int ExecuteUpdateTrans(List<string> sqls, int commitSize)
        {
            int ret = 0;
            try
            {
                //注意using只能回收本地管理的(非托管)资源，也只会对释放实现了IDisposable接口的对象生效！
                using (DbOperator dbOperator = pool.CreateDbOperator())
                {
                    // -1 means either a closed connection or a failure that rolled back the open
                    // transaction; groups already committed stay written.
                    ret = dbOperator.ExecuteUpdateTrans(sqls, commitSize);
                }
            }
            catch (Exception ex)
            {
                ret = -1;
                Logger.LogError(null, ex.Message);
            }

            return ret;
        }

        //批量执行带参数的数据库更新操作-事务
        private int ExecuteUpdateTrans(List<KeyValuePair<string, Dictionary<string, object>>> sqls, int commitSize)
        {
            int result = 0;
            try
            {
                using (DbOperator db = pool.CreateDbOperator())
                {
                    List<KeyValuePair<string, List<DbParameter>>> commands = new List<KeyValuePair<string, List<DbParameter>>>();
                    foreach (var sql in sqls)
                    {
                        // Parameters are built on the same operator that runs them, and a null
                        // dictionary means a statement without parameters.
                        List<DbParameter> paramsList = sql.Value != null ? CreateParameters(db, sql.Value) : new List<DbParameter>();
                        commands.Add(new KeyValuePair<string, List<DbParameter>>(sql.Key, paramsList));
                    }
                    result = db.ExecuteUpdateTrans(commands, commitSize);
                }
            }
            catch (Exception ex)
            {
                result = -1;
                Logger.LogError(null, ex.Message);
            }
            return result;
        }

    }
}

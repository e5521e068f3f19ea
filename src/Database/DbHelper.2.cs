/*
 * Builds SQL text for a named table from column-to-value dictionaries and runs it through a
 * DbOperator taken from the factory for each call and disposed afterwards. Values always travel as
 * provider parameters named with DbManager.PARAMETER_OCCUPY_PREFIX, for example "?p0" or "?c0",
 * and are bound as strings. Table, column and condition names are pasted into the SQL text, so
 * they must come from the table and column constants. Errors are logged and reported through
 * return values: 0 or -1 for writes, 0 for counts and null for queries, never as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlleRel.Common.Excel;
using AlleRel.Common.Log;

/// <summary>
/// 数据库操作基类
/// 用于数据库连接池创建连接实例
/// </summary>
///

namespace AlleRel.Database
{

    public class DbHelper
    {

        //构造函数
        public DbHelper(DbOperatorFactory _pool)
        {
            // The factory must already be initialised; every method below creates its operator
            // from it.
            pool = _pool;
        }


        #region 公共部分方法

        //心跳--测试mysql是否是连接状态
        public bool HeartBeat()
        {
            // True only if an operator could be created and its connection reports Open; a null
            // operator or any exception gives false.
            bool ret = false;
            try
            {
                using (DbOperator db = pool.CreateDbOperator())
                {
                    if (db == null)
                        return ret;
                    DbConnection connection = db.Connection;
                    if (connection.State == ConnectionState.Open)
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
        /// <param name="table">要更新的表的信息</param>
        /// <returns></returns>
        public int UpdateTable(DataTable table)
        {
            int ret = 0;
            return ret;
        }



        #endregion

        #region 公共查询方法

        /// <summary>
        /// 获取分页数据
        /// </summary>
        public DbPageData GetDataPage(string tableName, int pageSize, int currentPage, Dictionary<string, object> maps)
        {
            if (currentPage <= 0 || pageSize < 0)
            {
                // Page numbers start at 1; a zero or negative page, or a negative size, gives null
                // rather than an empty page.
                return null;
            }
            // The total is counted with the same filter before the page is read, so both use
            // identical conditions.
            int rowCount = GetCount(tableName, maps, null, null, null);
            DbPageData data = new DbPageData(rowCount, pageSize);
            data.CurrentPage = currentPage;
            string sql = "select * from " + tableName;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            sql += CreateConditionString(maps, null, null, null, parameters);
            // MySQL LIMIT offset,count: page 3 with 20 per page gives " limit 40,20", which
            // returns rows 41 to 60 of the id-descending order.
            sql += " limit " + (currentPage - 1) * pageSize + "," + pageSize;
            data.QueryDataTable = QueryDataTable(sql, parameters);
            return data;
        }


        /// <summary>
        /// 添加数据
        /// </summary>
        public int AddData(string tableName, Dictionary<string, object> maps)
        {
            // Returns 0 without touching the database when there is nothing to insert.
            if (maps == null || maps.Count == 0) return 0;
            string sql = "insert into " + tableName + "(";
            foreach (var key in maps.Keys)
            {
                // Entries with a null or empty value are left out of the column list, so those
                // columns take their database defaults.
                if (key != null && !key.Equals("") && maps[key] != null && !maps[key].Equals(""))
                    sql += key + ",";
            }
            sql = sql.Trim().TrimEnd(",".ToCharArray());
            sql += ") values(";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int index = 0;
            // Keys and Values of one unchanged Dictionary enumerate in matching order, and both
            // passes skip the same null or empty values, so the nth column lines up with parameter
            // pn.
            foreach (object value in maps.Values)
            {
                if (value != null && !value.Equals(""))
                {
                    string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "p" + index++;
                    sql += paramName + ",";
                    parameters.Add(paramName, value);
                }
            }
            sql = sql.Trim().TrimEnd(",".ToCharArray());
            sql += ")";
            return ExecuteUpdate(sql, parameters);
        }


        /// <summary>
        /// 批量添加数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="list"></param>
        public int BatchAddData(string tableName, List<Dictionary<string, object>> list, int batchSize = 500, int commitSize = 1000)
        {
            // Turns rows into multi-row INSERT statements of up to batchSize rows each. For
            // example, 1200 rows with batchSize 500 give three statements of 500, 500 and 200
            // rows.
            int affectRows = 0;
            List<KeyValuePair<string, Dictionary<string, object>>> sqlList = new List<KeyValuePair<string, Dictionary<string, object>>>();

            if (list != null && list.Count != 0)
            {
                Dictionary<string, object> map;
                string key = "";
                int count = 0;
                // The column list comes from the first row. Every other row must contain the same
                // keys, because its values are looked up by those names.
                foreach (var kv in list[0])
                {
                    key += kv.Key + ",";
                    count++;
                }
                string[] keyss = key.Split(',');
                string value = "";
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                int index = 0;
                for (var i = 0; i < list.Count; i++)
                {
                    map = list[i];
                    value += "(";
                    for (var j = 0; j < map.Count; j++)
                    {
                        // ToString is applied to every value, so a null value throws here; values
                        // are bound as text.
                        string item = map[keyss[j]].ToString();
                        string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "p" + index++;
                        value += paramName + ",";
                        parameters.Add(paramName, item);
                    }
                    value = value.Trim().TrimEnd(",".ToCharArray());
                    value += "),";

                    // A statement is closed when the row count reaches a multiple of batchSize or
                    // the last row is reached. Parameter numbering then restarts at p0 for the
                    // next statement.
                    if ((i + 1) > 0 && ((i + 1) % batchSize == 0 || i == (list.Count - 1)))
                    {
                        string insertSql = "insert into {0}({1}) values{2}";
                        insertSql = string.Format(insertSql, tableName, key.TrimEnd(','), value.TrimEnd(','));
                        sqlList.Add(new KeyValuePair<string, Dictionary<string, object>>(insertSql, parameters));
                        value = "";
                        parameters = new Dictionary<string, object>();
                        index = 0;
                    }
                    // Progress is reported once per row while the statements are built.
                    ExcelImportHelper.Instance.changeProgress("正在处理数据", i + 1, list.Count);
                }
            }

            // Here commitSize counts statements rather than rows; with the defaults, up to 1000
            // statements of 500 rows share one transaction.
            affectRows = ExecuteUpdateTrans(sqlList, commitSize);
            return affectRows;
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        public int UpdateData(string tableName, Dictionary<string, object> maps, string condition,
            string value)
        {
            string sql = "update " + tableName + " set";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            int index = 0;
            // Null or empty values are skipped, so an update cannot set a column to null or to an
            // empty string.
            if (maps != null && maps.Count != 0)
            {
                foreach (var key in maps.Keys)
                {
                    if (maps[key] != null && !maps[key].Equals(""))
                    {
                        string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "p" + index++;
                        sql += " " + key + "=" + paramName + ",";
                        parameters.Add(paramName, maps[key]);
                    }
                }
                sql = sql.Trim().TrimEnd(",".ToCharArray());
            }
            if (condition != null && !condition.Equals(""))
            {
                // The where parameter takes the next free index; for example, two set values give
                // p0 and p1, and the condition uses p2.
                string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "p" + index;
                // With no condition there is no where clause, so every row in the table is
                // updated.
                sql += " where " + condition + "=" + paramName;
                parameters.Add(paramName, value);
            }
            return ExecuteUpdate(sql, parameters);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        public int DeleteData(string tableName, string condition, string value)
        {
            string sql = "delete from " + tableName;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // An empty condition deletes every row in the table.
            if (condition != null && !condition.Equals(""))
            {
                string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "p0";
                sql += " where " + condition + "=" + paramName;
                parameters.Add(paramName, value);
            }
            return ExecuteUpdate(sql, parameters);
        }


        /// <summary>
        /// 截断表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int TruncateTable(string tableName)
        {
            int ret;
            string sql = "truncate " + tableName;
            // No parameters are bound; the statement empties the table and returns what the
            // provider reports.
            ret = ExecuteUpdate(sql);

            return ret;
        }

        /// <summary>
        /// 查找返回单个值
        /// </summary>
        public int GetCount(string tableName, Dictionary<string, object> maps, string dateColumn, string beginTime,
            string endTime)
        {
            int count = 0;
            try
            {
                string sql = "select count(*) from " + tableName;
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // Shares CreateConditionString with GetDataPage. The parameters dictionary is
                // filled here with c0, c1 and so on, which are bound after the date bounds below.
                sql += CreateConditionString(maps, dateColumn, beginTime, endTime, parameters);


                using (DbOperator db = pool.CreateDbOperator())
                {
                    List<DbParameter> paramsList = new List<DbParameter>();
                    // The date bounds are bound under the fixed names ?beginTime and ?endTime,
                    // matching the text CreateConditionString writes.
                    if (dateColumn != null && !dateColumn.Equals(""))
                    {
                        if (beginTime != null && !beginTime.Equals(""))
                            paramsList.Add(db.CreateDbParameter(DbManager.PARAMETER_OCCUPY_PREFIX + "beginTime", beginTime, DbType.String));
                        if (endTime != null && !endTime.Equals(""))
                            paramsList.Add(db.CreateDbParameter(DbManager.PARAMETER_OCCUPY_PREFIX + "endTime", endTime, DbType.String));
                    }
                    foreach (var kv in parameters)
                        paramsList.Add(db.CreateDbParameter(kv.Key, Convert.ToString(kv.Value), DbType.String));
                    // Convert.ToInt32 turns a null scalar into 0. DbOperator.ExecuteScalar returns
                    // -1 when the connection is not open, so the count can come back as -1.
                    count = Convert.ToInt32(db.ExecuteScalar(sql, paramsList));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
                // Any failure, including a count that cannot be converted, reads as zero rows.
                count = 0;
            }

            return count;
        }

        //创建条件字符串：maps 的键为列名连同比较符（如 "barcode="），值作为参数收入 parameters
        private string CreateConditionString(Dictionary<string, object> maps, string dateColumn, string beginTime,
            string endTime, Dictionary<string, object> parameters)
        {
            // Example: maps {"barcode=": "123"} with no date column gives " where 1=1 and
            // barcode=?c0 order by id desc ". Parameter names start from parameters.Count, so they
            // continue after any entries already present.
            string sqlCondition = " where";
            if (maps != null && maps.Count > 0)
            {
                sqlCondition += " 1=1 and";
                foreach (var key in maps.Keys)
                {
                    if (maps[key] != null && !maps[key].Equals(""))
                    {
                        string paramName = DbManager.PARAMETER_OCCUPY_PREFIX + "c" + parameters.Count;
                        sqlCondition += " " + key + paramName + " and";
                        parameters.Add(paramName, maps[key]);
                    }
                }
                if (dateColumn == null || dateColumn.Equals(""))
                {
                    // TrimEnd with a character set removes any trailing run of the letters a, n
                    // and d, not the word. This works because what comes before is always a
                    // parameter name ending in a digit, or "1=1".
                    sqlCondition = sqlCondition.TrimEnd().TrimEnd("and".ToCharArray());
                }
            }
            //时间转化
            if (dateColumn != null && !dateColumn.Equals(""))
            {
                if (beginTime != null && !beginTime.Equals(""))
                {
                    // When maps were given, their trailing "and" was kept above, so these date
                    // clauses join onto it.
                    sqlCondition += " " + dateColumn + ">=" + DbManager.PARAMETER_OCCUPY_PREFIX + "beginTime and";
                }
                if (endTime != null && !endTime.Equals(""))
                {
                    sqlCondition += " " + dateColumn + "<=" + DbManager.PARAMETER_OCCUPY_PREFIX + "endTime and";
                }
                // Strips the trailing "and". If no bounds were given and maps were empty, it also
                // strips the bare "where", because TrimEnd removes any of the letters w, h, e and
                // r.
                sqlCondition = sqlCondition.TrimEnd().TrimEnd("and".ToCharArray()).TrimEnd("where".ToCharArray());
            }
            if ((maps == null || maps.Count == 0) && (dateColumn == null || dateColumn.Equals("")))
            {
                sqlCondition = sqlCondition.TrimEnd().TrimEnd("where".ToCharArray());
            }
            // Every query built here sorts by id, so the table needs an id column.
            sqlCondition += " order by id desc ";  //按id 倒序
            return sqlCondition;
        }



        //查询基本方法 -- 返回DataTable
        private DataTable QueryDataTable(string sql, Dictionary<string, object> values)
        {
            DataTable table = null;
            try
            {
                using (DbOperator db = pool.CreateDbOperator())
                {
                    List<DbParameter> paramsList = new List<DbParameter>();
                    foreach (var kv in values)
                        paramsList.Add(db.CreateDbParameter(kv.Key, Convert.ToString(kv.Value), DbType.String));
                    db.ExecuteQuery(sql, paramsList);
                    DbDataReader reader = db.Reader;
                    // An empty result gives null, not an empty table, so callers must check for
                    // null.
                    if (reader.HasRows)
                    {
                        table = new DataTable();
                        table.Load(reader);
                    }
                    // The reader is closed before the operator is disposed, which frees the
                    // connection for the next command.
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("QueryDataTable", ex.Message);
                table = null;
            }
            return table;
        }


        //执行数据库更新操作 -- 返回影响的行数
        private int ExecuteUpdate(string sql, Dictionary<string, object> values = null)
        {
            int result = 0;
            try
            {
                using (DbOperator db = pool.CreateDbOperator())
                {
                    // A null list tells DbOperator to bind nothing.
                    List<DbParameter> paramsList = null;
                    if (values != null && values.Count > 0)
                    {
                        paramsList = new List<DbParameter>();
                        foreach (var kv in values)
                            paramsList.Add(db.CreateDbParameter(kv.Key, Convert.ToString(kv.Value), DbType.String));
                    }
                    result = db.ExecuteUpdate(sql, paramsList);
                }
            }
            catch (Exception ex)
            {
                // -1 marks an exception here; DbOperator itself returns -1 when its connection is
                // not open and 0 when the command throws.
                result = -1;
                Logger.LogError(null, ex.Message);
            }
            return result;
        }


        //批量执行数据库更新操作-事务
        private int ExecuteUpdateTrans(List<string> sqls, int commitSize)
        {
            int result = 0;
            try
            {
                using (DbOperator db = pool.CreateDbOperator())
                {
                    // All statements run on one connection; DbOperator commits every commitSize
                    // statements.
                    result = db.ExecuteUpdateTrans(sqls, commitSize);
                }
            }
            catch (Exception ex)
            {
                result = -1;
                Logger.LogError(null, ex.Message);
            }
            return result;
        }

        #endregion

        #region 变量

        private DbOperatorFactory pool;

        #endregion
    }
}

/*
 * Wraps one connection handed out by a DbOperatorFactory and runs SQL on it with commands and
 * parameters made by that factory's DbProviderFactory. Each method first requires the connection
 * to be open, returning -1 or doing nothing otherwise, and catches and logs command errors instead
 * of throwing them. A query leaves its reader in Reader for the caller. Dispose closes that reader
 * and then the connection, so one operator serves one using block. The two batch methods run their
 * statements in transactions committed every CommitSize statements and report progress to
 * ExcelImportHelper.
 */
using AlleRel.Common.Excel;
using AlleRel.Common.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace AlleRel.Database
{
    /// <summary>
    /// 数据操作对象，支持using关键字
    /// </summary>
    public sealed class DbOperator : IDisposable
    {

        /// <summary>
        /// 受影响行数
        /// </summary>
        private int affectRows;


        private static readonly object obj = new object();
        /// <summary>
        /// Source of the DbProviderFactory, so commands and parameters come from the same provider
        /// factory.
        /// </summary>
        private DbOperatorFactory factory;

        /// <summary>
        /// Supplied by the factory; this class never opens it, only checks that it is Open and
        /// closes it in Dispose.
        /// </summary>
        private DbConnection connection;

        private string name;

        /// <summary>
        /// Set by DoQuery and left open after its command is gone; the caller closes it, or Dispose
        /// does.
        /// </summary>
        private DbDataReader reader;//读取数据时存储对象

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_factory">创建的产品类</param>
        /// <param name="_connection">数据库连接</param>
        public DbOperator(DbOperatorFactory _factory, DbConnection _connection)
        {
            this.factory = _factory;
            this.connection = _connection;
        }
        /// <summary>
        /// 返回当前操作对象使用的数据库连接
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                return connection;
            }

        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        /// <summary>
        /// 获取执行查询语句后得到的数据集
        /// </summary>
        public DbDataReader Reader
        {
            get
            {
                return reader;
            }

            set
            {
                reader = value;
            }
        }

        /// <summary>
        /// Updated by ExecuteUpdate and by the batch methods; a failed command leaves the previous
        /// value in place.
        /// </summary>
        public int AffectRows
        {
            get
            {
                return affectRows;
            }

            set
            {
                affectRows = value;
            }
        }
        #region 数据库操作的接口
        /// <summary>
        /// 获取连接的连接状态
        /// </summary>
        /// <returns></returns>
        public ConnectionState GetConnectionState()
        {
            return connection.State;
        }

        /// <summary>
        /// 执行查询
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="paramsList">可选的：参数</param>
        public void ExecuteQuery(string sql, List<DbParameter> paramsList = null)
        {
            try
            {
                // DoQuery already logs its own errors; either way, callers must test Reader for
                // null afterwards.
                DoQuery(sql, paramsList);
            }
            catch (Exception ex)
            {
                Logger.LogError("DbOperator.ExecuteQuery", "Catch an exception : " + ex.Message);
            }
        }

        /// <summary>
        /// 执行更新
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="paramsList"></param>
        /// <returns></returns>
        public int ExecuteUpdate(string sql, List<DbParameter> paramsList = null)
        {
            //构建返回值
            int ret = 0;

            DbConnection conn = this.Connection;

            // Nothing runs on a null or closed connection, and -1 tells this case apart from a
            // statement that touched no rows.
            if (conn == null || conn.State != ConnectionState.Open)
            {
                return -1;
            }

            try
            {
                using (DbCommand cmd = this.CreateDbCommand(sql))
                {
                    if (paramsList != null && paramsList.Count > 0)
                    {
                        //添加参数
                        foreach (DbParameter p in paramsList)
                        {
                            cmd.Parameters.Add(p);
                        }
                    }
                    ret = cmd.ExecuteNonQuery();

                    this.affectRows = ret;
                }

            }
            catch (Exception ex)
            {
                // A command error leaves ret at 0, so here a failure and a statement matching no
                // rows both return 0.
                Logger.LogError("DbOperator.ExecuteUpdate", "Catch an exception : " + ex.Message);

            }

            return ret;
        }
        /// <summary>
        /// 执行多条更新操作，由于多条操作一般是关联操作，所以为了保障数据一致性，使用事务！
        /// </summary>
        /// <param name="sqls"></param>
        /// <param name="CommitSize"></param>
        /// <returns></returns>
        public int ExecuteUpdateTrans(List<string> sqls, int CommitSize = 1000)
        {
            //构建返回值
            int ret = 0;

            DbTransaction transaction = null;
            DbConnection conn = this.Connection;

            if (conn == null || conn.State != ConnectionState.Open)
            {
                return -1;
            }

            try
            {
                using (DbCommand cmd = this.factory.DbProviderFactory.CreateCommand())
                {
                    cmd.Connection = conn;
                    // All statements run on one command object, whose Transaction is swapped at
                    // each commit.
                    transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;
                    for (int i = 0; i < sqls.Count; i++)
                    {
                        // Blank statements are skipped but still count towards the commit
                        // interval.
                        if (sqls[i].Trim() != "")
                        {
                            cmd.CommandText = sqls[i];
                            int t = cmd.ExecuteNonQuery();
                            // Only positive counts are added, so a statement reporting -1 does not
                            // lower the total.
                            if (t > 0)
                            {
                                ret += t;
                            }
                        }
                        
                        
                        if (i + 1 > 0) //条数大于0
                        {
                            // Example: 2500 statements with CommitSize 1000 commit after the
                            // 1000th, 2000th and 2500th. A failure in the last group rolls back
                            // only that group and returns -1, while the first 2000 stay committed.
                            // A CommitSize of 0 makes the modulo throw, which is handled like any
                            // other failure.
                            if ((i + 1) % CommitSize == 0 || i == sqls.Count - 1)//如果是最后一行或者是预设的条数，就提交事务
                            {
                                transaction.Commit();
                                // After the last commit, the transaction is set to null, so the
                                // catch has nothing left to roll back; otherwise a new transaction
                                // starts at once.
                                transaction = i == sqls.Count - 1 ? null : conn.BeginTransaction();
                                cmd.Transaction = transaction;
                            }
                        }

                        // Called once per statement, after any commit for that position.
                        ExcelImportHelper.Instance.changeProgress("正在插入数据", i + 1, sqls.Count);
                    }
                    this.affectRows = ret;
                }

            }
            catch (Exception ex)
            {
                // Only the currently open transaction is rolled back, and earlier commits remain.
                if (transaction != null)
                {
                    transaction.Rollback();//回滚事务
                }
                ret = -1;
                Logger.LogError("DbOperator.ExecuteUpdate", "Catch an exception : " + ex.Message);

            }

            return ret;
        }

        /// <summary>
        /// 批量执行带参数的数据库更新操作
        /// </summary>
        public int ExecuteUpdateTrans(List<KeyValuePair<string, List<DbParameter>>> sqls, int CommitSize = 1000)
        {
            int ret = 0;
            DbTransaction dbTrans = null;
            DbConnection connection = this.Connection;
            if (connection == null || connection.State != ConnectionState.Open)
                return -1;

            //有连接
            try
            {
                // Uses the same commit scheme and result rules as the overload above, with
                // parameters attached statement by statement.
                using (DbCommand cmd = factory.DbProviderFactory.CreateCommand())   //CreateCommad创建Command
                {
                    cmd.Connection = connection;
                    dbTrans = connection.BeginTransaction();
                    cmd.Transaction = dbTrans;

                    for (int i = 0; i < sqls.Count; i++)
                    {
                        // Null or blank statement text is skipped, but its position still counts
                        // towards the commit interval.
                        if (sqls[i].Key != null && sqls[i].Key.Trim() != "")
                        {
                            cmd.CommandText = sqls[i].Key;
                            // Clearing first keeps one statement's parameters from carrying over
                            // to the next.
                            cmd.Parameters.Clear();
                            if (sqls[i].Value != null)
                            {
                                foreach (DbParameter param in sqls[i].Value)
                                    cmd.Parameters.Add(param);   //参数化查询
                            }
                            int n = cmd.ExecuteNonQuery();
                            if (n > 0) ret += n;
                        }

                        if ((i + 1) > 0 && ((i + 1) % CommitSize == 0 || i == (sqls.Count - 1)))
                        {
                            dbTrans.Commit();
                            dbTrans = i == (sqls.Count - 1) ? null : connection.BeginTransaction();
                            cmd.Transaction = dbTrans;
                        }
                        ExcelImportHelper.Instance.changeProgress("正在插入数据", i + 1, sqls.Count);
                    }
                    affectRows = ret;   //影响行数
                }
            }
            catch (Exception ex)
            {
                if (dbTrans != null)
                {
                    dbTrans.Rollback();
                }
                ret = -1;
                Logger.LogError("DbOperator.ExecuteUpdate", "Catch an exception : " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 执行简单标量查询，返回第一行第一列的字段
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="paramsList"></param>
        /// <returns></returns>
        public Object ExecuteScalar(string sql, List<DbParameter> paramsList = null)
        {
            Object ret = null;

            DbConnection conn = this.Connection;

            if (conn == null || conn.State != ConnectionState.Open)
            {
                // A closed connection returns a boxed int -1 rather than null, while a failed
                // command returns null, so callers converting the result must handle both.
                return -1;
            }

            try
            {
                using (DbCommand cmd = this.CreateDbCommand(sql))
                {
                    if (paramsList != null && paramsList.Count > 0)
                    {
                        //添加参数
                        foreach (DbParameter p in paramsList)
                        {
                            cmd.Parameters.Add(p);
                        }
                    }
                    // ExecuteScalar gives the first column of the first row, or null when there is
                    // no row.
                    ret = cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DbOperator.ExecuteScalar", "Catch an exception : " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// 创建SQL参数
        /// </summary>
        /// <param name="name">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="type">参数类型</param>
        /// <param name="size">参数大小</param>
        /// <returns></returns> 
        public DbParameter CreateDbParameter(string name, object value, DbType type, int size = 0)
        {
            DbParameter p = DoCreateDbParameter();
            p.ParameterName = name;
            p.Value = value;
            p.DbType = type;
            // Size is set only when it is positive, leaving the provider's own size for 0 or less.
            if (size > 0)
            {
                p.Size = size;
            }
            return p;
        }

        /// <summary>
        /// 实现自销毁
        /// </summary>
        public void Dispose()
        {
            // The reader is closed before the connection and then cleared, so a second Dispose
            // skips it; the connection is closed, not disposed.
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
            if (connection != null)
            {
                Connection.Close();
            }
        }

        /// <summary>
        /// 执行读取的操作
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="paramsList">参数集合</param> 
        private void DoQuery(string sql, List<DbParameter> paramsList)
        {
            DbDataReader rd = null;

            DbConnection conn = this.Connection;

            if (conn == null || conn.State != ConnectionState.Open)
            {
                // With no open connection, this returns quietly, and Reader keeps whatever it held
                // before.
                return;
            }

            try
            {
                using (DbCommand cmd = this.CreateDbCommand(sql))
                {
                    if (paramsList != null && paramsList.Count > 0)
                    {
                        //添加参数
                        foreach (DbParameter p in paramsList)
                        {
                            cmd.Parameters.Add(p);
                        }
                    }
                    // The command is disposed when its block ends, but the reader it returned is
                    // kept and stays readable until it is closed.
                    rd = cmd.ExecuteReader();
                }
                this.reader = rd;


            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);

                // On failure, any reader is closed and Reader is set to null, which is the only
                // sign of failure a caller gets.
                if (rd != null)
                {
                    rd.Close();
                }
                rd = null;
                this.reader = null;
            }
        }
        /// <summary>
        /// 创建SQL数据操作语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private DbCommand CreateDbCommand(string sql)
        {
            DbCommand cmd = factory.DbProviderFactory.CreateCommand();

            // The command gets the connection but no transaction.
            cmd.Connection = connection;
            cmd.CommandText = sql;

            return cmd;
        }
        /// <summary>
        /// 创建一个参数
        /// </summary>
        /// <returns></returns>
        private DbParameter DoCreateDbParameter()
        {
            // Parameters come from the same provider factory as the commands.
            return factory.DbProviderFactory.CreateParameter();
        }
        #endregion
    }
}

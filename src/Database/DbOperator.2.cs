/*
 * Wraps one open DbConnection handed out by DbOperatorFactory and runs SQL on it, using commands
 * and parameters made by the factory's DbProviderFactory. Queries leave their reader in Reader for
 * the caller to consume, and writes record their count in AffectRows. Every method returns early
 * with -1 when the connection is missing or not open, and catches and logs its own exceptions.
 * Dispose closes the stored reader and then the connection, so each operator is meant for a single
 * using block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlleRel.Common.Excel;
using AlleRel.Common.Log;


namespace AlleRel.Database
{
    /// <summary>
    /// 对当前连接对象进行简单的封装
    /// 直接调用里面的方法插入数据
    /// </summary>
    public sealed class DbOperator : IDisposable
    {
        private DbOperatorFactory factory;  //DbProvideFactory工厂
        private DbConnection connection;   //数据库连接
        private string name;
        private DbDataReader reader;  //DataReader
        /// <summary>
        /// Written only after a successful ExecuteUpdate or ExecuteUpdateTrans, so it keeps the
        /// earlier value after a failure.
        /// </summary>
        private int affectRows;       //本次操作影响的记录数


        public DbOperator(DbOperatorFactory _factory, DbConnection _connection)
        {
            factory = _factory;
            connection = _connection;
        }

        #region 属性

        /// <summary>
        /// 数据库连接
        /// </summary>
        public DbConnection Connection
        {
            get { return connection; }
        }


        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// DataReader
        /// </summary>
        public DbDataReader Reader
        {
            get { return reader; }
            set { reader = value; }
        }

        /// <summary>
        /// 本次操作影响的记录数
        /// </summary>
        public int AffectRows
        {
            get { return affectRows; }
            set { affectRows = value; }
        }

        /// <summary>
        /// 获得连接状态
        /// </summary>
        /// <returns></returns>
        public ConnectionState GetConnectionState()
        {
            return connection.State;
        }

        #endregion

        #region 基本方法

        /// <summary>
        /// 执行数据库查询操作
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="paramsList"></param>
        public void ExecuteQuery(string sql, List<DbParameter> paramsList = null)
        {
            try
            {
                DoQuery(sql, paramsList);
            }
            catch (Exception ex)
            {
                Logger.LogError("DbOperator.ExecuteQuery", "Catch an exception : " + ex.Message);
            }
        }

        /// <summary>
        /// 执行数据库更新操作
        /// </summary>
        public int ExecuteUpdate(string sql, List<DbParameter> paramsList = null)
        {
            int ret = 0;
            DbConnection connection = this.Connection;
            // Not open gives -1, while a command that throws gives 0, so callers can tell the two
            // apart.
            if (connection == null || connection.State != ConnectionState.Open)
                return -1;

            //有连接
            try
            {
                using (DbCommand cmd = CreateDbCommand(sql))   //CreateCommad创建Command
                {
                    if (paramsList != null && paramsList.Count > 0)
                    {
                        foreach (DbParameter param in paramsList)
                            cmd.Parameters.Add(param);   //参数化查询
                    }
                    ret = cmd.ExecuteNonQuery();
                    affectRows = ret;   //影响行数
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("DbOperator.ExecuteUpdate", "Catch an exception : " + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// 批量执行数据库更新操作
        /// </summary>
        public int ExecuteUpdateTrans(List<string> sqls, int CommitSize = 1000)
        {
            int ret = 0;
            DbTransaction dbTrans = null;
            DbConnection connection = this.Connection;
            if (connection == null || connection.State != ConnectionState.Open)
                return -1;

            //有连接
            try
            {
                using (DbCommand cmd = factory.DbProviderFactory.CreateCommand())   //CreateCommad创建Command
                {
                    cmd.Connection = connection;
                    // A transaction is opened before the loop, and each chunk of CommitSize
                    // statements commits together.
                    dbTrans = connection.BeginTransaction();
                    cmd.Transaction = dbTrans;

                    for (int i = 0; i < sqls.Count; i++)
                    {
                        // Blank statements are skipped but still count toward the commit cadence
                        // and progress.
                        if (sqls[i].Trim() != "")
                        {
                            cmd.CommandText = sqls[i];
                            int n = cmd.ExecuteNonQuery();
                            // Only positive counts are added, so statements that affect no rows or
                            // report -1 do not lower the total.
                            if (n > 0) ret += n;
                        }

                        // Example: 2500 statements with CommitSize 1000 commit after statements
                        // 1000, 2000 and 2500. After the last commit no new transaction is
                        // started.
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
                    // Only the chunk still open is rolled back; chunks already committed stay in
                    // the database while the method returns -1.
                    dbTrans.Rollback();
                }
                ret = -1;
                Logger.LogError("DbOperator.ExecuteUpdate", "Catch an exception : " + ex.Message);
            }
            return ret;
        }



        /// <summary>
        /// 执行数据库查询返回单一值操作
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="paramsList"></param>
        public object ExecuteScalar(string sql, List<DbParameter> paramsList = null)
        {
            Object ret = null;
            DbConnection connection = this.Connection;
            if (connection == null || connection.State != ConnectionState.Open)
                return -1;

            //有连接
            try
            {
                using (DbCommand cmd = CreateDbCommand(sql))
                {
                    if (paramsList != null && paramsList.Count > 0)
                    {
                        foreach (DbParameter param in paramsList)
                            cmd.Parameters.Add(param);   //参数化查询
                    }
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
        /// 创建一个参数
        /// </summary>
        public DbParameter CreateDbParameter(string name, object value, DbType type, int size = 0)
        {
            DbParameter arg = DoCreateDbParameter();
            arg.ParameterName = name;
            arg.Value = value;
            arg.DbType = type;
            // Size is only set when positive, leaving the provider's default otherwise.
            if (size > 0)
            {
                arg.Size = size;
            }
            return arg;
        }


        /// <summary>
        /// 实现IDisposable接口的Dispose方法
        /// </summary>
        public void Dispose()
        {
            // The reader goes first because a connection with an open reader cannot be reused for
            // another command.
            if (this.reader != null)
            {
                reader.Close();
                this.reader = null;
            }
            if (this.connection != null)
            {
                connection.Close();
            }
        }

        #endregion

        #region 内部方法

        //执行查询操作
        private void DoQuery(string sql, List<DbParameter> paramsList)
        {
            DbDataReader _reader = null;
            DbConnection connection = this.Connection;
            // Returns without touching Reader when the connection is not open, so Reader keeps
            // whatever it held before.
            if (connection == null || connection.State != ConnectionState.Open)
                return;

            //有连接
            try
            {

                using (DbCommand cmd = CreateDbCommand(sql))
                {

                    if (paramsList != null && paramsList.Count > 0)
                    {
                        foreach (DbParameter param in paramsList)
                            cmd.Parameters.Add(param);   //参数化查询
                    }
                    _reader = cmd.ExecuteReader();
                }
                // Only the reader is kept past the command's using block; callers read it through
                // Reader and close it or dispose the operator.
                this.reader = _reader;   //设置reader
            }
            catch (Exception ex)
            {
                Logger.LogError(null, ex.Message);
                if (_reader != null)
                {
                    _reader.Close();
                }
                _reader = null;
                // After a failed query Reader is null, which callers such as QueryDataTable must
                // expect.
                this.reader = null;
            }
        }

        //创建一个DbCommand对象
        private DbCommand CreateDbCommand(string sql)
        {
            DbCommand ret = factory.DbProviderFactory.CreateCommand();
            // Every command runs on this operator's own connection and takes its SQL text at
            // creation.
            ret.Connection = connection;
            ret.CommandText = sql;
            return ret;
        }


        //创建数据库操作参数
        private DbParameter DoCreateDbParameter()
        {
            return factory.DbProviderFactory.CreateParameter();
        }

        #endregion

        private static readonly object obj = new object();
    }
}

/*
 * Opens database connections for one named pool and wraps each in a DbOperator. Init must run
 * first: it stores the connection string, provider name and pool name and resolves the provider
 * factory. If resolving fails, only an error is logged and the factory stays null, so a later
 * CreateDbOperator call ends in a caught exception and returns null. Every failure on the way to
 * an operator is logged and turned into a null result rather than thrown. The get and release
 * events are raised on thread-pool threads, each carrying only an operator name.
 */
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.Database.Eargs;
using System;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace AlleRel.Database
{
    public class DbOperatorFactory
    {
        private string connectionString;
        private string dbProvider;
        private string poolName;
        /// <summary>
        /// Null until Init resolves the provider; CreateDbConnection dereferences it without a
        /// check.
        /// </summary>
        private DbProviderFactory dbProviderFactory;

        public event EventHandler<EargsGetDbOperator> OnGetDbOperatorEvent;

        public event EventHandler<EargsReleaseDbOperator> OnReleaseDbOperatorEvent;

        public void Init(string _connectionString,string _provider,String _poolName)
        {
            connectionString = _connectionString;
            dbProvider = _provider;
            poolName = _poolName;
            try
            {
                // Looks the provider up by its invariant name, which the provider must have
                // registered.
                dbProviderFactory = DbProviderFactories.GetFactory(dbProvider);
            }
            catch (Exception ex)
            {
                Logger.LogError("DbConnPool", ex.Message);
            }
        }
        /// <summary>
        /// Returns an opened connection, or null when the provider gives no connection object or
        /// when setting the string or opening throws.
        /// </summary>
        private DbConnection CreateDbConnection()
        {
            DbConnection cnn = dbProviderFactory.CreateConnection();
            if (cnn == null) {
                return cnn;
            }
            try
            {
                cnn.ConnectionString = connectionString;
                cnn.Open();
                // The first successful open sets the shared connected flag; nothing in this class
                // sets it back to false.
                if (RenbeviaParams.Instance.IsDbConnect==false) {
                    RenbeviaParams.Instance.IsDbConnect = true;
                }
            }
            catch(Exception ex){
                Logger.LogError("DbConnPool", "【Database】： Catch an exception : " + ex.Message);
                // A connection that failed to open is dropped and reported as null rather than
                // rethrown.
                cnn = null;
            }
            return cnn;
        }

        public void ShutDown() {
           
        }
        /// <summary>
        /// CreateDbOperator
        /// </summary>
        /// <returns></returns>
        public DbOperator CreateDbOperator()
        {
            DbOperator dbOperator = null;
            try {
                var dbCon = CreateDbConnection();
                // Both the null case and a connection not in the Open state yield a null operator.
                if (dbCon == null || dbCon.State != ConnectionState.Open)
                {
                    return dbOperator;
                }
                // The operator gets a reference back to this factory along with its connection.
                dbOperator = new DbOperator(this, dbCon);
                // Every operator from one factory gets the same name, e.g. pool "main" gives
                // "DBOP-main".
                dbOperator.Name = "DBOP-" + poolName;
            }
            catch (Exception ex) {
                Logger.LogError("DbConnPool", "【Database】： Catch an exception : " + ex.Message);
            }
            return dbOperator;
        }

        public string PoolName
        {
            get { return this.poolName; }
        }
        private void TriggerGetOperatorEvent(string operatorName)
        {
            try
            {
                if (OnGetDbOperatorEvent != null)
                {
                    // Queuing runs the handlers off the caller's thread, so the caller never waits
                    // on subscribers; the name is passed as the work item's state object.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(
                            DoTriggerGetOperatorEvent), 
                            operatorName);
                }
            }
            catch (Exception ex) {
                Logger.LogError("TriggerGetOperatorEvent", "Catch an exception :" + ex.Message);
            }
        }

        private void DoTriggerGetOperatorEvent(object operatorNameObj)
        {
            // Gets the name back from the thread-pool state object; the cast yields null if the
            // state is not a string.
            string operatorName = operatorNameObj as string;
            EargsGetDbOperator eargsGetDbOper = new EargsGetDbOperator();
            eargsGetDbOper.OperatorName = operatorName;
            EventHandlerTrigger.TriggerEvent<EargsGetDbOperator>(OnGetDbOperatorEvent, this, eargsGetDbOper);
        }

        private void TriggerReleaseOperatorEvent(string operatorName)
        {
            try
            {
                if (OnReleaseDbOperatorEvent != null)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(
                            DoTriggerReleaseOperatorEvent),
                            operatorName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("TriggerReleaseOperatorEvent", "Catch an exception :" + ex.Message);
            }
        }

        private void DoTriggerReleaseOperatorEvent(object operatorNameObj)
        {
            string operatorName = operatorNameObj as string;
            EargsReleaseDbOperator eargsRelDbOper = new EargsReleaseDbOperator();
            eargsRelDbOper.OperatorName = operatorName;
            EventHandlerTrigger.TriggerEvent<EargsReleaseDbOperator>(OnReleaseDbOperatorEvent, this, eargsRelDbOper);
        }

        public DbProviderFactory DbProviderFactory {
            get {
                return this.dbProviderFactory;
            }
        }
    }
}

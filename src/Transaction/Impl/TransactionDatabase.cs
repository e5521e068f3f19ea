/*
 * Database access for the packet, bill, sort-plan and user tables, through one lazily created
 * instance. That instance must be given a DbOperatorFactory through Init before any query runs.
 * Each method opens its own operator from that factory in a using block and runs one or two
 * statements. Each catches exceptions thrown by those statements and logs them or turns them into
 * a zero, false or empty result rather than rethrowing. RecordPacketInfo, updatePackWeight and
 * deletePackFlag raise OnDatabaseUpdate after their statement succeeds. Comma-separated uuid lists
 * become one bound parameter per uuid through BuildUuidInClause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using AlleRel.Database;
using AlleRel.Database.Dao;
using AlleRel.Database.Beans;
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.Common.Eargs;
using AlleRel.Transaction;

namespace AlleRel.Transaction.Impl
{
    /// <summary>
    /// All state lives in the factory set by Init and in the subscribers of OnDatabaseUpdate; every
    /// query borrows a fresh operator and disposes it before returning.
    /// </summary>
    public class TransactionDatabase : ITransaction
    {
        //数据库中数据表“packetinfo”的
        public event EventHandler<EargsDatabaseUpdate> OnDatabaseUpdate = null;

        /// <summary>
        /// Null until Instance is first read.
        /// </summary>
        private static TransactionDatabase instance = null;

        /// <summary>
        /// Accepted values of the flag argument to updatePackFlag: 1 marks rows uploaded and 2
        /// bumps their retry count; any other value runs no statement.
        /// </summary>
        private const int COLUMN_UPLOADINFO = 1;
        private const int COLUMN_RETRYCOUNT = 2;

        /// <summary>
        /// Null until Init runs; CreateDbOperator is called outside each try block, so calling any
        /// query method before Init throws instead of returning a failure value.
        /// </summary>
        private DbOperatorFactory cameraDbFactory;

        public static TransactionDatabase Instance  // 事务类为单例类
        {
            get
            {
                // The constructor is private, so this getter is the only way to obtain the object;
                // it is created on the first read and reused afterwards.
                if (instance == null)
                {
                    instance = new TransactionDatabase();
                }
                return instance;
            }
        }

        private TransactionDatabase()
        {

        }
        /// <summary>
        /// A second call replaces the factory for all later calls.
        /// </summary>
        public void Init(DbOperatorFactory _cameraDbFactory)
        {
            this.cameraDbFactory = _cameraDbFactory;
        }

        /// <summary>
        /// 读取所有配置项
        /// </summary>
        public void ReadConfiguration()
        {

        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void ShutDown()
        {

        }


        /// <summary>
        /// 批量插入包裹信息
        /// </summary>
        /// <param name="strsql"></param>
        public bool insertBatchRecords(string strsql)
        {
            // strsql is executed exactly as passed, so the caller supplies the whole statement;
            // true means ExecuteUpdate returned without throwing, whatever row count it reported.
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    mDbOper.ExecuteUpdate(strsql);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.insertBatchRecords 异常", e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// 插入包裹波次信息表
        /// </summary>
        /// <param name="strInsertValues"></param>
        public void insertBillInfo(string strInsertValues)
        {
            // Same pattern as insertBatchRecords, but the outcome is only logged and never
            // reported to the caller.
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    mDbOper.ExecuteUpdate(strInsertValues);
                }
                catch (Exception e)
                {
                    Logger.LogError("insertBillInfo 异常", e.Message);
                }
            }
        }


        /// <summary>
        /// 更新上传的包裹信息内容
        /// </summary>
        /// <param name="strUuidList"></param>
        /// <param name="flag"></param>
        public void updatePackFlag(string strUuidList, int flag)
        {
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    List<DbParameter> pList = new List<DbParameter>();
                    // For input "a, 'b'" this yields the clause "?uuid0,?uuid1" and adds two
                    // parameters holding a and b to pList.
                    string strInClause = BuildUuidInClause(mDbOper, strUuidList, pList);
                    // With no usable uuid the IN list would be empty, so nothing is executed.
                    if (pList.Count == 0)
                    {
                        return;
                    }
                    if (flag == COLUMN_UPLOADINFO)
                    {
                        // Marking rows uploaded also resets retryCount to 0.
                        string strSQLAddItems = "update tb_packet_info set uploadInfo=1,retryCount=0 where uuid in(" + strInClause + ")";
                        mDbOper.ExecuteUpdate(strSQLAddItems, pList);
                    }
                    if (flag == COLUMN_RETRYCOUNT)
                    {
                        // Each call adds one; once retryCount reaches 3, GetUploadPackInfo no
                        // longer selects the row.
                        string strSQLAddItems = "update tb_packet_info set retryCount=retryCount+1 where uuid in(" + strInClause + ")";
                        mDbOper.ExecuteUpdate(strSQLAddItems, pList);
                    }

                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.updatePackFlag 异常", e.Message);
                }
            }

        }

        /// <summary>
        /// 删除客户端用户信息
        /// </summary>
        public void deleteUserInfo()
        {
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // The condition id>0 removes every row with a positive id.
                    string strSQLAddItems = "delete from tb_user_info where id>0";
                    mDbOper.ExecuteUpdate(strSQLAddItems);
                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.updatePackFlag 异常", e.Message);
                }
            }

        }

        /// <summary>
        /// 删除已上传成功的记录
        /// </summary>
        /// <param name="strUuidList"></param>
        public void deletePackFlag(string strUuidList)
        {
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    List<DbParameter> pList = new List<DbParameter>();
                    string strInClause = BuildUuidInClause(mDbOper, strUuidList, pList);
                    if (pList.Count == 0)
                    {
                        return;
                    }
                    string strSQLAddItems = "delete from tb_packet_info where uuid in(" + strInClause + ")";
                    mDbOper.ExecuteUpdate(strSQLAddItems, pList);
                    // Reached only after the delete succeeds; the early return for an empty list
                    // and any exception both skip the event.
                    this.DoTriggerUpdateDatabaseEvent(null);
                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.updatePackFlag 异常", e.Message);
                }
            }
        }

        /// <summary>
        /// 更新包裹信息的重量
        /// </summary>
        /// <param name="strBarCode"></param>
        /// <param name="strWeight"></param>
        public void updatePackWeight(string strBarCode, string strWeight)
        {
            List<DbParameter> pList = new List<DbParameter>();
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // Only rows not yet uploaded (uploadInfo=0) take the new weight, and every
                    // such row with this barcode is changed.
                    string strSQLAddItems = "update tb_packet_info set weight=?weight where barcode=?barcode and uploadInfo=0";
                    pList.Add(mDbOper.CreateDbParameter("?weight", strWeight, DbType.String, 40));
                    pList.Add(mDbOper.CreateDbParameter("?barcode", strBarCode, DbType.String, 40));
                    mDbOper.ExecuteUpdate(strSQLAddItems, pList);
                    // Raised even when no row matched the barcode.
                    this.DoTriggerUpdateDatabaseEvent(null);
                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.updatePackWeight 异常", e.Message);
                }
            }
        }

        /// <summary>
        /// 根据包裹条形码跨越的省市区信息
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public int getAddrByCode(string barcode, out string province, out string city, out string area)
        {
            // The outputs start empty, so a caller sees empty strings whenever 0 is returned.
            province = string.Empty;
            city = string.Empty;
            area = string.Empty;
            List<DbParameter> pList = new List<DbParameter>();
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    string strSql = "select * from tb_bill_info where billcode =?billcode";
                    pList.Add(mDbOper.CreateDbParameter("?billcode", barcode, DbType.String, 40));
                    mDbOper.ExecuteQuery(strSql, pList);
                    DbDataReader reader = mDbOper.Reader;
                    if (!reader.HasRows)
                    {
                        reader.Close();
                        return 0;
                    }

                    // If several bill rows share the code, the values from the last row read are
                    // kept; columns 2, 3 and 4 are read by position.
                    while (reader.Read())
                    {
                        province = reader[2].ToString();
                        city = reader[3].ToString();
                        area = reader[4].ToString();
                    }

                    reader.Close();
                    return 1;
                }
                catch (Exception)
                {
                    // Errors return 0 without logging, just like a missing bill row.
                    return 0;
                }
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="strProvince"></param>
        /// <param name="strCity"></param>
        /// <param name="strArea"></param>
        /// <returns></returns>
        public int getFactSlotAddr(string strProvince, string strCity, string strArea)
        {
            // 0 is the "no slot found" value, returned both when no plan row matches and on any
            // exception.
            int result = 0;
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    bool bFlag = false;
                    //先判断市+区
                    if (strArea.Length > 2)
                    {
                        if (strArea.EndsWith("县") || strArea.EndsWith("市") || strArea.EndsWith("区"))
                        {
                            if (!strArea.EndsWith("新区") && !strArea.EndsWith("高新技术开发区"))
                            {
                                strArea = strArea.Substring(0, strArea.Length - 1);
                            }
                        }
                    }
                    List<DbParameter> pList = new List<DbParameter>();
                    string strSql = "select city,area,slot from tb_sort_plan where area =?area";
                    pList.Add(mDbOper.CreateDbParameter("?area", strArea, DbType.String, 120));
                    mDbOper.ExecuteQuery(strSql, pList);
                    DbDataReader reader = mDbOper.Reader;
                    if (!reader.HasRows)
                    {
                        bFlag = false;
                        reader.Close();
                    }
                    else
                    {
                        while (reader.Read())
                        {
                            string strPlanCity = reader[0].ToString();
                            // The city match is loose: either name containing the other counts, so
                            // an empty strCity matches every row. The first match wins because of
                            // the break.
                            if (strPlanCity.Contains(strCity) || strCity.Contains(strPlanCity))
                            {
                                // The slot column must parse as an integer; otherwise Convert
                                // throws and the method returns 0.
                                result = Convert.ToInt32(reader[2].ToString());
                                bFlag = true;
                                break;
                            }
                        }

                        reader.Close();
                    }

                    //再判断市
                    if (!bFlag)
                    {
                        pList = new List<DbParameter>();
                        strSql = "select province,city,area,slot from tb_sort_plan where city =?city";
                        pList.Add(mDbOper.CreateDbParameter("?city", strCity, DbType.String, 120));
                        mDbOper.ExecuteQuery(strSql, pList);
                        reader = mDbOper.Reader;
                        if (!reader.HasRows)
                        {
                            bFlag = false;
                            reader.Close();
                        }
                        else
                        {
                            while (reader.Read())
                            {
                                string strPlanProvince = reader[0].ToString();
                                string strPlanArea = reader[2].ToString();
                                // A prefix test on the province, so an empty strProvince accepts
                                // every row for the city.
                                if (strPlanProvince.StartsWith(strProvince))
                                {
                                    // Only rows with an empty area count here, so area-specific
                                    // rows for the city are never used by this fallback.
                                    if (strPlanArea == string.Empty || strPlanArea == "")
                                    {
                                        result = Convert.ToInt32(reader[3].ToString());
                                        bFlag = true;
                                        break;
                                    }
                                }
                            }

                            reader.Close();
                        }
                    }

                    return result;
                }
                catch (Exception)
                {
                    return 0;
                }
            }

        }

        /// <summary>
        /// 检查数据库中是否存在指定用户信息
        /// 密码为加密后的内容
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userPwd"></param>
        /// <param name="clientProgramRole"></param>
        /// <returns></returns>
        public bool isUserExist(string userName, string userPwd, out int clientProgramRole)
        {
            clientProgramRole = 0;
            List<DbParameter> pList = new List<DbParameter>();
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // Only rows whose status is 'valid' count; the password is compared in the
                    // same form the caller passes it.
                    string strSql = "select * from tb_user_info where username =?username and userpwd =?userpwd and status='valid'";
                    pList.Add(mDbOper.CreateDbParameter("?username", userName, DbType.String, 120));
                    pList.Add(mDbOper.CreateDbParameter("?userpwd", userPwd, DbType.String, 120));
                    mDbOper.ExecuteQuery(strSql, pList);
                    DbDataReader reader = mDbOper.Reader;
                    // If several rows match, clientProgramRole comes from the last one; the role
                    // is read from column 5 by position.
                    while (reader.Read())
                    {
                        clientProgramRole = Convert.ToInt32(reader[5].ToString());
                    }

                    // HasRows still reports the query result after the Read loop, so any matching
                    // row gives true.
                    if (reader.HasRows)
                    {
                        reader.Close();
                        return true;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.isUserExist 异常", e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// 检查数据库中是否存在未上传的指定条码
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns></returns>
        public bool isBarCodeExist(string barCode)
        {
            List<DbParameter> pList = new List<DbParameter>();
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // Only rows not yet uploaded count, so a barcode that has already been
                    // uploaded reports false.
                    string strSql = "select * from tb_packet_info where barcode =?barcode and uploadInfo =0";
                    pList.Add(mDbOper.CreateDbParameter("?barcode", barCode, DbType.String, 40));
                    mDbOper.ExecuteQuery(strSql, pList);
                    DbDataReader reader = mDbOper.Reader;

                    if (reader.HasRows)
                    {
                        reader.Close();
                        return true;
                    }

                    reader.Close();
                    return false;
                }
                catch (Exception e)
                {
                    Logger.LogError("TransactionDatabase.isUserExist 异常", e.Message);
                    return false;
                }
            }
        }
        /// <summary>
        /// 获取 包含状态(0 未上传 1已上传) 与状态(retrycount: 重试次数 ,最多3次).
        /// </summary>
        /// <returns></returns>
        public List<BeanPacketInfo> GetUploadPackInfo(int timespan)
        {
            List<BeanPacketInfo> mResult = new List<BeanPacketInfo>();
            mResult.Clear();

            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    TimeSpan mTspan = new TimeSpan();
                    // The span is about timespan minutes, so tCompareTime is roughly now minus
                    // timespan. For example, timespan 5 at 10:00 gives a cut-off of 9:55.
                    mTspan = DateTime.Now.AddMinutes(timespan) - DateTime.Now;

                    DateTime tCompareTime = DateTime.Now.Subtract(mTspan);
                    // The cut-off is inlined as DateTime.ToString() text and compared with
                    // recordDate. Rows qualify only if not uploaded and retried fewer than 3
                    // times, and at most the 100 highest ids are returned.
                    String strSql = "select * from tb_packet_info where uploadInfo =0 and retryCount<3 and recordDate<'" + tCompareTime.ToString() + "' order by id desc limit 100";
                    mDbOper.ExecuteQuery(strSql);
                    DbDataReader reader = mDbOper.Reader;
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            BeanPacketInfo mBeanPacketInfo = new BeanPacketInfo();
                            // Columns are read by position (0, 1, 2, 4, 6, 8), so these indexes
                            // must follow the table's column order.
                            mBeanPacketInfo.id = Convert.ToInt32(reader[0].ToString());
                            mBeanPacketInfo.barcode = reader[1].ToString();
                            mBeanPacketInfo.weight = reader[2].ToString();
                            mBeanPacketInfo.recordDate = reader[4].ToString();
                            mBeanPacketInfo.guid = reader[6].ToString();
                            mBeanPacketInfo.nextStaCode = reader[8].ToString();
                            mResult.Add(mBeanPacketInfo);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On an error the list holds whatever rows were read before the failure.
                    Logger.LogError("TransactionDatabase.GetUploadPackInfo 异常", e.Message);
                }
            }

            return mResult;
        }

        /// <summary>
        /// 将用户信息保存到本地数据库
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public int RecordUserInfo(BeanUserInfo userInfo)
        {
            List<DbParameter> pList = new List<DbParameter>();
            int iResult = 0;
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // Expands to "insert into tb_user_info (userid,…) values (?userid, ?username,
                    // …)": {6} supplies the ? prefix, so each placeholder matches a parameter name
                    // created below.
                    string strSql = string.Format("insert into  {0} ({1},{2},{3},{4},{5})  values ({6}{1}, {6}{2}, {6}{3},{6}{4},{6}{5})",
                                "tb_user_info", "userid", "username", "userpwd", "status", "clientprogramrole", "?");

                    DbParameter parameter = mDbOper.CreateDbParameter("?userid", userInfo.userid, DbType.String, 40);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?username", userInfo.username, DbType.String, 120);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?userpwd", userInfo.userpwd, DbType.String, 120);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?status", userInfo.status, DbType.String, 40);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?clientprogramrole", userInfo.clientprogramrole, DbType.Int32, 4);
                    pList.Add(parameter);

                    // Returns the row count from ExecuteUpdate, or 0 after an error.
                    iResult = mDbOper.ExecuteUpdate(strSql, pList);
                }
                catch (Exception e)
                {
                    Logger.LogError(null, e.Message);
                    iResult = 0;
                }

                return iResult;
            }
        }

        /// <summary>
        /// 这个函数中，调用了trigger，以便刷新界面
        /// </summary>
        /// <param name="packetInfo"></param>
        /// <returns></returns>
        public int RecordPacketInfo(BeanPacketInfo packetInfo)
        {
            List<DbParameter> pList = new List<DbParameter>();
            int iResult = 0;
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // New rows start as not uploaded with zero retries, which makes them eligible
                    // for GetUploadPackInfo.
                    int flag = 0; //0 false; 1: true
                    int iRetryCount = 0;
                    string strDate = System.DateTime.Now.ToString();
                    // The date is the local-culture text of the current time, with any slashes
                    // turned into dashes before it is stored.
                    strDate = strDate.Replace("/", "-");
                    
                    string strSql = string.Format("insert into  {0} ({1},{2},{3},{4},{5},{6},{7},{8})  values ({9}{1}, {9}{2}, {9}{3},{9}{4}, {9}{5}, {9}{6}, {9}{7}, {9}{8})",
                                "tb_packet_info", "barcode", "weight", "picPath", "recordDate", "uploadInfo", "uuid", "retryCount", "nextStaCode", "?");

                    DbParameter parameter = mDbOper.CreateDbParameter("?barcode", packetInfo.barcode, DbType.String, 40);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?weight", packetInfo.weight, DbType.String, 40);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?picPath", packetInfo.picPath, DbType.String, 120);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?recordDate", strDate, DbType.String, 40);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?uploadInfo", flag, DbType.Int32, 16);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?uuid", packetInfo.guid, DbType.String, 64);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?retryCount", iRetryCount, DbType.Int32, 4);
                    pList.Add(parameter);

                    parameter = mDbOper.CreateDbParameter("?nextStaCode", packetInfo.nextStaCode, DbType.String, 40);
                    pList.Add(parameter);

                    iResult = mDbOper.ExecuteUpdate(strSql, pList);

                    // Skipped when the insert throws, because the exception jumps straight to the
                    // catch block.
                    this.DoTriggerUpdateDatabaseEvent(null);//通知调用者        
                }
                catch (Exception e)
                {
                    Logger.LogError(null, e.Message);
                    iResult = 0;
                }

                return iResult;
            }
        }
        /// <summary>
        /// Empties tb_packet_info with TRUNCATE and raises no update event; returns what
        /// ExecuteUpdate reports, or 0 after an error.
        /// </summary>
        public int TruncatePacketInfoTable()
        {
            List<DbParameter> pList = new List<DbParameter>();
            int iResult = 0;
            using (DbOperator mDbOper = this.cameraDbFactory.CreateDbOperator())
            {
                try
                {

                    string strSql = string.Format("truncate  {0} ",
                                "tb_packet_info");
                    iResult = mDbOper.ExecuteUpdate(strSql);
                }
                catch (Exception e)
                {
                    Logger.LogError(null, e.Message);
                    iResult = 0;
                }

                return iResult;
            }
        }

        /// <summary>
        /// 将逗号分隔的uuid列表转换为参数占位符列表
        /// </summary>
        private static string BuildUuidInClause(DbOperator mDbOper, string strUuidList, List<DbParameter> pList)
        {
            List<string> names = new List<string>();
            // A null strUuidList throws here; each caller runs this inside its try block, so the
            // error is logged there.
            foreach (string item in strUuidList.Split(','))
            {
                // Surrounding whitespace and quotes are removed. For example, " 'a' ,, \"b\""
                // gives a and b, and the empty middle piece is skipped without using up a number.
                string uuid = item.Trim().Trim('\'', '"').Trim();
                if (uuid.Length == 0)
                {
                    continue;
                }
                // Names are numbered from the count of accepted uuids, so they stay consecutive
                // and unique within one statement.
                string name = "?uuid" + names.Count;
                pList.Add(mDbOper.CreateDbParameter(name, uuid, DbType.String, 64));
                names.Add(name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 线程方法调用， 通知其他界面更新
        /// </summary>
        private void DoTriggerUpdateDatabaseEvent(Object dummyObj)
        {
            // With no subscribers nothing is dispatched; dummyObj is ignored.
            if (OnDatabaseUpdate != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsDatabaseUpdate>(OnDatabaseUpdate, this, new EargsDatabaseUpdate());
            }
        }
    }
}

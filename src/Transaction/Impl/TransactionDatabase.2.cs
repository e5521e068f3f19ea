/*
 * Singleton data-access layer over tables of packets, users, bills and a sort plan, used for
 * storing weighed packets, tracking their upload state, checking logins and choosing a sorting
 * slot. Init must supply a DbOperatorFactory before any other call: every method creates its own
 * DbOperator outside its try block and disposes it through using. Packet rows are inserted by
 * RecordPacketInfo as not uploaded with zero retries, selected by GetUploadPackInfo, then marked
 * uploaded or retried by updatePackFlag, or removed. Inserting, reweighing and deleting packets
 * raise OnDatabaseUpdate. Errors are caught inside each method and become false, 0 or an empty
 * result, mostly with a log entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlleRel.Common;
using AlleRel.Database;
using AlleRel.Common.Log;
using AlleRel.Common.Eargs;
using AlleRel.Database.Beans;

namespace AlleRel.Transaction.Impl
{
    /// <summary>
    /// 事务逻辑 数据库存储
    /// </summary>
    public class TransactionDatabase : ITransaction
    {
        /// <summary>
        /// Assigned only by Init. A null factory makes every method throw, because the
        /// CreateDbOperator call sits outside each try.
        /// </summary>
        private DbOperatorFactory cameraDbFactory;

        private const int COLUMN_UPLOADINFO = 1;
        private const int COLUMN_RETRYCOUNT = 2;

        /// <summary>
        /// Raised with an empty EargsDatabaseUpdate after packet inserts, weight updates and
        /// deletes. It is not raised for updatePackFlag or truncation.
        /// </summary>
        public event EventHandler<EargsDatabaseUpdate> OnDatabaseUpdate;

        // 单例模式
        private static TransactionDatabase instance;
        /// <summary>
        /// Created lazily on first access. The constructor is private, so all callers share this
        /// one instance.
        /// </summary>
        public static TransactionDatabase Instance
        {
            get
            {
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
        /// init 初始化
        /// </summary>
        /// <param name="_cameraDbFactory"></param>
        public void Init(DbOperatorFactory _cameraDbFactory)
        {
            this.cameraDbFactory = _cameraDbFactory;
        }

        public void ReadConfiguration()
        {
        }

        public void ShutDown()
        {
        }

        /// <summary>
        /// insertBatchRecords
        /// </summary>
        /// <param name="strsql"></param>
        /// <returns></returns>
        public bool insertBatchRecords(string strsql)
        {
            // Runs the caller's SQL text as given. It returns true whenever ExecuteUpdate does not
            // throw, even if no rows were affected, and false after logging an exception.
            using (DbOperator dbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    int result = dbOperator.ExecuteUpdate(strsql, null);
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogError("TransactionDatabase.insertBatchRecords 异常", ex.Message);
                }
                return false;
            }
        }
        /// <summary>
        /// Runs the caller's complete statement verbatim. There is no result, and failures are only
        /// logged.
        /// </summary>
        public void insertBillInfo(string strInsertValues)
        {
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    string sInsertUserLogSql = strInsertValues;
                    DbOperator.ExecuteUpdate(sInsertUserLogSql, null);
                }
                catch (Exception ex)
                {
                    Logger.LogError("insertBillInfo 异常", ex.Message);
                }
            }

        }

        /// <summary>
        /// updatePackInfo(更新已经上传的包裹)
        /// </summary>
        /// <param name="strUuidList"></param>
        public void updatePackFlag(string strUuidList, int flag)
        {
            // strUuidList is spliced into IN(...) as-is, so it must already be a valid SQL list
            // such as 'u1','u2'. Flag 1 marks rows uploaded and resets retries; flag 2 adds one
            // retry; any other flag executes nothing. After the third flag-2 call, retryCount
            // reaches 3 and GetUploadPackInfo no longer returns the row.
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    //包裹上传成功
                    if (flag == 1)
                    {
                        string updateSql = "update tb_packet_info set uploadInfo=1,retryCount=0 where uuid in(" + strUuidList + ")";
                        DbOperator.ExecuteUpdate(updateSql, null);//执行查询
                    }

                    //包裹上传失败
                    if (flag == 2)
                    {
                        string updateSql = "update tb_packet_info set retryCount=retryCount+1 where uuid in(" + strUuidList + ")";
                        DbOperator.ExecuteUpdate(updateSql, null);//执行查询
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogError("TransactionDatabase.updatePackFlag 异常", ex.Message);
                }

            }
        }      

        /// <summary>
        /// 删除登录信息
        /// </summary>
        public void deleteUserInfo()
        {
            // The filter id>0 matches every row with a positive id, which clears the stored
            // logins.
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    string deleteUserLogSql = "delete from tb_user_info where id>0";
                    DbOperator.ExecuteUpdate(deleteUserLogSql, null);
                }
                catch (Exception ex)
                {
                    Logger.LogError("TransactionDatabase.updatePackFlag 异常", ex.Message);
                }

            }
        }

        /// <summary>
        /// 删除包裹信息
        /// </summary>
        /// <param name="strUuidList"></param>
        public void deletePackFlag(string strUuidList)
        {
            // Uses the same pre-formatted uuid list as updatePackFlag. The update event fires only
            // if the delete does not throw.
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    string deleteSql = "delete from tb_packet_info where uuid in(" + strUuidList + ")";
                    DbOperator.ExecuteUpdate(deleteSql, null);//执行查询                    
                    DoTriggerUpdateDatabaseEvent(null);
                }
                catch (Exception ex)
                {
                    Logger.LogError("TransactionDatabase.updatePackFlag 异常", ex.Message);
                }

            }
        }

        /// <summary>
        /// 补称时，更新包裹重量
        /// </summary>
        /// <param name="strBarCode"></param>
        /// <param name="strWeight"></param>
        public void updatePackWeight(string strBarCode, string strWeight)
        {
            // Only rows not yet uploaded are changed, and every such row with the barcode gets the
            // new weight. A null barcode or weight is sent as an empty string. The event fires
            // even when no row matched.
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    List<DbParameter> parameterList = new List<DbParameter>();
                    parameterList.Add(DbOperator.CreateDbParameter("?weight", strWeight ?? "", DbType.String, 40));
                    parameterList.Add(DbOperator.CreateDbParameter("?barcode", strBarCode ?? "", DbType.String, 40));
                    string updateSql = "update tb_packet_info set weight=?weight where barcode=?barcode and uploadInfo=0";
                    DbOperator.ExecuteUpdate(updateSql, parameterList);//执行查询
                    DoTriggerUpdateDatabaseEvent(null);
                }
                catch (Exception ex)
                {
                    Logger.LogError("TransactionDatabase.updatePackWeight 异常", ex.Message);
                }

            }
        }

        /// <summary>
        /// 根据条码获取省市区
        /// </summary>
        public int getAddrByCode(string barcode, out  string province, out string city, out string area)
        {
            // The outputs are cleared first, so a miss or an error leaves the caller with empty
            // strings.
            province = string.Empty;
            city = string.Empty;
            area = string.Empty;
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    List<DbParameter> parameterList = new List<DbParameter>();
                    parameterList.Add(DbOperator.CreateDbParameter("?billcode", barcode ?? "", DbType.String, 40));
                    string queryString = "select * from tb_bill_info where billcode =?billcode";
                    DbOperator.ExecuteQuery(queryString, parameterList);//执行查询
                    DbDataReader odrReader = DbOperator.Reader;
                    // No bill row for the code returns 0 and leaves the outputs empty.
                    if (!odrReader.HasRows)
                    {
                        odrReader.Close();
                        return 0;
                    }
                    else
                    {
                        // Columns are read by position from select *, so the province, city and
                        // area must be the third to fifth table columns. If several rows match,
                        // the last row's values remain.
                        while (odrReader.Read())
                        {
                            province = odrReader[2].ToString();
                            city = odrReader[3].ToString();
                            area = odrReader[4].ToString();
                           
                        }
                        odrReader.Close();
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    // Any error returns 0 without logging, the same result as a missing bill.
                    return 0;
                }
            }
        }
        
        /// <summary>
        /// 根据省市区获取目标槽位
        /// </summary>
        public int getFactSlotAddr(string strProvince, string strCity,string strArea)
        {
            int nSlotTarget = 0;
            
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    Boolean bFindTarget = false;

                    int arearows = 0;

                    //去除最后尾部 区，县，镇 等字符，以便于匹配
                    if (strArea.Length > 2 && (strArea.EndsWith("县") || strArea.EndsWith("市") || strArea.EndsWith("区"))
                        && (!strArea.EndsWith("新区")) && (!strArea.EndsWith("高新技术开发区")))
                    {
                        strArea = strArea.Substring(0, strArea.Length - 1);
                    }

                     List<DbParameter> areaParameterList = new List<DbParameter>();
                     areaParameterList.Add(DbOperator.CreateDbParameter("?area", strArea, DbType.String, 120));
                     string queryString_area = "select city,area,slot from tb_sort_plan where area =?area";
                     DbOperator.ExecuteQuery(queryString_area, areaParameterList);//执行查询
                     DbDataReader areaReader = DbOperator.Reader;

                     if (!(areaReader.HasRows))
                     {
                         bFindTarget = false;
                         areaReader.Close();
                     }
                     else
                     {
                         while (areaReader.Read())
                         {
                             arearows++;

                             string strplancity = areaReader[0].ToString();
                             // The match succeeds when either city text contains the other. An
                             // empty plan city or an empty input city therefore matches any row.
                             if (strplancity.Contains(strCity) || (strCity.Contains(strplancity)))
                             {
                                      // The first matching row wins. The slot text is converted
                                      // with Convert.ToInt32, so a non-numeric value throws and
                                      // the method returns 0.
                                      nSlotTarget = Convert.ToInt32(areaReader[2].ToString());
                                      bFindTarget = true;
                                      break;
                             }                                
                            
                         }
                         
                        areaReader.Close();

                     }

                    // Reached only when the area stage found nothing. The reader is reused because
                    // the first reader was already closed above.
                    if (!bFindTarget)
                    {
                        List<DbParameter> cityParameterList = new List<DbParameter>();
                        cityParameterList.Add(DbOperator.CreateDbParameter("?city", strCity ?? "", DbType.String, 120));
                        // The city's plan row without an area gives the fallback slot.
                        queryString_area = "select province,city,area,slot from tb_sort_plan where city =?city";
                        DbOperator.ExecuteQuery(queryString_area, cityParameterList);//执行查询
                        areaReader = DbOperator.Reader;

                        if (!(areaReader.HasRows))
                        {
                            bFindTarget = false;
                            areaReader.Close();
                        }
                        else
                        {

                            while (areaReader.Read())
                            {
                                String strprovincePlan = areaReader[0].ToString();
                                String strareaPlan = areaReader[2].ToString();

                                // StartsWith lets a shorter input province match a longer plan
                                // name. An empty input province matches every row, and a null one
                                // throws, which leads to 0.
                                if (strprovincePlan.StartsWith(strProvince) && (strareaPlan == string.Empty || strareaPlan == ""))
                                {
                                    nSlotTarget = Convert.ToInt32(areaReader[3].ToString());
                                    bFindTarget = true;
                                    break;
                                }

                            }
                            areaReader.Close();

                        }
                        
                    }
                    // 0 is returned both when neither stage found a slot and when a matched slot
                    // is 0.
                    return nSlotTarget;
                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 用户密码是否匹配
        /// </summary>
        public bool isUserExist(string userName, string userPwd,out int clientProgramRole)
        {
            // The role is zeroed first, so it stays 0 unless a matching valid user row is read.
            clientProgramRole = 0;

            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    List<DbParameter> parameterList = new List<DbParameter>();
                    parameterList.Add(DbOperator.CreateDbParameter("?username", userName ?? "", DbType.String, 120));
                    parameterList.Add(DbOperator.CreateDbParameter("?userpwd", userPwd ?? "", DbType.String, 120));
                    // Both the name and the password must match exactly, and only rows with status
                    // 'valid' count.
                    string queryString = "select * from tb_user_info where username =?username and userpwd =?userpwd and status='valid'";
                    DbOperator.ExecuteQuery(queryString, parameterList);
                    DbDataReader odrReader = DbOperator.Reader;

                    while (odrReader.Read())
                    {
                        // The role is taken from the sixth column of select *. With several
                        // matches, the last row's role is kept.
                        clientProgramRole = Convert.ToInt32(odrReader[5].ToString());
                    }

                    // HasRows remains accurate after the loop has read every row, so this reports
                    // whether any row matched.
                    if (odrReader.HasRows)
                    {
                        odrReader.Close();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Failures, including a non-numeric role value, are logged and reported as no
                    // match.
                    Logger.LogError("TransactionDatabase.isUserExist 异常", ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// 是否重复条码
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns></returns>
        public bool isBarCodeExist(string barCode)
        {
            // A barcode counts as a duplicate only while a row with it is still waiting for
            // upload; uploaded rows are ignored. Null is looked up as an empty string.
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    List<DbParameter> parameterList = new List<DbParameter>();
                    parameterList.Add(DbOperator.CreateDbParameter("?barcode", barCode ?? "", DbType.String, 40));
                    string queryString = "select * from tb_packet_info where barcode =?barcode and uploadInfo =0";
                    DbOperator.ExecuteQuery(queryString, parameterList);
                    DbDataReader odrReader = DbOperator.Reader;
                    if (odrReader.HasRows)
                    {
                        odrReader.Close();
                        return true;
                    }
                    else
                    {
                        odrReader.Close();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("TransactionDatabase.isUserExist 异常", ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取需要上传的包裹信息（参数单位为分钟）
        /// </summary>
        /// <returns></returns>
        public List<BeanPacketInfo> GetUploadPackInfo(int timespan)
        {
            // The same list object is returned on every path, empty when nothing qualifies or the
            // query fails.
            List<BeanPacketInfo> packInfoList = new List<BeanPacketInfo>();
            packInfoList.Clear();
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    TimeSpan ts;//间隔时间
                    ts = new TimeSpan();
                    // ts equals timespan minutes. For example, timespan 5 at 10:30 gives a cutoff
                    // of 10:25, so only rows recorded before then qualify. A negative value moves
                    // the cutoff into the future.
                    ts = (DateTime.Now.AddMinutes(timespan) - DateTime.Now);//计算时间间隔
                    DateTime sd = DateTime.Now.Subtract(ts);//计算之前几分钟的时间 用于上传数据
                    List<DbParameter> parameterList = new List<DbParameter>();
                    parameterList.Add(DbOperator.CreateDbParameter("?recordDate", sd.ToString(), DbType.String, 40));
                    // At most 100 rows are returned, newest id first. Rows already uploaded or
                    // with three or more retries are excluded.
                    string queryString = "select * from tb_packet_info where uploadInfo =0 and retryCount<3 and recordDate<?recordDate order by id desc limit 100";
                    DbOperator.ExecuteQuery(queryString, parameterList);
                    DbDataReader odrReader = DbOperator.Reader;
                    if (odrReader.HasRows)
                    {                       
                        while (odrReader.Read())
                        {
                            BeanPacketInfo packInfo = new BeanPacketInfo();
                            // Indexes assume id first, then the column order RecordPacketInfo
                            // inserts: barcode at 1, weight at 2, recordDate at 4, uuid at 6,
                            // nextStaCode at 8. Columns 3, 5 and 7 are not read.
                            packInfo.id = Convert.ToInt32(odrReader[0].ToString()); //编号
                            packInfo.barcode = odrReader[1].ToString();  //二维码
                            packInfo.weight = odrReader[2].ToString(); //包裹称重                       
                            packInfo.recordDate = odrReader[4].ToString();//记录称重时间
                            packInfo.guid = odrReader[6].ToString();//唯一标识符
                            packInfo.nextStaCode = odrReader[8].ToString();//站点编号（订单号+站点编号）
                            packInfoList.Add(packInfo);
                        }
                        return packInfoList;
                    }
                    else
                    {
                        return packInfoList;
                    }
                }
                catch (Exception ex)
                {                    
                    Logger.LogError("TransactionDatabase.GetUploadPackInfo 异常", ex.Message);
                    return packInfoList;
                }
            }
        }        

        /// <summary>
        /// 3.1-下载登录表数据
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public int RecordUserInfo(BeanUserInfo userInfo)
        {
            // Returns the affected row count from ExecuteUpdate, or 0 after logging any failure,
            // including a null userInfo.
            List<System.Data.Common.DbParameter> parameterList = new List<System.Data.Common.DbParameter>();
            int result = 0;
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // Placeholder {6} is "?", so each value becomes a named parameter: values
                    // (?userid, ?username, ?userpwd, ?status, ?clientprogramrole). The names must
                    // match the parameters added below.
                    string insertUserLogSql = string.Format("insert into  {0} ({1},{2},{3},{4},{5})  values ({6}{1}, {6}{2}, {6}{3},{6}{4},{6}{5})", "tb_user_info", "userid", "username", "userpwd", "status", "clientprogramrole", "?");
                    DbParameter parameter;
                    parameter = DbOperator.CreateDbParameter("?userid", userInfo.userid, DbType.String, 40);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?username", userInfo.username, DbType.String, 120);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?userpwd", userInfo.userpwd, DbType.String, 120);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?status", userInfo.status, DbType.String, 40);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?clientprogramrole", userInfo.clientprogramrole, DbType.Int32, 4);
                    parameterList.Add(parameter);
                    result = DbOperator.ExecuteUpdate(insertUserLogSql, parameterList);                    
                }
                catch (Exception ex)
                {
                    Logger.LogError(null, ex.Message);
                    result = 0;
                }
                return result;
            }
        }
        /// <summary>
        /// 3.2-保存残余包裹信息
        /// </summary>
        /// <param name="packetInfo"></param>
        /// <returns></returns>
        public int RecordPacketInfo(BeanPacketInfo packetInfo)
        {
            // Returns the affected row count, or 0 on failure. The update event fires after any
            // insert that does not throw.
            List<System.Data.Common.DbParameter> parameterList = new List<System.Data.Common.DbParameter>();
            int result = 0;
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    // Zero retries and uploadInfo 0 make the new row eligible for
                    // GetUploadPackInfo once it is older than that method's cutoff.
                    int retryCount = 0;//重试次数
                    int uploadInfo = 0;
                    String recordDate = DateTime.Now.ToString();//测量时间
                    // The current local time text has '/' replaced by '-', so a date written as
                    // yyyy/M/d is stored as yyyy-M-d.
                    recordDate = recordDate.Replace("/", "-");
                    // Placeholder {9} is "?", giving values (?barcode, ?weight, ..., ?nextStaCode)
                    // in the same order as the column list.
                    string insertUserLogSql = string.Format("insert into  {0} ({1},{2},{3},{4},{5},{6},{7},{8})  values ({9}{1}, {9}{2}, {9}{3},{9}{4}, {9}{5}, {9}{6}, {9}{7}, {9}{8})", "tb_packet_info", "barcode", "weight", "picPath", "recordDate", "uploadInfo", "uuid", "retryCount", "nextStaCode", "?");
                    DbParameter parameter;
                    parameter = DbOperator.CreateDbParameter("?barcode", packetInfo.barcode, DbType.String, 40);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?weight", packetInfo.weight, DbType.String, 40);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?picPath", packetInfo.picPath, DbType.String, 120);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?recordDate", recordDate, DbType.String, 40);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?uploadInfo", uploadInfo, DbType.Int32, 16);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?uuid", packetInfo.guid, DbType.String, 64);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?retryCount", retryCount, DbType.Int32, 4);
                    parameterList.Add(parameter);
                    parameter = DbOperator.CreateDbParameter("?nextStaCode", packetInfo.nextStaCode, DbType.String, 40);
                    parameterList.Add(parameter);
                    result = DbOperator.ExecuteUpdate(insertUserLogSql, parameterList);
                    DoTriggerUpdateDatabaseEvent(null);

                }
                catch (Exception ex)
                {
                    Logger.LogError(null, ex.Message);
                    result = 0;
                }
                return result;
            }
        }

        /// <summary>
        /// Removes every packet row at once. It returns the ExecuteUpdate result, or 0 after
        /// logging an error, and raises no update event.
        /// </summary>
        public int TruncatePacketInfoTable()
        {
            List<System.Data.Common.DbParameter> parameterList = new List<System.Data.Common.DbParameter>();
            int result = 0;
            using (DbOperator DbOperator = cameraDbFactory.CreateDbOperator())
            {
                try
                {
                    string truncatePacketInfoTable = string.Format("truncate  {0} ", "tb_packet_info");
                    result = DbOperator.ExecuteUpdate(truncatePacketInfoTable, null);
                   
                }
                catch (Exception ex)
                {
                    Logger.LogError(null, ex.Message);
                    result = 0;
                }
                return result;
            }
        }

        //private following method
        private void DoTriggerUpdateDatabaseEvent(object dummyObj)
        {
            if (OnDatabaseUpdate != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsDatabaseUpdate>(OnDatabaseUpdate, this, new EargsDatabaseUpdate());
            }
        }
    }
}

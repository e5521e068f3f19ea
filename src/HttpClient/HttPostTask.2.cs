using Newtonsoft.Json.Linq;
using AlleRel;
using AlleRel.Common.Threads;
using AlleRel.Common.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using AlleRel.Common.Eargs;
using AlleRel.Common;
using AlleRel.FileInterface;
using AlleRel.Database.Beans;
using System.Configuration;
using AlleRel.Common.Config;
using AlleRel.Database.Impl;
using AlleRel.Transaction.Impl;

namespace AlleRel.HttpClient
{
    /**
     * 上传条码，重量等信息
     *
     */
    public class HttPostTask : ServiceTaskAdapter
    {
        /// <summary>
        /// Name under which the task is looked up in the service manager; ShutDown in HttpProClient
        /// cancels the running task by this same constant, so renaming it breaks cancellation.
        /// </summary>
        public const string TASK_NAME = "PostDataTask";
        private string taskName = TASK_NAME;
        private HttpProClient myStation;
        
        /// <summary>
        /// Reassigned on every upload pass from the local database query, so it only ever holds the
        /// batch of the current pass.
        /// </summary>
        private List<BeanPacketInfo> packageInfoList = new List<BeanPacketInfo>();
        private List<string> priorCommitUuidList = new List<string>();

        private String strServerAddr = String.Empty;
        String strOpOrgId = String.Empty;
        String strOpCode = String.Empty;
        private string strMethodName = "message.action";
        private string strMethodUserInfo = "basicdown.action";

        /// <summary>
        /// Passed unchanged to GetUploadPackInfo on every pass; nothing in this class changes it
        /// from zero.
        /// </summary>
        private int SubmitTime = 0;
        private bool UpdateLocalTable = false;

        public HttPostTask(HttpProClient _station)
        {
            myStation = _station;
            ConfigSectionOpOrg opOrgs = (ConfigSectionOpOrg)ConfigurationManager.GetSection("OpOrgs");
            // Each request appends its method name straight onto the configured server address, so
            // the configured value must already end in whatever separator the server expects.
            strServerAddr = opOrgs.OpOrg.SerVerIP;
            strOpOrgId = opOrgs.OpOrg.OpOrgId;
            strOpCode = opOrgs.OpOrg.OpOrgCode;
        }

        public override int PreparedTask()
        {
            return 0;
        }

        public override void ExecuteTask()
        {
            string tag = "PostDataToST.ExecuteTask";
            // Uploads run only while a session id is held; an empty or null session skips the
            // whole pass, including the sleep.
            if (null != RenbeviaParams.Instance.SessionID && RenbeviaParams.Instance.SessionID.Length > 0)
            {
                // Holds the service thread for 15 seconds before each upload pass, which sets the
                // pace of uploads while logged in.
                Thread.Sleep(15000);
                if (!UpdateLocalTable)
                {
                    UpdateLocalTable = true;
                }

                //上传条码重量信息
                if (RenbeviaParams.Instance.ScanType == "receive")
                {
                    HandleSiteSendPackage();
                }
                if (RenbeviaParams.Instance.ScanType == "arrive")
                {
                    HandleArrivePackage();
                }
            }
        }

        /// <summary>
        /// 更新下一站配置表
        /// </summary>
        /// <param name="strSessionID"></param>
        private void updateNextStopTable(string strSessionID)
        {
            // Every failure here, including a short reply, bad JSON or a missing field, is
            // swallowed without logging, so the local table is simply left as it was.
            try
            {
                string strMtype = "0857";
                // The request is a six-character prefix followed by hand-built JSON; the values
                // are pasted in unescaped, so a quote in the session id or org codes would break
                // the JSON.
                string strFrame = "000186{\"sessionId\":\"" +
                    strSessionID +
                    "\",\"tid\":\"" + strOpOrgId + "\"," +
                    "\"trace\":\"" + "012345" + "\"," +
                    "\"mty\":\"" + strMtype + "\"," +
                    "\"opOrgCode\":\"" + strOpCode + "\"," +
                    "\"deviceType\":\"PDA\"," +
                    "\"opTerminal\":\"" + strOpOrgId + "\"," +
                    "\"downType\":\"NEXT_STOP\"," +
                    "\"version\":0}";

                //发送请求，获取json格式的返回信息
                string postRes = HttpUtil.Instance.SendPost(strServerAddr + strMethodUserInfo, strFrame);

                //移除正确码头部000186
                string userInfoJson = postRes.Substring(6);
                JObject jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(userInfoJson);

                if (null == jsonObject)
                {
                    Logger.LogError("获取用户基础信息出错:", "请检查网络状态");
                    return;
                }

                //返回成功时的处理
                JToken respCode = jsonObject["respCode"];
                if (null != respCode)
                {
                    string code = respCode.ToString();
                    // Any response code beginning with "000" counts as success; other codes leave
                    // the local table untouched.
                    if (code.StartsWith("000"))
                    {
                        //删除本地Us_userinfo表数据
                        TransactionDatabase.Instance.deleteUserInfo();
                        JToken resMessage = jsonObject["resMessage"];
                        JArray entireRecordArray = (JArray)jsonObject["downParam"];
                        int entireRecordNum = entireRecordArray.Count;
                        List<String> flagUuidList = new List<String>();
                        flagUuidList.Clear();

                        foreach (JToken record in entireRecordArray)
                        {
                            BeanUserInfo model = new BeanUserInfo();
                            // Each downloaded record must have id, key, value and status fields; a
                            // missing one throws and stops the refill.
                            model.userid = record["id"].ToString();
                            model.username = record["key"].ToString();
                            model.userpwd = record["value"].ToString();
                            model.status = record["status"].ToString();
                            model.clientprogramrole = RenbeviaParams.Instance.ClientProgramRole;
                            TransactionDatabase.Instance.RecordUserInfo(model);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 更新用户信息基础表
        /// </summary>
        /// <param name="strSessionID"></param>
        private void updateUserInfoTable(string strSessionID)
        {
            // Same flow as updateNextStopTable except for downType USER_INFO; all failures are
            // swallowed silently.
            try
            {
                string strMtype = "0857";
                string strFrame = "000186{\"sessionId\":\"" +
                    strSessionID +
                    "\",\"tid\":\"" + strOpOrgId + "\"," +
                    "\"trace\":\"" + "012345" + "\"," +
                    "\"mty\":\"" + strMtype + "\"," +
                    "\"opOrgCode\":\"" + strOpCode + "\"," +
                    "\"deviceType\":\"PDA\"," +
                    "\"opTerminal\":\"" + strOpOrgId + "\"," +
                    "\"downType\":\"USER_INFO\"," +
                    "\"version\":0}";

                //发送请求，获取json格式的返回信息
                string postRes = HttpUtil.Instance.SendPost(strServerAddr + strMethodUserInfo, strFrame);

                //移除正确码头部000186
                string userInfoJson = postRes.Substring(6);
                JObject jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(userInfoJson);

                if (null == jsonObject)
                {
                    Logger.LogError("获取用户基础信息出错:", "请检查网络状态");
                    return;
                }

                //返回成功时的处理
                JToken respCode = jsonObject["respCode"];
                if (null != respCode)
                {
                    string code = respCode.ToString();
                    if (code.StartsWith("000"))
                    {
                        //删除本地Us_userinfo表数据
                        TransactionDatabase.Instance.deleteUserInfo();
                        JToken resMessage = jsonObject["resMessage"];
                        JArray entireRecordArray = (JArray)jsonObject["downParam"];
                        int entireRecordNum = entireRecordArray.Count;
                        List<String> flagUuidList = new List<String>();
                        flagUuidList.Clear();

                        foreach (JToken record in entireRecordArray)
                        {
                            BeanUserInfo model = new BeanUserInfo();
                            model.userid = record["id"].ToString();
                            model.username = record["key"].ToString();
                            model.userpwd = record["value"].ToString();
                            model.status = record["status"].ToString();
                            model.clientprogramrole = RenbeviaParams.Instance.ClientProgramRole;
                            TransactionDatabase.Instance.RecordUserInfo(model);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 发货
        /// </summary>
        private void HandleSiteSendPackage()
        {
            // Dispatch upload: sends every pending local record in one request, then sorts the
            // batch by the server's error list.
            packageInfoList.Clear();
            packageInfoList = TransactionDatabase.Instance.GetUploadPackInfo(SubmitTime);
            if (packageInfoList.Count == 0)
            {
                return;
            }

            try
            {
                int total = 0;
                string myUUID = string.Empty;
                string strAccount = RenbeviaParams.Instance.LoginEmpCode;
                // The general date pattern depends on the machine's culture; slashes are then
                // replaced by dashes, so for example 3/5/2024 8:01:02 AM becomes 3-5-2024 8:01:02
                // AM.
                String opTime = DateTime.Now.ToString("G");
                string strSessionID = RenbeviaParams.Instance.SessionID;
                opTime = opTime.Replace("/", "-");
                string sendRecords = string.Empty;
                string strFrameHeaders = string.Empty;
                string strFrameTails = string.Empty;

                // The six-character prefix is fixed and does not change with the number of records
                // in the batch.
                strFrameHeaders = "000557"
                        + "{\"interfaceVersion\":\"1.0\","
                        + "\"opRecord\":[";
                List<String> flagUuidList = new List<String>();
                flagUuidList.Clear();
                foreach (BeanPacketInfo model in packageInfoList)
                {
                    flagUuidList.Add(model.guid);
                    // Each record is written with a leading comma, and the extra one before the
                    // first record is trimmed off after the loop.
                    sendRecords = sendRecords + ","
                            + "{\"auxOpCode\":\"NEW\","
                            + "\"backGateSealNo\":\"\","
                            + "\"clientProgramRole\":\"" + RenbeviaParams.Instance.ClientProgramRole.ToString() + "\","
                            + "\"containerNo\":\"\","
                            + "\"desAreaCode\":\"\","
                            + "\"deviceType\":\"PDA\","
                            + "\"effectiveType\":\"\","
                            + "\"empCode\":\"" + strAccount + "\","
                            + "\"expType\":\"10\","
                            + "\"goodsType\":\"1\","
                            + "\"issueImg\":\"110000\","
                            + "\"lastOrgCode\":\"\","
                            + "\"nextOrgCode\":\"" + model.nextStaCode + "\","
                            + "\"opCode\":\"210\","
                            + "\"opOrgCode\":\"" + strOpCode + "\","
                            + "\"opTerminal\":\"" + strOpOrgId + "\","
                            + "\"opTime\":\"" + opTime + "\","
                            + "\"opUserCode\":\"" + strAccount + "\","
                            + "\"pdaUuid\":\"" + model.guid + "\","
                            + "\"receiveMobilePhone\":\"\","
                            + "\"routeCode\":\"\","
                            + "\"sendMobilePhone\":\"\","
                            + "\"vehicleId\":\"\","
                            + "\"waybillNo\":\"" + model.barcode + "\","
                            + "\"weight\":\"" + model.weight + "\"}";
                    total++;
                }

                // "cnt" must equal the number of records sent; for example, three pending records
                // give "cnt":"3".
                strFrameTails = "],\"cnt\":\"" + total.ToString() + "\","
                                        + "\"deviceType\":\"PDA\","
                                        + "\"mty\":\"" + "0210" + "\","
                                        + "\"opOrgCode\":\"" + strOpCode + "\","
                                        + "\"opTerminal\":\"" + strOpOrgId + "\","
                                        + "\"org\":\"" + strOpCode + "\","
                                        + "\"sessionId\":\"" + strSessionID + "\","
                                        + "\"tid\":\"" + strOpOrgId + "\","
                                        + "\"trace\":\"" + "953076" + "\"}";

                // Trim also strips trailing commas, but records end in "}", so only the single
                // leading comma is removed.
                sendRecords = sendRecords.Trim(new char[] { ',' });
                string strFrame = strFrameHeaders + sendRecords + strFrameTails;

                //发送请求，获取json格式的返回信息
                string postRes = HttpUtil.Instance.SendPost(strServerAddr + strMethodName, strFrame);

                //移除正确码头部000186
                string submitJson = postRes.Substring(6);
                // This substring in the reply clears the logged-in flag, and it is checked before
                // the reply is parsed, so it applies even if parsing fails.
                if (submitJson.Contains("巴枪未登录"))
                {
                    RenbeviaParams.Instance.IsLogined = false;
                }
                JObject jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(submitJson);

                if (null == jsonObject)
                {
                    Logger.LogError("上传条码重量信息出错:", "请检查网络状态");
                    return;
                }
                // The raw reply is queued to the file log under the key "Debug" on every parsed
                // response.
                FileRecordInfo recordInfoDebug = new FileRecordInfo();
                recordInfoDebug.Key = "Debug";
                recordInfoDebug.Msg = DateTime.Now.ToString() + " " + submitJson;
                FileRecordTask.OfferFileRecord(recordInfoDebug);
                //返回成功时的处理
                JToken respCode = jsonObject["respCode"];
                if (null != respCode)
                {
                    string code = respCode.ToString();
                    if (code.StartsWith("000"))
                    {
                        JToken resMessage = jsonObject["resMessage"];
                        // errorRecord must be present on a "000" reply; if it is missing, Count
                        // throws and the catch only logs the error, so no flags change.
                        JArray entireRecordArray = (JArray)jsonObject["errorRecord"];

                        int entireRecordNum = entireRecordArray.Count;
                        //获得uuid返回值
                        List<string> respUuidList = new List<string>();
                        respUuidList.Clear();
                        foreach (JToken record in entireRecordArray)
                        {
                            respUuidList.Add(record["respPdaUuid"].ToString());
                        }
                        string strfalguids = string.Empty;
                        // Records not listed as errors count as accepted; their guids are joined
                        // as a quoted, comma-separated list, for example 'a','b'.
                        foreach (string str in flagUuidList)
                        {
                            if (!respUuidList.Contains(str))
                            {
                                strfalguids = strfalguids + "\'" + str + "\',";
                            }

                        }
                        strfalguids = strfalguids.Trim(new char[] { ',' });
                        // Accepted records go through deletePackFlag here, whereas the arrival
                        // path marks them with flag 1 instead.
                        TransactionDatabase.Instance.deletePackFlag(strfalguids);
                        strfalguids = string.Empty;
                        //上传错误表返回的数据
                        foreach (string uuid in respUuidList)
                        {
                            //将上传异常的处理掉
                            if (flagUuidList.Contains(uuid))
                            {
                                strfalguids = strfalguids + "\'" + uuid + "\',";
                            }

                        }
                        strfalguids = strfalguids.Trim(new char[] { ',' });
                        // Length over five keeps an empty list out of the update; one quoted guid
                        // such as 'abcd' is already six characters long.
                        if (strfalguids.Length > 5)
                        {
                            TransactionDatabase.Instance.updatePackFlag(strfalguids, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("HandleSiteSendPackage", "【HandleSiteReceivePackage】：  error : " + ex.Message);
            }
        }
        /// <summary>
        /// 到件
        /// </summary>
        private void HandleSiteReceivePackage()
        {
            // Arrival-of-parcel variant with opCode 120 and mty 0120; ExecuteTask does not call
            // it.
            packageInfoList.Clear();
            packageInfoList = TransactionDatabase.Instance.GetUploadPackInfo(SubmitTime);
            if (packageInfoList.Count == 0)
            {
                return;
            }

            try
            {
                int total = 0;
                string myUUID = string.Empty;
                string strAccount = RenbeviaParams.Instance.LoginEmpCode;
                String opTime = DateTime.Now.ToString("G");
                string strSessionID = RenbeviaParams.Instance.SessionID;
                opTime = opTime.Replace("/", "-");
                string sendRecords = string.Empty;
                string strFrameHeaders = string.Empty;
                string strFrameTails = string.Empty;

                strFrameHeaders = "000514"
                        + "{\"interfaceVersion\":\"1.0\","
                        + "\"opRecord\":[";
                List<String> flagUuidList = new List<String>();
                flagUuidList.Clear();
                foreach (BeanPacketInfo model in packageInfoList)
                {
                    flagUuidList.Add(model.guid);
                    sendRecords = sendRecords + ","
                            + "{\"auxOpCode\":\"NEW\","
                            + "\"backGateSealNo\":\"\","
                            + "\"clientProgramRole\":\"" + RenbeviaParams.Instance.ClientProgramRole.ToString() + "\","
                            + "\"containerNo\":\"\","
                            + "\"desAreaCode\":\"\","
                            + "\"deviceType\":\"PDA\","
                            + "\"effectiveType\":\"\","
                            + "\"empCode\":\"" + strAccount + "\","
                            + "\"expType\":\"10\","
                            + "\"goodsType\":\"1\","
                            + "\"issueImg\":\"110000\","
                            + "\"lastOrgCode\":\"\","
                            + "\"nextOrgCode\":\"\","
                            + "\"opCode\":\"120\","
                            + "\"opOrgCode\":\"" + strOpCode + "\","
                            + "\"opTerminal\":\"" + strOpOrgId + "\","
                            + "\"opTime\":\"" + opTime + "\","
                            + "\"opUserCode\":\"" + strAccount + "\","
                            + "\"pdaUuid\":\"" + model.guid + "\","
                            + "\"receiveMobilePhone\":\"\","
                            + "\"routeCode\":\"\","
                            + "\"sendMobilePhone\":\"\","
                            + "\"vehicleId\":\"\","
                            + "\"waybillNo\":\"" + model.barcode + "\","
                            + "\"weight\":\"" + model.weight + "\"}";
                    total++;
                }
                strFrameTails = "],\"cnt\":\"" + total.ToString() + "\","
                                        + "\"deviceType\":\"PDA\","
                                        + "\"mty\":\"" + "0120" + "\","
                                        + "\"opOrgCode\":\"" + strOpCode + "\","
                                        + "\"opTerminal\":\"" + strOpOrgId + "\","
                                        + "\"org\":\"" + strOpCode + "\","
                                        + "\"sessionId\":\"" + strSessionID + "\","
                                        + "\"tid\":\"" + strOpOrgId + "\","
                                        + "\"trace\":\"" + "953076" + "\"}";

                sendRecords = sendRecords.Trim(new char[] { ',' });
                string strFrame = strFrameHeaders + sendRecords + strFrameTails;

                //发送请求，获取json格式的返回信息
                string postRes = HttpUtil.Instance.SendPost(strServerAddr + strMethodName, strFrame);

                //移除正确码头部000186
                string submitJson = postRes.Substring(6);
                JObject jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(submitJson);

                if (null == jsonObject)
                {
                    Logger.LogError("上传条码重量信息出错:", "请检查网络状态");
                    return;
                }
                FileRecordInfo recordInfoDebug = new FileRecordInfo();
                recordInfoDebug.Key = "Debug";
                recordInfoDebug.Msg = DateTime.Now.ToString() + " " + submitJson;
                FileRecordTask.OfferFileRecord(recordInfoDebug);
                //返回成功时的处理
                JToken respCode = jsonObject["respCode"];
                if (null != respCode)
                {
                    string code = respCode.ToString();
                    if (code.StartsWith("000"))
                    {
                        JToken resMessage = jsonObject["resMessage"];
                        JArray entireRecordArray = (JArray)jsonObject["errorRecord"];

                        int entireRecordNum = entireRecordArray.Count;
                        //获得uuid返回
                        List<string> respUuidList = new List<string>();
                        respUuidList.Clear();
                        foreach (JToken record in entireRecordArray)
                        {
                            respUuidList.Add(record["respPdaUuid"].ToString());
                        }

                        //上传错误表返回的数据
                        string strfalguids = string.Empty;
                        foreach (string str in flagUuidList)
                        {
                            if (!respUuidList.Contains(str))
                            {
                                strfalguids = strfalguids + "\'" + str + "\',";
                            }

                        }
                        strfalguids = strfalguids.Trim(new char[] { ',' });
                        // Accepted records are passed to deletePackFlag, the same as in the
                        // dispatch path.
                        TransactionDatabase.Instance.deletePackFlag(strfalguids);
                        strfalguids = string.Empty;
                        foreach (string uuid in respUuidList)
                        {
                            //将上传异常的处理掉
                            if (flagUuidList.Contains(uuid))
                            {
                                strfalguids = strfalguids + "\'" + uuid + "\',";
                            }

                        }
                        strfalguids = strfalguids.Trim(new char[] { ',' });
                        if (strfalguids.Length > 5)
                        {
                            TransactionDatabase.Instance.updatePackFlag(strfalguids, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("HandleSiteReceivePackage", "【HandleSiteReceivePackage】：  error : " + ex.Message);
            }
        }

        /// <summary>
        /// 到站
        /// </summary>
        private void HandleArrivePackage()
        {
            // Arrival upload with opCode 520; it differs from dispatch in that accepted records
            // are marked with flag 1 instead of deleted.
            packageInfoList.Clear();
            packageInfoList = TransactionDatabase.Instance.GetUploadPackInfo(SubmitTime);
            if (packageInfoList.Count == 0)
            {
                return;
            }

            try
            {
                int total = 0;
                string myUUID = string.Empty;
                string strAccount = RenbeviaParams.Instance.LoginEmpCode;
                String opTime = DateTime.Now.ToString("G");
                string strSessionID = RenbeviaParams.Instance.SessionID;
                opTime = opTime.Replace("/", "-");
                string sendRecords = string.Empty;
                string strFrameHeaders = string.Empty;
                string strFrameTails = string.Empty;

                strFrameHeaders = "000482"
                        + "{\"interfaceVersion\":\"1.0\","
                        + "\"opRecord\":[";
                List<String> flagUuidList = new List<String>();
                flagUuidList.Clear();
                foreach (BeanPacketInfo model in packageInfoList)
                {
                    flagUuidList.Add(model.guid);
                    sendRecords = sendRecords + ","
                            + "{\"auxOpCode\":\"NEW\","
                            + "\"backGateSealNo\":\"\","
                            + "\"clientProgramRole\":\"" + RenbeviaParams.Instance.ClientProgramRole.ToString() + "\","
                            + "\"containerNo\":\"\","
                            + "\"desAreaCode\":\"\","
                            + "\"deviceType\":\"PDA\","
                            + "\"effectiveType\":\"\","
                            + "\"empCode\":\"" + strAccount + "\","
                            + "\"expType\":\"10\","
                            + "\"goodsType\":\"1\","
                            + "\"issueImg\":\"\","
                            + "\"lastOrgCode\":\"\","
                            + "\"nextOrgCode\":\"\","
                            + "\"opCode\":\"520\","
                            + "\"opOrgCode\":\"" + strOpCode + "\","
                            + "\"opTerminal\":\"" + strOpOrgId + "\","
                            + "\"opTime\":\"" + opTime + "\","
                            + "\"opUserCode\":\"" + strAccount + "\","
                            + "\"pdaUuid\":\"" + model.guid + "\","
                            + "\"receiveMobilePhone\":\"\","
                            + "\"routeCode\":\"\","
                            + "\"sendMobilePhone\":\"\","
                            + "\"vehicleId\":\"\","
                            + "\"waybillNo\":\"" + model.barcode + "\","
                            + "\"weight\":\"" + model.weight + "\"}";
                    total++;
                }

                strFrameTails = "],\"cnt\":\"" + total.ToString() + "\","
                                        + "\"deviceType\":\"PDA\","
                                        + "\"mty\":\"" + "0520" + "\","
                                        + "\"opOrgCode\":\"" + strOpCode + "\","
                                        + "\"opTerminal\":\"" + strOpOrgId + "\","
                                        + "\"org\":\"" + strOpCode + "\","
                                        + "\"sessionId\":\"" + strSessionID + "\","
                                        + "\"tid\":\"" + strOpOrgId + "\","
                                        + "\"trace\":\"" + "568870" + "\"}";

                sendRecords = sendRecords.Trim(new char[] { ',' });
                string strFrame = strFrameHeaders + sendRecords + strFrameTails;

                //发送请求，获取json格式的返回信息
                string postRes = HttpUtil.Instance.SendPost(strServerAddr + strMethodName, strFrame);

                //移除正确码头部000186
                string submitJson = postRes.Substring(6);
                JObject jsonObject = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(submitJson);

                if (null == jsonObject)
                {
                    Logger.LogError("上传条码重量信息出错:", "请检查网络状态");
                    return;
                }

                //返回成功时的处理
                JToken respCode = jsonObject["respCode"];
                if (null != respCode)
                {
                    string code = respCode.ToString();
                    if (code.StartsWith("000"))
                    {
                        JToken resMessage = jsonObject["resMessage"];
                        JArray entireRecordArray = (JArray)jsonObject["errorRecord"];

                        int entireRecordNum = entireRecordArray.Count;
                        //获得uuid返回
                        List<string> respUuidList = new List<string>();
                        respUuidList.Clear();
                        foreach (JToken record in entireRecordArray)
                        {
                            respUuidList.Add(record["respPdaUuid"].ToString());
                        }

                        //上传错误表返回的数据
                        string strfalguids = string.Empty;
                        foreach (string str in flagUuidList)
                        {
                            if (!respUuidList.Contains(str))
                            {
                                strfalguids = strfalguids + "\'" + str + "\',";
                            }

                        }
                        strfalguids = strfalguids.Trim(new char[] { ',' });
                        // This call runs even when the accepted list is empty, unlike the flag-2
                        // update, which is guarded by a length check.
                        TransactionDatabase.Instance.updatePackFlag(strfalguids, 1);
                        strfalguids = string.Empty;
                        foreach (string uuid in respUuidList)
                        {
                            //将上传异常的处理掉
                            if (flagUuidList.Contains(uuid))
                            {
                                strfalguids = strfalguids + "\'" + uuid + "\',";
                            }

                        }
                        strfalguids = strfalguids.Trim(new char[] { ',' });
                        // Skips the update when no guid from this batch came back as an error.
                        if (strfalguids.Length > 5)
                        {
                            TransactionDatabase.Instance.updatePackFlag(strfalguids, 2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("HandleReceivePackage", "【HandleReceivePackage】：  error : " + ex.Message);
            }
        }

        public override int CleanTask()
        {
            return 0;
        }

        public override void TaskExecutedWatch(Stopwatch watch)
        {
        }

        public override string GetTaskName()
        {
            return taskName;
        }

        public override void SetTaskName(string _taskName)
        {
            this.taskName = _taskName;
        }

        #region private methods

        #endregion

    }
}

/*
 * Uploads locally stored package scans to a remote server over HTTP POST and updates each record's
 * local flag from the server's reply. ExecuteTask runs only when a session id is present: it waits
 * 15 seconds, then runs either the send upload or the arrival upload according to the scan type.
 * Each upload reads pending records and builds one JSON batch by string concatenation behind a
 * six-character prefix. It posts the batch, drops six characters from the reply and splits the
 * sent ids into accepted and rejected sets. The server address and org codes come from the OpOrgs
 * config section, read in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using AlleRel.Database.Beans;
using AlleRel.Transaction.Impl;
using AlleRel.Common.Log;
using AlleRel.Common.Eargs;
using AlleRel.Common.Threads;
using AlleRel.FileInterface;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AlleRel.Common;
using AlleRel.Common.Config;
using System.Configuration;
using System.Windows.Forms;

namespace AlleRel.HttpClient
{
	/// <summary>
	/// Service task whose ExecuteTask does the work; PreparedTask and CleanTask return 0 and
	/// TaskExecutedWatch is empty.
	/// </summary>
	public class HttPostTask : ServiceTaskAdapter
	{
		/// <summary>
		/// GetTaskName returns taskName, which starts as this value; SetTaskName changes only the
		/// instance field while this constant stays fixed.
		/// </summary>
		public const string TASK_NAME = "PostDataTask";

		private HttpProClient myStation;
		/// <summary>
		/// Shared by the three upload methods; each one clears the previous list and replaces it
		/// with the records fetched for SubmitTime, so its contents reflect only the most recent
		/// upload.
		/// </summary>
		private List<BeanPacketInfo> packageInfoList = new List<BeanPacketInfo>();
		string taskName = TASK_NAME;

		/// <summary>
		/// Passed unchanged to GetUploadPackInfo by every upload; starts at 0.
		/// </summary>
		private int SubmitTime;
		private List<string> priorCommitUuidList = new List<string>();

		/// <summary>
		/// Filled from the OpOrgs section in the constructor; strOpCode goes into the opOrgCode and
		/// org fields, and strOpOrgId into opTerminal and tid.
		/// </summary>
		private string strServerAddr = string.Empty;
		private string strOpOrgId = string.Empty;
		private string strOpCode = string.Empty;

		/// <summary>
		/// Both method names are appended directly to strServerAddr, so the configured address must
		/// already end where the path begins, for example with a trailing slash.
		/// </summary>
		private string strMethodName = "message.action";
		private string strMethodUserInfo = "basicdown.action";
		bool UpdateLocalTable = false;

		public HttPostTask( HttpProClient _station )
		{
			myStation = _station;

			// The section must exist and have OpOrg set, because the cast result is dereferenced
			// at once; otherwise construction throws.
			var configSection = (ConfigSectionOpOrg)ConfigurationManager.GetSection( "OpOrgs" );
			strServerAddr = configSection.OpOrg.SerVerIP;
			strOpOrgId = configSection.OpOrg.OpOrgId;
			strOpCode = configSection.OpOrg.OpOrgCode;
		}

		#region IServiceTask 成员

		/// <summary>
		/// 任务前处理
		/// </summary>
		public override int PreparedTask()
		{
			return 0;
		}

		/// <summary>
		/// 从服务器下载基础信息并写入用户信息表
		/// </summary>
		private void updateNextStopTable( string strSessionID )
		{
			try
			{

				var configSection = (ConfigSectionOpOrg)ConfigurationManager.GetSection( "OpOrgs" );
				string opOrgID = configSection.OpOrg.OpOrgId;
				string opOrgCode = configSection.OpOrg.OpOrgCode;

				// The six-character prefix sits before the JSON body; the reply is handled the
				// same way by dropping its first six characters before parsing.
				string JsonMsg = "000186"
				   + "{\"sessionId\":\"" + strSessionID + "\",\"tid\":\"" + opOrgID
					+ "\",\"trace\":\"012345\",\"mty\":\"0857\",\"opOrgCode\":\"" + opOrgCode + "\",\"deviceType\":\"PDA\",\"opTerminal\":\"" + opOrgID + "\""
					+ ",\"downType\":\"" + "NEXT_STOP" + "\",\"version\":0}";

				// A reply shorter than six characters makes Substring throw; the empty catch
				// swallows that, as it does any parse or cast error.
				JObject jsonResponse = (JObject)JsonConvert.DeserializeObject( HttpUtil.Instance.SendPost( strServerAddr + strMethodUserInfo, JsonMsg ).Substring( 6 ) );

				if ( jsonResponse == null )
				{
					Logger.LogError( "获取用户基础信息出错:", "请检查网络状态" );
					return;
				}

				JToken respCode = jsonResponse["respCode"];
				// Only a respCode starting with 000 counts as success; the table is cleared first,
				// so an empty downParam leaves it empty and an exception partway through the loop
				// leaves it partly filled.
				if ( respCode != null && respCode.ToString().StartsWith( "000" ) )
				{
					TransactionDatabase.Instance.deleteUserInfo();
					JArray downParam = (JArray)jsonResponse["downParam"];
					foreach ( JToken userInfo in downParam )
					{
						BeanUserInfo beanUserInfo = new BeanUserInfo();
						beanUserInfo.userid = userInfo["id"].ToString();
						beanUserInfo.username = userInfo["key"].ToString();
						beanUserInfo.userpwd = userInfo["value"].ToString();
						beanUserInfo.status = userInfo["status"].ToString();
						beanUserInfo.clientprogramrole = RenbeviaParams.Instance.ClientProgramRole;

						TransactionDatabase.Instance.RecordUserInfo( beanUserInfo );
					}
				}
			}
			catch ( Exception )
			{

			}
		}

		/// <summary>
		/// 从服务器下载用户信息并写入用户信息表
		/// </summary>
		private void updateUserInfoTable( string strSessionID )
		{
			try
			{

				var configSection = (ConfigSectionOpOrg)ConfigurationManager.GetSection( "OpOrgs" );
				string opOrgID = configSection.OpOrg.OpOrgId;
				string opOrgCode = configSection.OpOrg.OpOrgCode;

				// Same request as updateNextStopTable except that downType is USER_INFO.
				string JsonMsg = "000186"
				   + "{\"sessionId\":\"" + strSessionID + "\",\"tid\":\"" + opOrgID
					+ "\",\"trace\":\"012345\",\"mty\":\"0857\",\"opOrgCode\":\"" + opOrgCode + "\",\"deviceType\":\"PDA\",\"opTerminal\":\"" + opOrgID + "\""
					+ ",\"downType\":\"" + "USER_INFO" + "\",\"version\":0}";

				JObject jsonResponse = (JObject)JsonConvert.DeserializeObject( HttpUtil.Instance.SendPost( strServerAddr + strMethodUserInfo, JsonMsg ).Substring( 6 ) );

				if ( jsonResponse == null )
				{
					Logger.LogError( "获取用户基础信息出错:", "请检查网络状态" );
					return;
				}

				JToken respCode = jsonResponse["respCode"];
				if ( respCode != null && respCode.ToString().StartsWith( "000" ) )
				{
					TransactionDatabase.Instance.deleteUserInfo();
					JArray downParam = (JArray)jsonResponse["downParam"];
					foreach ( JToken userInfo in downParam )
					{
						BeanUserInfo beanUserInfo = new BeanUserInfo();
						beanUserInfo.userid = userInfo["id"].ToString();
						beanUserInfo.username = userInfo["key"].ToString();
						beanUserInfo.userpwd = userInfo["value"].ToString();
						beanUserInfo.status = userInfo["status"].ToString();
						beanUserInfo.clientprogramrole = RenbeviaParams.Instance.ClientProgramRole;

						TransactionDatabase.Instance.RecordUserInfo( beanUserInfo );
					}
				}
			}
			catch ( Exception )
			{

			}
		}

		/// <summary>
		/// 配载网点发件
		/// </summary>
		private void HandleSiteSendPackage()
		{
			// Clear empties the old list object before the field is pointed at the freshly fetched
			// list.
			packageInfoList.Clear();
			packageInfoList = TransactionDatabase.Instance.GetUploadPackInfo( SubmitTime );

			// With nothing pending, no request is posted.
			if ( packageInfoList.Count == 0 )
			{
				return;
			}
			try
			{
				int nCount = 0;
				string opUserCode = RenbeviaParams.Instance.LoginEmpCode;

				// One timestamp is shared by every record in the batch; slashes in the culture's
				// general date/time pattern become dashes, and other separators are left as they
				// are.
				string datetime = DateTime.Now.ToString( "G" );
				string strSessionID = RenbeviaParams.Instance.SessionID;

				datetime = datetime.Replace( "/", "-" );
				string sendMsg = string.Empty;
				string sendMsgHead = string.Empty;
				string sendMsgTail = string.Empty;

				// Head, records and tail together form one JSON object: version and the opRecord
				// array, then cnt, message type 0210, org, terminal, session and trace.
				sendMsgHead = "000557" + "{\"interfaceVersion\":\"1.0\"," + "\"opRecord\":[";

				List<string> sentUuidList = new List<string>();
				sentUuidList.Clear();
				foreach ( BeanPacketInfo packageInfo in packageInfoList )
				{
					// Keeps the ids in send order so that the ids the reply rejects can be
					// subtracted from it later.
					sentUuidList.Add( packageInfo.guid );
					// Each record is prefixed with a comma, and the Trim after the loop removes
					// the leading one, e.g. ",{a},{b}" becomes "{a},{b}". Send records carry
					// opCode 210 and the package's nextStaCode.
					sendMsg += ","
						+ "{\"auxOpCode\":\"NEW\",\"backGateSealNo\":\"\",\"clientProgramRole\":\"" + RenbeviaParams.Instance.ClientProgramRole.ToString() + "\",\"containerNo\":\"\",\"desAreaCode\":\"\"," + "\"deviceType\":\"PDA\",\"effectiveType\":\"\",\"empCode\":\"" + opUserCode + "\"," + "\"expType\":\"10\",\"goodsType\":\"1\",\"issueImg\":\"110000\",\"lastOrgCode\":\"\"," + "\"nextOrgCode\":\"" + packageInfo.nextStaCode + "\",\"opCode\":\"210\",\"opOrgCode\":\"" + strOpCode + "\"," + "\"opTerminal\":\"" + strOpOrgId + "\",\"opTime\":\"" + datetime + "\",\"opUserCode\":\"" + opUserCode + "\"," + "\"pdaUuid\":\"" + packageInfo.guid + "\",\"receiveMobilePhone\":\"\",\"routeCode\":\"\"," + "\"sendMobilePhone\":\"\",\"vehicleId\":\"\",\"waybillNo\":\"" + packageInfo.barcode + "\"," + "\"weight\":\"" + packageInfo.weight + "\"}";
					nCount++;
				}

				// cnt is the number of records appended, which equals packageInfoList.Count.
				sendMsgTail = "],\"cnt\":\"" + nCount.ToString() + "\",\"deviceType\":\"PDA\",\"mty\":\"0210\",\"opOrgCode\":\"" + strOpCode + "\"" + ",\"opTerminal\":\"" + strOpOrgId + "\",\"org\":\"" + strOpCode + "\",\"sessionId\":\"" + strSessionID + "\"" + ",\"tid\":\"" + strOpOrgId + "\",\"trace\":\"953076\"}";

				sendMsg = sendMsg.Trim( ',' );
				sendMsg = sendMsgHead + sendMsg + sendMsgTail;
				// The reply's first six characters are removed before parsing, mirroring the
				// request prefix; a shorter reply makes Substring throw into the catch.
				string recvJson = HttpUtil.Instance.SendPost( strServerAddr + strMethodName, sendMsg ).Substring( 6 );
				// Only this upload checks for the not-logged-in text and clears IsLogined; the
				// reply is still parsed afterwards.
				if ( recvJson.Contains( "巴枪未登录" ) )
				{
					RenbeviaParams.Instance.IsLogined = false;
				}

				JObject JsonPackageResponse = (JObject)JsonConvert.DeserializeObject( recvJson );
				if ( JsonPackageResponse == null )
				{
					Logger.LogError( "上传条码重量信息出错:", "请检查网络状态" );
					return;
				}
				// The raw reply is queued to the file recorder under the Debug key before respCode
				// is checked, so unsuccessful replies are recorded too.
				FileRecordTask.OfferFileRecord( new FileRecordInfo() { Key = "Debug", Msg = DateTime.Now.ToString() + " " + recvJson }
				);

				JToken respCode = JsonPackageResponse["respCode"];
				// Any other respCode leaves every local flag unchanged.
				if ( respCode != null && respCode.ToString().StartsWith( "000" ) )
				{
					// If errorRecord is absent, the cast gives null and the loop throws, so the
					// catch logs it and no flags change.
					JArray errorRecord = (JArray)JsonPackageResponse["errorRecord"];
					List<string> errorUuidList = new List<string>();
					errorUuidList.Clear();
					foreach ( JToken record in errorRecord )
					{
						errorUuidList.Add( record["respPdaUuid"].ToString() );
					}
					string uuids = string.Empty;
					foreach ( string uuid in sentUuidList )
					{
						if ( !errorUuidList.Contains( uuid ) )
						{
							// Ids become a quoted, comma-separated list with embedded quotes
							// doubled, e.g. a'b and c give 'a''b','c' once the trailing comma is
							// trimmed.
							uuids += "'" + uuid.Replace( "'", "''" ) + "',";
						}
					}
					uuids = uuids.Trim( ',' );
					// Accepted ids, meaning those sent but not reported in errorRecord, go to
					// deletePackFlag; the rejected ids then get flag 2.
					TransactionDatabase.Instance.deletePackFlag( uuids );

					uuids = string.Empty;
					foreach ( string uuid in errorUuidList )
					{
						uuids += "'" + uuid.Replace( "'", "''" ) + "',";
					}
					uuids = uuids.Trim( ',' );
					// An empty error list leaves uuids empty, which this length check filters out
					// before updatePackFlag is called.
					if ( uuids.Length > 5 )
					{
						TransactionDatabase.Instance.updatePackFlag( uuids, 2 );
					}

				}

			}
			catch ( Exception ex )
			{
				Logger.LogError( "HandleSiteSendPackage", "【HandleSiteReceivePackage】：  error : " + ex.Message );
				return;
			}

		}

		/// <summary>
		/// 配载网点收件
		/// </summary>
		private void HandleSiteReceivePackage()
		{
			packageInfoList.Clear();
			packageInfoList = TransactionDatabase.Instance.GetUploadPackInfo( SubmitTime );

			if ( packageInfoList.Count == 0 )
			{
				return;
			}
			try
			{
				int nCount = 0;
				string opUserCode = RenbeviaParams.Instance.LoginEmpCode;

				string datetime = DateTime.Now.ToString( "G" );
				string strSessionID = RenbeviaParams.Instance.SessionID;

				datetime = datetime.Replace( "/", "-" );
				string sendMsg = string.Empty;
				string sendMsgHead = string.Empty;
				string sendMsgTail = string.Empty;

				// Same flow as HandleSiteSendPackage but with opCode 120, message type 0120, an
				// empty nextOrgCode and no not-logged-in check.
				sendMsgHead = "000514" + "{\"interfaceVersion\":\"1.0\"," + "\"opRecord\":[";

				List<string> sentUuidList = new List<string>();
				sentUuidList.Clear();
				foreach ( BeanPacketInfo packageInfo in packageInfoList )
				{
					sentUuidList.Add( packageInfo.guid );
					sendMsg += ","
						+ "{\"auxOpCode\":\"NEW\",\"backGateSealNo\":\"\",\"clientProgramRole\":\"" + RenbeviaParams.Instance.ClientProgramRole.ToString() + "\",\"containerNo\":\"\",\"desAreaCode\":\"\"," + "\"deviceType\":\"PDA\",\"effectiveType\":\"\",\"empCode\":\"" + opUserCode + "\"," + "\"expType\":\"10\",\"goodsType\":\"1\",\"issueImg\":\"110000\",\"lastOrgCode\":\"\"," + "\"nextOrgCode\":\"\",\"opCode\":\"120\",\"opOrgCode\":\"" + strOpCode + "\"," + "\"opTerminal\":\"" + strOpOrgId + "\",\"opTime\":\"" + datetime + "\",\"opUserCode\":\"" + opUserCode + "\"," + "\"pdaUuid\":\"" + packageInfo.guid + "\",\"receiveMobilePhone\":\"\",\"routeCode\":\"\"," + "\"sendMobilePhone\":\"\",\"vehicleId\":\"\",\"waybillNo\":\"" + packageInfo.barcode + "\"," + "\"weight\":\"" + packageInfo.weight + "\"}";
					nCount++;
				}

				sendMsgTail = "],\"cnt\":\"" + nCount.ToString() + "\",\"deviceType\":\"PDA\",\"mty\":\"0120\",\"opOrgCode\":\"" + strOpCode + "\"" + ",\"opTerminal\":\"" + strOpOrgId + "\",\"org\":\"" + strOpCode + "\",\"sessionId\":\"" + strSessionID + "\"" + ",\"tid\":\"" + strOpOrgId + "\",\"trace\":\"953076\"}";

				sendMsg = sendMsg.Trim( ',' );
				sendMsg = sendMsgHead + sendMsg + sendMsgTail;
				string recvJson = HttpUtil.Instance.SendPost( strServerAddr + strMethodName, sendMsg ).Substring( 6 );

				JObject JsonPackageResponse = (JObject)JsonConvert.DeserializeObject( recvJson );
				if ( JsonPackageResponse == null )
				{
					Logger.LogError( "上传条码重量信息出错:", "请检查网络状态" );
					return;
				}
				FileRecordTask.OfferFileRecord( new FileRecordInfo() { Key = "Debug", Msg = DateTime.Now.ToString() + " " + recvJson }
				);

				JToken respCode = JsonPackageResponse["respCode"];
				if ( respCode != null && respCode.ToString().StartsWith( "000" ) )
				{
					JArray errorRecord = (JArray)JsonPackageResponse["errorRecord"];
					List<string> errorUuidList = new List<string>();
					errorUuidList.Clear();
					foreach (JToken record in errorRecord)
					{
						errorUuidList.Add( record["respPdaUuid"].ToString() );
					}
					string uuids = string.Empty;
					foreach ( string uuid in sentUuidList )
					{
						if ( !errorUuidList.Contains( uuid ) )
						{
							uuids += "'" + uuid.Replace( "'", "''" ) + "',";
						}
					}
					uuids = uuids.Trim( ',' );
					// As in the send upload, accepted ids are passed to deletePackFlag and
					// rejected ids get flag 2.
					TransactionDatabase.Instance.deletePackFlag( uuids );

					uuids = string.Empty;
					foreach ( string uuid in errorUuidList )
					{
						uuids += "'" + uuid.Replace( "'", "''" ) + "',";
					}
					uuids = uuids.Trim( ',' );
					if ( uuids.Length > 5 )
					{
						TransactionDatabase.Instance.updatePackFlag( uuids, 2 );					
					}


				}

			}
			catch ( Exception ex )
			{
				Logger.LogError( "HandleSiteReceivePackage", "【HandleSiteReceivePackage】：  error : " + ex.Message );
				return;
			}		

		}

		/// <summary>
		/// 到件上传
		/// </summary>
		private void HandleArrivePackage()
		{
			packageInfoList.Clear();
			packageInfoList = TransactionDatabase.Instance.GetUploadPackInfo( SubmitTime );

			if ( packageInfoList.Count == 0 )
			{
				return;
			}
			try
			{
				int nCount = 0;
				string opUserCode = RenbeviaParams.Instance.LoginEmpCode;

				string datetime = DateTime.Now.ToString( "G" );
				string strSessionID = RenbeviaParams.Instance.SessionID;

				datetime = datetime.Replace( "/", "-" );
				string sendMsg = string.Empty;
				string sendMsgHead = string.Empty;
				string sendMsgTail = string.Empty;

				// Arrival upload uses opCode 520, message type 0520 and an empty issueImg and
				// nextOrgCode; unlike the other uploads, its reply is not queued to the file
				// recorder.
				sendMsgHead = "000482" + "{\"interfaceVersion\":\"1.0\"," + "\"opRecord\":[";

				List<string> sentUuidList = new List<string>();
				sentUuidList.Clear();
				foreach ( BeanPacketInfo packageInfo in packageInfoList )
				{
					sentUuidList.Add( packageInfo.guid );
					sendMsg += ","
						+ "{\"auxOpCode\":\"NEW\",\"backGateSealNo\":\"\",\"clientProgramRole\":\"" + RenbeviaParams.Instance.ClientProgramRole.ToString() + "\",\"containerNo\":\"\",\"desAreaCode\":\"\"," + "\"deviceType\":\"PDA\",\"effectiveType\":\"\",\"empCode\":\"" + opUserCode + "\"," + "\"expType\":\"10\",\"goodsType\":\"1\",\"issueImg\":\"\",\"lastOrgCode\":\"\"," + "\"nextOrgCode\":\"\",\"opCode\":\"520\",\"opOrgCode\":\"" + strOpCode + "\"," + "\"opTerminal\":\"" + strOpOrgId + "\",\"opTime\":\"" + datetime + "\",\"opUserCode\":\"" + opUserCode + "\"," + "\"pdaUuid\":\"" + packageInfo.guid + "\",\"receiveMobilePhone\":\"\",\"routeCode\":\"\"," + "\"sendMobilePhone\":\"\",\"vehicleId\":\"\",\"waybillNo\":\"" + packageInfo.barcode + "\"," + "\"weight\":\"" + packageInfo.weight + "\"}";
					nCount++;
				}

				sendMsgTail = "],\"cnt\":\"" + nCount.ToString() + "\",\"deviceType\":\"PDA\",\"mty\":\"0520\",\"opOrgCode\":\"" + strOpCode + "\"" + ",\"opTerminal\":\"" + strOpOrgId + "\",\"org\":\"" + strOpCode + "\",\"sessionId\":\"" + strSessionID + "\"" + ",\"tid\":\"" + strOpOrgId + "\",\"trace\":\"568870\"}";

				sendMsg = sendMsg.Trim( ',' );
				sendMsg = sendMsgHead + sendMsg + sendMsgTail;
				string recvJson = HttpUtil.Instance.SendPost( strServerAddr + strMethodName, sendMsg ).Substring( 6 );

				JObject JsonPackageResponse = (JObject)JsonConvert.DeserializeObject( recvJson );
				if ( JsonPackageResponse == null )
				{
					Logger.LogError( "上传条码重量信息出错:", "请检查网络状态" );
					return;
				}

				JToken respCode = JsonPackageResponse["respCode"];
				if ( respCode != null && respCode.ToString().StartsWith( "000" ) )
				{
					JArray errorRecord = (JArray)JsonPackageResponse["errorRecord"];
					List<string> errorUuidList = new List<string>();
					errorUuidList.Clear();
					foreach ( JToken record in errorRecord )
					{
						errorUuidList.Add( record["respPdaUuid"].ToString() );
					}
					string uuids = string.Empty;
					foreach ( string uuid in sentUuidList )
					{
						if ( !errorUuidList.Contains( uuid ) )
						{
							uuids += "'" + uuid.Replace( "'", "''" ) + "',";
						}
					}
					uuids = uuids.Trim( ',' );
					// Accepted arrivals are marked with flag 1 through updatePackFlag instead of
					// going to deletePackFlag; rejected ones still get flag 2.
					TransactionDatabase.Instance.updatePackFlag( uuids, 1 );

					uuids = string.Empty;
					foreach ( string uuid in errorUuidList )
					{
						uuids += "'" + uuid.Replace( "'", "''" ) + "',";
					}
					uuids = uuids.Trim( ',' );
					if ( uuids.Length > 5 )
					{
						TransactionDatabase.Instance.updatePackFlag( uuids, 2 );
					}


				}

			}
			catch ( Exception ex )
			{
				Logger.LogError( "HandleReceivePackage", "【HandleReceivePackage】：  error : " + ex.Message );
				return;
			}

		}

		/// <summary>
		/// 常规执行任务。
		/// </summary>
		public override void ExecuteTask()
		{
			// The whole cycle is skipped while there is no session id, so nothing is uploaded
			// until one is set.
			if ( ( RenbeviaParams.Instance.SessionID != null ) && ( RenbeviaParams.Instance.SessionID.Length > 0 ) )
			{ 
				// This sleep blocks the calling thread for 15 seconds on every cycle that has a
				// session, before any upload starts.
				System.Threading.Thread.Sleep( 15000 );

				if ( !UpdateLocalTable )
				{
					UpdateLocalTable = true;
				}

				// Scan type "receive" runs the 210 send upload and "arrive" runs the 520 arrival
				// upload; any other value uploads nothing.
				if ( RenbeviaParams.Instance.ScanType == "receive" )
				{
					HandleSiteSendPackage();
				}

				if ( RenbeviaParams.Instance.ScanType == "arrive" )
				{
					HandleArrivePackage();
				}
			}

		}

		/// <summary>
		/// 任务清理工作
		/// </summary>
		public override int CleanTask()
		{
			return 0;
		}
		/// <summary>
		/// 任务执行计时
		/// </summary>
		/// <param name="watch"></param>
		public override void TaskExecutedWatch( Stopwatch watch )
		{
		}

		public override string GetTaskName()
		{
			return taskName;
		}

		public override void SetTaskName( string _taskName )
		{
			taskName = _taskName;
		}
		#endregion
	}
}

/*
 * Runs the operator login window and also listens for upload status. The Login button or the
 * Return key sends the typed employee code and password through PacketInfo. The reply comes back
 * later as an "AckLogin" message on MessageProClient's event. A successful reply copies the
 * server's settings (FTP location and credentials, mode, weight limits) into the RenbeviaParams
 * singleton, builds the shared FTP helper from the FTP URL, marks the session logged in and closes
 * the dialog with DialogResult true. The same handler answers "BusyStatus" messages by starting or
 * holding back FtpUploadProcess uploads, while separate helpers post signed form requests to the
 * unified-login HTTP endpoint and marshal control updates onto the UI thread.
 */
using AlleRel.Bussiness;
using AlleRel.Common;
using AlleRel.Common.Log;
using AlleRel.FileUpload;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using AlleRel.Transaction.Impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlleRel.Views.Dialog
{
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// Trimmed user name read from tbUserName by LoginSto and loginLocal.
        /// </summary>
        private string userName = string.Empty;
        /// <summary>
        /// Plain password taken from the password box; loginLocal replaces it with its MD5 hex
        /// string before checking the local database.
        /// </summary>
        private string userPwd = string.Empty;
        private string strModel = "";
        private DateTime dtLastLoginClick = DateTime.Now.AddSeconds(-100);//上次登录点击时间
        /// <summary>
        /// Maps employee name to employee code. unifyLoginByID fills it only with codes starting
        /// with "LW", and UpdateLabelVisibility copies its keys into cbUserName.
        /// </summary>
        private Hashtable htUser = new Hashtable();
        //增加身份证验证方式
        private bool isSelectID = false;

        /// <summary>
        /// Subscribes to server messages before the dialog is shown, so an AckLogin reply can reach
        /// processAckLogin. It also prepares the delegate that CloseLoginFrm uses to re-invoke
        /// itself on the UI thread.
        /// </summary>
        public LoginDialog()
        {
            this.InitializeComponent();
            MessageProClient.Instance.OnMessageEvent += new EventHandler<EargsMessageReceives>(this.OnServerMessage);
            this.delCloseFrm = new LoginDialog.DelCloseFrm(this.CloseLoginFrm);
        }

        private DelCloseFrm delCloseFrm;

        /// <summary>
        /// Server messages can arrive on a non-UI thread, so off that thread this re-enters itself
        /// through the Dispatcher, and Invoke waits until it finishes. On the UI thread, setting
        /// DialogResult to true ends ShowDialog and reports success to the caller; WPF only allows
        /// this on a window opened with ShowDialog.
        /// </summary>
        private void CloseLoginFrm()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(this.delCloseFrm);
            }
            else
            {
                this.DialogResult = true;
                this.Hide();
            }
        }

        private void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            this.LoginSto();
        }

        /// <summary>
        /// Every pushed server message passes through here, and the JSON's ServiceName picks the
        /// handler; other services are ignored. Malformed JSON, a non-object payload or a missing
        /// ServiceName throws and is swallowed, so a bad message neither stops the receiver nor
        /// reaches the user.
        /// </summary>
        private void OnServerMessage(object sender, EargsMessageReceives e)
        {
            try
            {
                string Message = e.Message;
                JObject jObject = (JObject)JsonConvert.DeserializeObject(Message);
                switch (jObject["ServiceName"].ToString())
                {
                    case "AckLogin":
                        this.processAckLogin(Message);
                        // The raw AckLogin text is logged after processAckLogin has applied it.
                        PacketInfo.Instance.WriteLog("Debug", Message);
                        break;
                    case "BusyStatus":
                        this.BusyStatus(jObject["Result"].ToString());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reacts to the server's busy flag for picture uploads. When the upload request came from
        /// a button click, the user is asked once whether to shut down the PC after uploading, and
        /// the click flag is cleared so later status messages do not ask again. Any result other
        /// than "busy" clears SYSTEM_BUSY_STATUS and starts DoFileUpload; "busy" only sets the
        /// flag.
        /// </summary>
        private void BusyStatus(string msg)
        {
            if (FtpUploadProcess.Instance.UploadQueryFromButtonClick)
            {
                FtpUploadProcess.Instance.UploadQueryFromButtonClick = false;
                if (MessageBoxResult.Yes == MessageBox.Show("是否在上传完毕后关闭当前计算机？", "图片上传", MessageBoxButton.YesNo))
                    FtpUploadProcess.Instance.SHUTDOWN_PC = true;
                else
                    FtpUploadProcess.Instance.SHUTDOWN_PC = false;
            }
            if (msg != "busy")
            {
                FtpUploadProcess.Instance.SYSTEM_BUSY_STATUS = false;
                // Invoke runs DoFileUpload synchronously on the application's UI thread, so this
                // handler does not return until the call has finished.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    FtpUploadProcess.Instance.DoFileUpload();
                });
                return;
            }
            FtpUploadProcess.Instance.SYSTEM_BUSY_STATUS = true;
        }

        /// <summary>
        /// A Result that does not contain "success" only shows a failure message and leaves the
        /// dialog open. On success, each optional field is copied into RenbeviaParams only when
        /// present, so absent keys keep their earlier values. A conversion failure, such as
        /// "standWeight":"abc", lands in the catch and shows the exception text; fields assigned
        /// before the failing one stay set and the dialog stays open.
        /// </summary>
        private void processAckLogin(string strMsg)
        {
            try
            {
                JObject jObject = (JObject)JsonConvert.DeserializeObject(strMsg);
                if (!jObject["Result"].ToString().Contains("success"))
                {
                    MessageBox.Show("登录失败");
                }
                else
                {
                    JToken isUseVC = jObject["isUseVC"];
                    if (isUseVC != null)
                        RenbeviaParams.Instance.IsUseVC = Convert.ToInt32(isUseVC.ToString());
                    JToken ftpUrl = jObject["ftpUrl"];
                    if (ftpUrl != null)
                        RenbeviaParams.Instance.FtpPath = ftpUrl.ToString();
                    JToken ftpUser = jObject["ftpUser"];
                    if (ftpUser != null)
                        RenbeviaParams.Instance.FtpUser = ftpUser.ToString();
                    JToken ftpPwd = jObject["ftpPwd"];
                    if (ftpPwd != null)
                        RenbeviaParams.Instance.FtpPwd = ftpPwd.ToString();
                    JToken currentModel = jObject["currentModel"];
                    if (currentModel != null)
                        RenbeviaParams.Instance.currentMode = currentModel.ToString();
                    JToken stoPattern = jObject["stoPattern"];
                    if (stoPattern != null)
                        RenbeviaParams.Instance.stoPattern = stoPattern.ToString();
                    JToken standWayBill = jObject["standWayBill"];
                    if (standWayBill != null)
                        RenbeviaParams.Instance.stoStandWayBill = standWayBill.ToString();
                    JToken standWeight = jObject["standWeight"];
                    if (standWeight != null)
                        RenbeviaParams.Instance.stoStandWeight = (float)Convert.ToDouble(standWeight.ToString());
                    JToken standDiff = jObject["standDiff"];
                    if (standDiff != null)
                        RenbeviaParams.Instance.stoStandDiff = (float)Convert.ToDouble(standDiff.ToString());
                    JToken isDepWeightCare = jObject["isDepWeightCare"];
                    if (isDepWeightCare != null)
                        RenbeviaParams.Instance.IsDepWeightCare = Convert.ToBoolean(isDepWeightCare);
                    JToken isArrivalWeightCare = jObject["isArrivalWeightCare"];
                    if (isArrivalWeightCare != null)
                        RenbeviaParams.Instance.IsArrivalWeightCare = Convert.ToBoolean(isArrivalWeightCare);
                    JToken depWeightLimit = jObject["depWeightLimit"];
                    if (depWeightLimit != null)
                        RenbeviaParams.Instance.DepOverWeight = Convert.ToDouble(depWeightLimit);
                    JToken arrivalWeightLimit = jObject["arrivalWeightLimit"];
                    if (arrivalWeightLimit != null)
                        RenbeviaParams.Instance.ArrivalOverWeight = Convert.ToDouble(arrivalWeightLimit);
                    JToken randomWeight = jObject["randomWeight"];
                    if (randomWeight != null)
                        RenbeviaParams.Instance.randomWeight = Convert.ToDouble(randomWeight);
                    // initFtp runs before isLoginedIn is set, so by the time the session counts as
                    // logged in the FTP helper exists or its failure has been logged.
                    this.initFtp();
                    RenbeviaParams.Instance.isLoginedIn = true;
                    JToken weight = jObject["weight"];
                    if (weight != null)
                        RenbeviaParams.Instance.IsWeight = Convert.ToInt32(weight);

                    // Closing the dialog is the last step, so a caller waiting on ShowDialog sees
                    // RenbeviaParams already filled in.
                    this.CloseLoginFrm();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("【登录失败】：" + ex.Message);
            }
        }

        private void initFtp()
        {
            try
            {
                PacketInfo.Instance.WriteLog("Debug", "initFtp");
                if (PacketInfo.Instance.ftpFluentHelper != null)
                    return;
                PacketInfo.Instance.WriteLog("Debug", "initFtp null");
                string ftpPath = RenbeviaParams.Instance.FtpPath;
                int port = 21;
                // Reset before parsing so that a URL without a path leaves FtpRemoteDir empty.
                RenbeviaParams.Instance.FtpRemoteDir = "";
                string address = ftpPath;
                // Any address containing "ftp" is treated as having a scheme, and everything
                // before the two characters after the first '/' is dropped.
                if (address.Contains("ftp"))
                    address = address.Substring(address.IndexOf("/") + 2);
                if (address.Contains(":") && address.IndexOf(":") > 0)
                {
                    string portText = address.Substring(address.IndexOf(":") + 1);
                    if (portText.Contains("/"))
                        portText = portText.Substring(0, portText.IndexOf("/"));
                    port = Convert.ToInt32(portText);
                }
                // A slash counts as a directory only when it is not among the last two characters.
                // "host/" and "host/a" leave FtpRemoteDir empty, while "host/ab" gives "/ab".
                if (address.Contains("/") && address.IndexOf("/") < address.Length - 2)
                {
                    string remoteDir = address.Substring(address.IndexOf("/"));
                    RenbeviaParams.Instance.FtpRemoteDir = remoteDir;
                }
                if (RenbeviaParams.Instance.FtpRemoteDir.Length > 0)
                    address = address.Replace(RenbeviaParams.Instance.FtpRemoteDir, "");
                if (address.Contains(":"))
                    address = address.Substring(0, address.IndexOf(":"));
                // Strips any slash still left, so "host/" becomes "host".
                string host = address.Replace("/", "");
                RenbeviaParams.Instance.FtpHost = host;
                PacketInfo.Instance.WriteLog("Debug", host + " port=" + port + " FtpUser=" + RenbeviaParams.Instance.FtpUser);
                PacketInfo.Instance.ftpFluentHelper = new FtpFluentHelper(host, port, RenbeviaParams.Instance.FtpUser, RenbeviaParams.Instance.FtpPwd);
            }
            catch (Exception ex)
            {
                PacketInfo.Instance.WriteLog("Debug", ex.ToString());
            }
        }

        /// <summary>
        /// cbuser下拉框,重新加载
        /// </summary>
        private void UpdateLabelVisibility(Control lbl)
        {
            // Makes the control visible, re-invoking itself through the dispatcher when called off
            // the UI thread. For cbUserName it also appends every key of htUser to the items.
            // Existing items are not cleared first, so a repeated call lists the names again.
            if (lbl == null) return;
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(delUpdateLabelVisibility, lbl);
            }
            else
            {
                lbl.Visibility = Visibility.Visible;
                if (lbl.Name == "cbUserName")
                {
                    this.cbUserName = lbl as ComboBox;
                    foreach (String empName in htUser.Keys)
                    {
                        this.cbUserName.Items.Add(empName);
                    }
                }


            }
        }

        //更新user下拉框
        private void updateCbUser()
        {
            // Shows the user label and name dropdown only once htUser holds at least one account.
            // Any exception is swallowed.
            try
            {
                if (htUser.Count > 0)
                {
                    UpdateLabelVisibility(this.lbUser);
                    UpdateLabelVisibility(this.cbUserName);

                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Posts a WIRESSAPP_UNIFY_LOGIN request with the trimmed code and password, device type
        /// "GJT", and a device code of deviceCode-layer-PlatID (for example "D1-2-3"). postDataLink
        /// returns the raw body only on success. A result containing "data" is parsed for the user
        /// id and real name and returns true; anything else is error text that is shown to the
        /// user, and the method returns false.
        /// </summary>
        private bool unifyLogin(string userCode, string pwd, string type)
        {
            bool loggedIn = false;
            string strContent = "{ \"employeeCode\":\"" + userCode.Trim() + "\", \"deviceType\":\"GJT\", \"pdaPassword\":\"" + pwd.Trim() + "\", \"loginType\":\"0\", \"deviceCode\":\"" + RenbeviaParams.Instance.deviceCode + "-" +
                RenbeviaParams.Instance.layer.ToString() + "-" + RenbeviaParams.Instance.PlatID.ToString() + "\", \"deviceName\":\"" + RenbeviaParams.Instance.deviceCode + "\", \"empType\":\"" + type + "\"}";

            string response = postDataLink(strContent, "WIRESSAPP_UNIFY_LOGIN");


            if (response.Contains("data"))
            {
                JObject jo = (JObject)JsonConvert.DeserializeObject(response);
                JObject data = (JObject)jo["data"];
                RenbeviaParams.Instance.LoginID = data["id"].ToString();
                RenbeviaParams.Instance.RealName = data["realName"].ToString();
                loggedIn = true;

            }
            else
            {
                MessageBox.Show(response);
            }
            return loggedIn;
        }

        //通过ID号登录
        private bool unifyLoginByID(string userCode, string pwd)
        {


            // Looks up employees by ID card number; pwd is not sent. On a response with data it
            // enables the login button and stores every returned account whose code starts with
            // "LW", keyed by employee name, so a repeated name keeps the last code. It returns
            // true only when at least one such account was found, and an empty list shows a
            // not-found message.
            bool loggedIn = false;
            string strContent = "{ \"idCard\":\"" + userCode.Trim()+ "\"}";

            string response = postDataLink(strContent, "WIRESSAPP_QUERY_EMPINFO_BY_IDCARD");


            if (response.Contains("data"))
            {
                UpdateBtnEnable(this.btnLogin);

                JObject jo = (JObject)JsonConvert.DeserializeObject(response);
                // Here "data" is an array of accounts, unlike the single object read by
                // unifyLogin.
                JArray jaData = (JArray)jo["data"];
                if (jaData.Count==0)
                {
                    MessageBox.Show("找不到对应的账号");
                    return false;
                }
                //处理对应的账号
                for (int i = 0; i < jaData.Count; i++)
                {
                    JObject jd = (JObject)jaData[i];
                    JToken jt = jd["code"];
                    JToken empName = jd["empName"];
                    if (jt != null && jt.ToString().StartsWith("LW"))
                    {
                        htUser[empName.ToString()] =  jt.ToString();
                        loggedIn = true;
                    }
                }



            }
            else
            {
                MessageBox.Show(response);
            }
            return loggedIn;
        }
        /// <summary>
        /// Sends a form-encoded POST to linkLoginUrl with the content, a data_digest computed by
        /// Md5AndBase64 over the content followed by the secret key, the api name, and the from/to
        /// app keys and codes. The result is the raw body when "success" reads true. When success
        /// is present but not true, it is errorMsg or a generic failure word. It is empty when the
        /// body has no success field, and "ex:" plus the exception text on any exception, such as
        /// an empty or non-JSON body. Callers tell success apart by looking for "data" in the
        /// result.
        /// </summary>
        public string postDataLink(string content, string apiName)
        {
            string retValue = "";

            try
            {
                // Trimming and removing carriage returns keep stray line endings from configured
                // values out of the digest and the posted parameters.
                string strSecretKey = RenbeviaParams.Instance.secretKey.Trim().Replace("\r", "");
                string sContent = content + strSecretKey;

                string from_appkey = RenbeviaParams.Instance.fromAppkey.Trim().Replace("\r", "");
                string from_code = RenbeviaParams.Instance.fromAppcode.Trim().Replace("\r", "");
                string to_appkey = RenbeviaParams.Instance.toAppKey.Trim().Replace("\r", "");
                string to_code = RenbeviaParams.Instance.toAppCode.Trim().Replace("\r", "");

                // The digest covers the exact content string, so any change to content also
                // changes data_digest.
                string strData_digest = Md5AndBase64.encode(sContent);

                RestClient client = new RestClient(RenbeviaParams.Instance.linkLoginUrl);
                client.Timeout = -1;
                RestRequest request = new RestRequest(Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("content", content);
                request.AddParameter("data_digest", strData_digest);
                request.AddParameter("api_name", apiName);

                string strLog = "api_name:" + apiName +
                       "\r\n from_appkey:" + from_appkey +
                       " from_code:" + from_code +
                       " to_appkey:" + to_appkey +
                       " to_appcode:" + to_code +
                       " cloudScanUrl:" + RenbeviaParams.Instance.linkLoginUrl;
                Logger.LogDebug("headermsg", "api_name:" + apiName +
                   " from_appkey:" + from_appkey +
                   " from_code:" + from_code +
                   " to_appkey:" + to_appkey +
                   " to_code" + to_code +
                   " cloudScanUrl:" + RenbeviaParams.Instance.linkLoginUrl);

                PacketInfo.Instance.WriteLog("Debug", strLog);
                request.AddParameter("from_appkey", from_appkey);
                request.AddParameter("from_code", from_code);
                request.AddParameter("to_appkey", to_appkey);
                request.AddParameter("to_code", to_code);

                // RestSharp's Execute reports transport failures through ErrorMessage on the
                // response, so the checks below inspect the body and that field.
                IRestResponse response = client.Execute(request);

                PacketInfo.Instance.WriteLog("Debug", "response:" + response.Content);

                JObject jo = (JObject)JsonConvert.DeserializeObject(response.Content);
                JToken errorMsg = jo["errorMsg"];
                JToken successMsg = jo["success"];
                if (successMsg != null)
                {
                    // Lowercased because Json.NET renders a boolean true token as "True".
                    if (successMsg.ToString().ToLower() == "true")
                    {
                        retValue = response.Content;
                    }
                    else
                    {
                        retValue = "失败";
                        if (errorMsg != null)
                        {
                            retValue = errorMsg.ToString();
                        }

                    }
                }
                // When RestSharp reports that it could not connect to the remote server, that
                // fixed text replaces any earlier result.
                if (response.ErrorMessage != null && response.ErrorMessage.Contains("无法连接到远程服务器"))
                {
                    retValue = "无法连接到远程服务器";
                }
            }
            catch (Exception ex)
            {
                retValue = "ex:" + ex.ToString();
            }
            return retValue;
        }

        /// <summary>
        /// DialogResult is left unset, so a caller's ShowDialog returns false.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stores the credentials in RenbeviaParams and hands them to PacketInfo.sendUserPwd only
        /// when both fields are non-empty. The outcome arrives later as an AckLogin message, so
        /// nothing here closes the dialog. Exceptions are swallowed.
        /// </summary>
        private void LoginSto()
        {
            try
            {
                this.userName = this.tbUserName.Text.Trim();
                // SecurePassword is copied into a managed string through a BSTR so that it can be
                // compared and sent.
                this.userPwd = Marshal.PtrToStringBSTR(Marshal.SecureStringToBSTR(this.pswInput.SecurePassword));
                if (this.userName == string.Empty || this.userPwd == string.Empty)
                {
                    MessageBox.Show("用户名和密码不能为空");
                }
                else
                {
                    RenbeviaParams.Instance.LoginPwd = this.userPwd;
                    RenbeviaParams.Instance.LoginEmpCode = this.tbUserName.Text.Trim();
                    PacketInfo.Instance.sendUserPwd(this.userName, this.userPwd);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Offline check: hashes the password with md5 and asks TransactionDatabase whether that
        /// user and hash exist, storing the returned role as ClientProgramRole on a match. Empty
        /// fields or no match show a message and return false.
        /// </summary>
        private bool loginLocal()
        {
            try
            {
                this.userName = this.tbUserName.Text.Trim();
                this.userPwd = Marshal.PtrToStringBSTR(Marshal.SecureStringToBSTR(this.pswInput.SecurePassword));
                if (this.userName == string.Empty || this.userPwd == string.Empty)
                {
                    MessageBox.Show("用户名和密码不能为空");
                    return false;
                }
                this.userPwd = this.md5(this.userPwd);
                int role;
                if (TransactionDatabase.Instance.isUserExist(this.userName, this.userPwd, out role))
                {
                    RenbeviaParams.Instance.ClientProgramRole = role;
                    return true;
                }
                MessageBox.Show("离线登录扫描失败，原因肯能为1 用户名密码错误，2从未在线登录过");
                return false;
            }
            catch (Exception ex)
            {
            }
            return true;
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as lowercase hex. Each byte is padded to two digits,
        /// so 0x0a gives "0a" and the whole result has 32 characters.
        /// </summary>
        public string md5(string strVal)
        {
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(strVal));
            string str = "";
            for (int index = 0; index < hash.Length; ++index)
                str += Convert.ToString(hash[index], 16).PadLeft(2, '0');
            return str.PadLeft(32, '0');
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers a login, taking the same path as the Login button.
            if (e.Key != Key.Return)
                return;
            this.Button_Login_Click(this, null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private delegate void DelCloseFrm();

        /// <summary>
        /// 下拉列表更新委托
        /// </summary>
        private DelUpdateLabelVisibility delUpdateLabelVisibility;
        private DelUpdateBtnEnable delUpdateBtnEnable;

        /// <summary>
        /// user按钮使能项委托
        /// </summary>
        private delegate void DelUpdateBtnEnable(Control txb);
        private delegate void DelUpdateLabelVisibility(Control txb);


        /// <summary>
        /// Enables the control, re-invoking itself through the dispatcher when called off the UI
        /// thread.
        /// </summary>
        private void UpdateBtnEnable(Control txb)
        {
            if (txb == null) return;
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(delUpdateBtnEnable, txb);
            }
            else
            {

                txb.IsEnabled = true;
            }
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        private void cbLoginWay_Selected(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets isSelectID when the selected login way's text contains "身份证" (ID card) and clears
        /// it otherwise. Closing the dropdown with nothing selected leaves the flag unchanged.
        /// </summary>
        private void cbLoginWay_DropDownClosed(object sender, EventArgs e)
        {
            if (this.cbLoginWay.SelectedValue != null)
            {
                string strLoginway = this.cbLoginWay.SelectedValue.ToString();

              if ( strLoginway.Contains("身份证"))
                {
                    this.isSelectID = true;

                }
                else
                {
                  this.isSelectID = false;
                }
            
            }
        }
    }
}

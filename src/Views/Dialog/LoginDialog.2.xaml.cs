/*
 * Drives the login window. A first click sends the typed user name and password to the message
 * server. The server's AckLogin reply arrives through the OnServerMessage subscription, fills the
 * shared RenbeviaParams settings, and then runs either an ID lookup or a unified login. Once
 * htUser holds entries, a later click takes the ID-number path, which turns the chosen user into
 * an employee code before logging in. A successful login sets RenbeviaParams as logged in and
 * closes the dialog with a true result. The same subscription also handles BusyStatus messages
 * that gate FTP image uploads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using AlleRel;
using AlleRel.Bussiness;
using AlleRel.Common.Log;
using AlleRel.FileUpload;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using AlleRel.Transaction.Impl;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlleRel.Views.Dialog
{
    /// <summary>
    /// LoginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// Both are set by LoginSto and read later by processAckLogin when the server reply
        /// arrives, so they must hold the last submitted credentials until then.
        /// </summary>
        string userName = string.Empty;
        string userPwd = string.Empty;

        string strModel = "";

        public LoginDialog()
        {
            InitializeComponent();
            // Server replies come through this event rather than as return values, so every login
            // outcome is decided in OnServerMessage.
            MessageProClient.Instance.OnMessageEvent += OnServerMessage;
            delCloseFrm = new DelCloseFrm(closeLoginFrm);
        }
        private delegate void DelCloseFrm();
        private DelCloseFrm delCloseFrm;
        /// <summary>
        /// Server messages may arrive off the UI thread, so the method re-invokes itself through
        /// the Dispatcher; only the UI-thread pass sets DialogResult to true, which tells a
        /// ShowDialog caller the login succeeded.
        /// </summary>
        private void closeLoginFrm()
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(delCloseFrm);
            }
            else
            {
                this.DialogResult = true;
                this.Hide();
            }
        }
        private void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime dtNowLogin = DateTime.Now;
                // Clicks within 3 seconds of the last recorded one are ignored. For example, a
                // click at 10:00:00 followed by one at 10:00:02 does nothing on the second. Only
                // the credential-sending branch updates the timestamp.
                if ((dtNowLogin - this.dtLastLoginClick).TotalSeconds > 3)
                {
                    // An empty htUser means no user list has been loaded yet, so the credentials
                    // are sent to the server and the reply is handled asynchronously.
                    if (htUser.Count ==0)
                    {
                        LoginSto();
                        this.dtLastLoginClick = dtNowLogin;
                    }
                    else
                    {
                        if (this.cbRole.SelectedItem != null && this.cbLoginWay != null)
                        {
                            this.btnLogin.IsEnabled = false;
                            //判断是否是增加身份证验证
                            if (this.cbLoginWay.SelectedValue.ToString() == "身份证号")
                            {

                                if (cbUserName.SelectedItem == null)
                                {
                                    MessageBox.Show("请选择对应的用户");
                                    return ;
                                }

                                //身份证验证
                                //工号登录
                                //身份证号
                                IntPtr pwdPointer = Marshal.SecureStringToBSTR(this.pswInput.SecurePassword);
                                userPwd = Marshal.PtrToStringBSTR(pwdPointer);
                                if (userPwd == string.Empty)
                                {
                                    MessageBox.Show("用户名和密码不能为空");
                                    return;
                                }

                                // The selected user is mapped to an employee code through htUser,
                                // which processAckLogin fills through unifyLoginByID and
                                // updateCbUser.
                                string empCode = htUser[cbUserName.SelectedValue.ToString()] as string;
                                RenbeviaParams.Instance.LoginEmpCode = empCode;
                                // The "1" argument marks this as the ID-number login, while
                                // processAckLogin passes "0" for the plain one.
                                if (unifyLogin(empCode, userPwd, "1"))
                                {
                                    RenbeviaParams.Instance.isLoginedIn = true;
                                    this.closeLoginFrm();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.btnLogin.IsEnabled = true;
            }
        }

        private void OnServerMessage(object sender, EargsMessageReceives e)
        {
            try
            {
                string strKey = e.MessageKey;
                string strMsg = e.Message;
                // Messages containing "Packet" are kept out of the debug log, and all others are
                // written in full.
                if (!strMsg.Contains("Packet"))
                {
                    PacketInfo.Instance.WriteLog("Debug", strMsg);
                }
                JObject objMsg = (JObject)JsonConvert.DeserializeObject(strMsg);
                JToken jtoken = objMsg["ServiceName"];
                // A missing ServiceName makes jtoken null, and the resulting exception is
                // swallowed below. Service names other than the two handled here are ignored.
                switch (jtoken.ToString())
                {
                    case "AckLogin":
                        processAckLogin(strMsg);
                        break;
                    case "BusyStatus":
                        JToken jt = objMsg["Result"];
                        BusyStatus(jt.ToString());
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

        private void BusyStatus(string msg)
        {
            // The shutdown question is asked only when an upload query was started by a button,
            // and the flag is cleared so it is asked once per query.
            if (FtpUploadProcess.Instance.UploadQueryFromButtonClick)
            {
                FtpUploadProcess.Instance.UploadQueryFromButtonClick = false;
                if (MessageBoxResult.Yes == MessageBox.Show("是否在上传完毕后关闭当前计算机？", "图片上传", MessageBoxButton.YesNo))
                {
                    FtpUploadProcess.Instance.SHUTDOWN_PC = true;
                }
                else
                {
                    FtpUploadProcess.Instance.SHUTDOWN_PC = false;
                }
            }

            // Only the exact text "busy" marks the system busy. Any other Result clears the flag
            // and starts the FTP upload on the application's UI dispatcher.
            if (msg == "busy")
            {
                FtpUploadProcess.Instance.SYSTEM_BUSY_STATUS = true;
            }
            else
            {
                FtpUploadProcess.Instance.SYSTEM_BUSY_STATUS = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    FtpUploadProcess.Instance.DoFileUpload();
                });
            }
        }

        private void processAckLogin(string strMsg)
        {
            try
            {
                JObject objMsg = (JObject)JsonConvert.DeserializeObject(strMsg);
                JToken jtoken = objMsg["Result"];
                // This is a substring test, so any Result text containing "success" counts as a
                // successful login.
                if (jtoken.ToString().Contains("success"))
                {
                    // Each setting is copied only when its key is present, so keys missing from
                    // the reply leave the earlier RenbeviaParams values unchanged.
                    JToken jt = objMsg["isUseVC"];
                    if (jt != null) { RenbeviaParams.Instance.IsUseVC = Convert.ToInt32(jt.ToString()); }
                    jt = objMsg["ftpUrl"];
                    if (jt != null) RenbeviaParams.Instance.FtpPath = jt.ToString();
                    jt = objMsg["ftpUser"];
                    if (jt != null) RenbeviaParams.Instance.FtpUser = jt.ToString();
                    jt = objMsg["ftpPwd"];
                    if (jt != null) RenbeviaParams.Instance.FtpPwd = jt.ToString();
                    jt = objMsg["currentModel"];
                    if (jt != null) RenbeviaParams.Instance.currentMode = jt.ToString();
                    jt = objMsg["currentSortType"];
                    if (jt != null) RenbeviaParams.Instance.currentType = jt.ToString();
                    jt = objMsg["Pattern"];
                    if (jt != null) RenbeviaParams.Instance.Pattern = jt.ToString();
                    // stoPattern writes the same Pattern setting and is read second, so it wins
                    // when both keys are sent.
                    jt = objMsg["stoPattern"];
                    if (jt != null) RenbeviaParams.Instance.Pattern = jt.ToString();
                    jt = objMsg["standWayBill"];
                    if (jt != null) RenbeviaParams.Instance.stoStandWayBill = jt.ToString();
                    jt = objMsg["standWeight"];
                    // A value that does not parse as a number throws here. The catch below reports
                    // it as a login failure, and the settings after it are not applied.
                    if (jt != null) RenbeviaParams.Instance.stoStandWeight = (float)Convert.ToDouble(jt.ToString());
                    jt = objMsg["standDiff"];
                    if (jt != null) RenbeviaParams.Instance.stoStandDiff = (float)Convert.ToDouble(jt.ToString());
                    jt = objMsg["isDepWeightCare"];
                    if (jt != null) RenbeviaParams.Instance.IsDepWeightCare = Convert.ToBoolean(jt);
                    jt = objMsg["isArrivalWeightCare"];
                    if (jt != null) RenbeviaParams.Instance.IsArrivalWeightCare = Convert.ToBoolean(jt);
                    jt = objMsg["depWeightLimit"];
                    if (jt != null) RenbeviaParams.Instance.DepOverWeight = Convert.ToDouble(jt);
                    jt = objMsg["arrivalWeightLimit"];
                    if (jt != null) RenbeviaParams.Instance.ArrivalOverWeight = Convert.ToDouble(jt);

                    jt = objMsg["linkLoginUrl"];
                    if (jt != null) RenbeviaParams.Instance.linkLoginUrl = jt.ToString();
                    jt = objMsg["imageUploadUrl"];
                    if (jt != null) RenbeviaParams.Instance.imageUploadUrl = jt.ToString();
                    jt = objMsg["secretKey"];
                    if (jt != null) RenbeviaParams.Instance.secretKey = jt.ToString();
                    jt = objMsg["deviceCode"];
                    if (jt != null) RenbeviaParams.Instance.deviceCode = jt.ToString();
                    jt = objMsg["fromAppkey"];
                    if (jt != null) RenbeviaParams.Instance.fromAppkey = jt.ToString();
                    jt = objMsg["fromAppcode"];
                    if (jt != null) RenbeviaParams.Instance.fromAppcode = jt.ToString();
                    jt = objMsg["toAppKey"];
                    if (jt != null) RenbeviaParams.Instance.toAppKey = jt.ToString();
                    jt = objMsg["toAppCode"];
                    if (jt != null) RenbeviaParams.Instance.toAppCode = jt.ToString();
                    jt = objMsg["uploadLocal"];
                    if (jt != null) RenbeviaParams.Instance.uploadLocal = Convert.ToInt32(jt.ToString());
                    jt = objMsg["eachLayerPlatNum"];
                    if (jt != null) RenbeviaParams.Instance.eachLayerPlatNum = Convert.ToInt32(jt.ToString());

                    jt = objMsg["currentStoMode"];   //设置操作单号类型
                    // Only the presence of currentStoMode matters; its value is ignored and opCode
                    // is always set to 520.
                    if (jt != null) RenbeviaParams.Instance.opCode = 520;

                    // userName and userPwd here are the values LoginSto stored before sending, so
                    // this branch depends on that call having run first.
                    if (isSelectID)
                    {

                        // The user list is rebuilt from the ID lookup, and a non-empty htUser then
                        // switches the next login click to the ID-number path.
                        htUser.Clear();
                        if (unifyLoginByID(userName, userPwd))
                        {
                            updateCbUser();
                        }

                    }
                    else
                    {
                       
                        if (unifyLogin(userName, userPwd, "0"))
                        {
                            RenbeviaParams.Instance.isLoginedIn = true;
                            this.closeLoginFrm();
                        }
                    }


                }
                else
                {
                    MessageBox.Show("登录失败");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("【登录失败】：" + ex.Message.ToString());

            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        /// <summary>
        /// Sends the trimmed user name and password to the server and returns at once. The result
        /// comes back later as an AckLogin message.
        /// </summary>
        private void LoginSto()
        {
            try
            {
                userName = this.tbUserName.Text.Trim();
                IntPtr pwdPointer = Marshal.SecureStringToBSTR(this.pswInput.SecurePassword);
                userPwd = Marshal.PtrToStringBSTR(pwdPointer);

                if (userName == string.Empty || userPwd == string.Empty)
                {
                    MessageBox.Show("用户名和密码不能为空");
                    return;
                }

                RenbeviaParams.Instance.LoginPwd = userPwd;
                RenbeviaParams.Instance.LoginEmpCode = this.tbUserName.Text.Trim();
                PacketInfo.Instance.sendUserPwd(userName, userPwd);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Checks the typed credentials against the local transaction database using their MD5
        /// hash, and on a match takes the user's role from the department returned.
        /// </summary>
        private bool loginLocal()
        {
            try
            {
                userName = this.tbUserName.Text.Trim();
                IntPtr pwdPointer = Marshal.SecureStringToBSTR(this.pswInput.SecurePassword);
                userPwd = Marshal.PtrToStringBSTR(pwdPointer);

                if (userName == string.Empty || userPwd == string.Empty)
                {
                    MessageBox.Show("用户名和密码不能为空");
                    return false;
                }

                //密码md5加密
                userPwd = md5(userPwd);
                int idept = 0;
                if (TransactionDatabase.Instance.isUserExist(userName, userPwd, out idept))
                {
                    RenbeviaParams.Instance.ClientProgramRole = idept;
                    return true;
                }
                else
                {
                    System.Windows.MessageBox.Show("离线登录扫描失败，原因肯能为1 用户名密码错误，2从未在线登录过");
                    return false;
                }
            }
            catch (Exception)
            {

            }
            return true;
        }

        /// <summary>
        /// 使用MD5对字符串加密
        /// </summary>
        /// <param name="strVal">需要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public string md5(string strVal)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] t = System.Text.Encoding.UTF8.GetBytes(strVal);

            t = md5.ComputeHash(t);
            md5.Clear();
            string str = "";
            for (int i = 0; i < t.Length; i++)
            {
                str += Convert.ToString(t[i], 16).PadLeft(2, '0');
            }
            return str.PadLeft(32, '0');

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter triggers the same handler as the login button, passing null for the event
                // args, which that handler never reads.
                case Key.Return:
                    this.Button_Login_Click(this, null);
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.cbRole.Items.Add("正式工");
            this.cbRole.Items.Add("临时工");
            //初始化工号输入
            this.cbLoginWay.Items.Add("工号");
            this.cbLoginWay.Items.Add("身份证号");
            delUpdateLabelVisibility = new DelUpdateLabelVisibility(UpdateLabelVisibility);
            delUpdateBtnEnable = new DelUpdateBtnEnable(UpdateBtnEnable);
        }


    }
}

/*
 * Uploads one file by copying it into an FtpWebRequest's stream in binary, passive mode, then
 * reads the server's reply. KeepAlive false closes the control connection after each upload. Any
 * failure, including a missing local file, is logged and returns false.
 */
using System;
using System.IO;
using System.Net;
using AlleRel.Common.Log;

namespace AlleRel.FileUpload
{
    /// <summary>
    /// 通过FTP上传图片：文件以原名放到ftpPath（如 ftp://host:port/dir/）下
    /// </summary>
    public class FtpHelper
    {
        /// <summary>
        /// 网点编码，上传前由FtpUploadProcess从OpOrgs配置设置
        /// </summary>
        public string strOrgCode = "";

        public bool Upload(string user, string pwd, string localFile, string ftpPath)
        {
            try
            {
                string uri = ftpPath.TrimEnd('/') + "/" + Path.GetFileName(localFile.Replace('\\', Path.DirectorySeparatorChar));
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(user, pwd);
                request.UseBinary = true;
                request.UsePassive = true;
                request.KeepAlive = false;
                using (FileStream file = File.OpenRead(localFile))
                using (Stream ftpStream = request.GetRequestStream())
                {
                    file.CopyTo(ftpStream);
                }
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    // Success means 226 ClosingData or 250 FileActionOK; any other final code
                    // gives false.
                    return response.StatusCode == FtpStatusCode.ClosingData || response.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("FtpHelper.Upload", "【FileUpload】： " + localFile + " : " + ex.Message);
                return false;
            }
        }
    }
}

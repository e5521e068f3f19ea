/*
 * Uploads one local file per call over its own FluentFTP connection, opened and disposed inside
 * UploadFile, so no connection is held between calls. Any exception, whether a connection error or
 * a missing local file, is logged and becomes false, so callers see only success or failure.
 */
using System;
using System.IO;
using AlleRel.Common.Log;
using FluentFTP;

namespace AlleRel.FileUpload
{
    /// <summary>
    /// 基于FluentFTP的上传：文件以原名放到remoteDir下，缺少的目录自动创建
    /// </summary>
    public class FtpFluentHelper
    {
        private readonly string host;
        private readonly int port;
        private readonly string user;
        private readonly string pwd;

        public FtpFluentHelper(string host, int port, string user, string pwd)
        {
            this.host = host;
            this.port = port;
            this.user = user;
            this.pwd = pwd;
        }

        public bool UploadFile(string localPath, string remoteDir)
        {
            try
            {
                using (FtpClient client = new FtpClient(host, user, pwd, port))
                {
                    client.Connect();
                    // Backslashes become the platform separator before GetFileName, so
                    // "C:\pics\a.jpg" gives "a.jpg" on any system, and a remoteDir of "/up/"
                    // yields "/up/a.jpg".
                    string remotePath = remoteDir.TrimEnd('/') + "/" + Path.GetFileName(localPath.Replace('\\', Path.DirectorySeparatorChar));
                    return client.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite, true) == FtpStatus.Success;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("FtpFluentHelper.UploadFile", "【FileUpload】： " + localPath + " : " + ex.Message);
                return false;
            }
        }
    }
}

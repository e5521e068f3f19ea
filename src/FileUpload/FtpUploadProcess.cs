/*
 * Uploads the pictures in the configured picture directory to an FTP server and/or an image
 * server, deleting each local file once its upload succeeds. DoFileUpload starts a
 * BackgroundWorker running workerBackgroundHandler and blocks in the modal progress dialog until
 * the worker's completion handler closes it. Closing the dialog early clears canUpload, which the
 * loop checks before each file. The public flags are shared with other code: SYSTEM_BUSY_STATUS
 * stops the loop while true, uploading blocks a second run, and UploadQueryFromButtonClick lifts
 * the per-run file cap. CheckBusyStatus sends a length-prefixed JSON request over the message
 * client.
 */
using AlleRel.Bussiness;
using AlleRel.Common.Log;
using AlleRel.MessageClient;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Text;

namespace AlleRel.FileUpload
{
    public class FtpUploadProcess
    {
        private Int32[] number;
        /// <summary>
        /// Caps files per run unless started from the button, and also serves as the 100 scale in
        /// progress percentages.
        /// </summary>
        private const int shortTimeUploadPictureNumber = 100;
        public bool UploadQueryFromButtonClick = false;
        static FtpUploadProcess instance;
        public static FtpUploadProcess Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FtpUploadProcess();
                }
                return instance;
            }
        }
        private FtpHelper ftphelper = new FtpHelper();
        protected Views.Dialog.ProgressDialog dialog;
        /// <summary>
        /// Cleared by the dialog's Closing event; reset to true at the start of each run.
        /// </summary>
        private bool canUpload = true;
        private int closeNumber = 0;
        private BackgroundWorker worker = null;
        public FtpUploadProcess()
        {

        }

        public void FileDownLoad()
        {
            try
            {

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts true, so an upload run returns at its first file until something sets it false.
        /// </summary>
        public bool SYSTEM_BUSY_STATUS = true;
        public bool SHUTDOWN_PC = false;
        public bool uploading = false;
        public void DoFileUpload()
        {
            try
            {
                if (uploading)
                    return;
                // Resets the cancel flag so a dialog closed in an earlier run does not stop this
                // one.
                canUpload = true;
                worker = new BackgroundWorker();
                dialog = new Views.Dialog.ProgressDialog();
                dialog.Closing += Dialog_Closing;
                worker.DoWork += workerBackgroundHandler;
                worker.RunWorkerCompleted += workerRunWorkerCompleted;
                worker.ProgressChanged += workerProgressChanged;
                worker.WorkerReportsProgress = true;
                // The worker starts before ShowDialog, which blocks this call until the completion
                // handler closes the dialog.
                worker.RunWorkerAsync();
                dialog.ShowDialog();
            }
            catch (Exception exp)
            {
                Logger.LogError("Catch an exception in DoFtpUpLoad():", exp.Message);
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        public void FileUpload()
        {
            try
            {
                CheckBusyStatus();
            }
            catch (Exception exp)
            {
                Logger.LogError("Catch an exception in FileUpload():", exp.Message);
            }
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender">发送消息对象</param>
        /// <param name="e">参数</param>
        private void Dialog_Closing(object sender, EventArgs e)
        {
            // Only stops the loop before the next file; an upload already in progress finishes.
            canUpload = false;
        }

        /// <summary>
        /// 上传无字图片
        /// </summary>
        /// <param name="strFileName">上传文件名</param>
        /// <returns>上传成功与否</returns>
        public bool uploadNoInfoImg(String strFileName)
        {
            bool canDelete = false;
            try
            {
                string strTxtName = strFileName.Replace(".jpg", ".txt");
                string newfileName = strTxtName;

                if (ftphelper.Upload(RenbeviaParams.Instance.FtpUser, RenbeviaParams.Instance.FtpPwd, strFileName, RenbeviaParams.Instance.FtpPath))
                {
                    strTxtName = strTxtName.Substring((strTxtName.LastIndexOf('\\') + 1));
                    Logger.LogError("uploadNoInfoImg", "uploadNoInfoImg " + strFileName + " success");
                    canDelete = true;
                    File.Delete(strFileName);
                }
                else
                {
                    if (ftphelper.Upload(RenbeviaParams.Instance.FtpUser, RenbeviaParams.Instance.FtpPwd, strFileName, RenbeviaParams.Instance.FtpPath))
                    {
                        if (newfileName.Contains("\\"))
                        {
                            newfileName = newfileName.Substring((newfileName.LastIndexOf('\\') + 1));
                        }

                        Logger.LogError("uploadNoInfoImg", "uploadNoInfoImg " + strFileName + " success");
                        canDelete = true;
                        File.Delete(strFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("uploadNoInfoImg", "uploadNoInfoImg Catch Exception : " + ex.Message);
            }
            return canDelete;
        }

        
        /// <summary>
        /// Uploads every file by FTP with no cap and no busy check, and advances progress only when
        /// an upload succeeds.
        /// </summary>
        private void workerDownLoadBackgroundHandler(object sender, DoWorkEventArgs e)
        {
            try
            {
                string strDir = RenbeviaParams.Instance.strPicDir;
                DirectoryInfo dirInfo = new DirectoryInfo(strDir);
                FileInfo[] fileInfoArray = dirInfo.GetFiles();

                // The org code from the OpOrgs config section is given to the FTP helper before
                // any upload.
                Common.Config.ConfigSectionOpOrg orgConfig = (Common.Config.ConfigSectionOpOrg)ConfigurationManager.GetSection("OpOrgs");
                var strOrgCode = orgConfig.OpOrg.OpOrgCode;
                ftphelper.strOrgCode = strOrgCode;

                for (int i = 0; i < fileInfoArray.Length; i++)
                {
                    if (!canUpload)
                    {
                        return;
                    }

                    String filename = RenbeviaParams.Instance.strPicDir + fileInfoArray[i].Name;
                    if (ftphelper.Upload(RenbeviaParams.Instance.FtpUser, RenbeviaParams.Instance.FtpPwd, filename, RenbeviaParams.Instance.FtpPath))
                    {
                        File.Delete(filename);
                        changeProgress("正在上传图片" + fileInfoArray[i].Name, i + 1, fileInfoArray.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("workerBackgroundHandler", "workerBackgroundHandler Catch Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// BitConverter follows machine byte order; on a little-endian machine, 28 with size 4
        /// gives 1C 00 00 00, reversed to 00 00 00 1C, a big-endian length.
        /// </summary>
        public  byte[] ToBytes(UInt32 num, Int32 size)
        {
            Contract.Assume(size <= sizeof(UInt32));
            return BitConverter.GetBytes(num).Take(size).Reverse().ToArray();
        }

        public void CheckBusyStatus()
        {
             string packet = "{\"ServiceName\":\"BusyStatus\"}";

             // Uses the character count, which equals the UTF-8 byte count only for ASCII text
             // such as this packet.
             int strlength = packet.Length;
             byte[] packLen = ToBytes(Convert.ToUInt32(strlength), sizeof(int));
             byte[] packContent = Encoding.UTF8.GetBytes(packet);
             // The message is a 4-byte length followed by the UTF-8 JSON.
             byte[] messageBytes = packLen.Concat(packContent).ToArray();

             MessageProClient.Instance.SendContent(messageBytes);

        }

        private  void workerBackgroundHandler(object sender, DoWorkEventArgs e)
        {
            try
            {
                string strDir = RenbeviaParams.Instance.strPicDir;
                DirectoryInfo dirInfo = new DirectoryInfo(strDir);
                int loopCount = 0;
                FileInfo[] fileInfoArray = dirInfo.GetFiles();
                loopCount = fileInfoArray.Length;
                // Automatic runs handle at most 100 files; a run started from the button handles
                // all of them.
                if (!UploadQueryFromButtonClick)
                {
                    if (loopCount > shortTimeUploadPictureNumber)
                        loopCount = shortTimeUploadPictureNumber;
                }

                Common.Config.ConfigSectionOpOrg orgConfig = (Common.Config.ConfigSectionOpOrg)ConfigurationManager.GetSection("OpOrgs");
                var strOrgCode = orgConfig.OpOrg.OpOrgCode;
                ftphelper.strOrgCode = strOrgCode;

                for (int i = 0; i < loopCount; i++)
                {
                    if (!canUpload)
                    {
                        return;
                    }


                    // Checked before every file, so setting the busy flag mid-run stops the loop
                    // at the next file.
                    if (SYSTEM_BUSY_STATUS)
                    {
                        return;
                    }

                    uploading = true;
                    String filename = RenbeviaParams.Instance.strPicDir + fileInfoArray[i].Name;
                    FileInfo image = fileInfoArray[i];
                    // Integer division: 5,110,000 bytes gives 4990 KB, so that file is deleted
                    // without being uploaded.
                    long size_kb =  image.Length / 1024;
                    if (size_kb >= 4990) {
                        File.Delete(filename);
                        continue;
                    }
                    bool ret = false;
                    // FTP is used when local upload is enabled or the image URL is shorter than 10
                    // characters.
                    if (RenbeviaParams.Instance.uploadLocal > 0 || RenbeviaParams.Instance.imageUploadUrl.Length <10)
                    {
                         ret = ftphelper.Upload(RenbeviaParams.Instance.FtpUser, RenbeviaParams.Instance.FtpPwd, filename, RenbeviaParams.Instance.FtpPath);
                         PacketInfo.Instance.WriteLog("Debug", "upload to imageLocalServer:" + fileInfoArray[i].Name + " " + RenbeviaParams.Instance.uploadLocal);
                    }

                    string cutName = fileInfoArray[i].Name;
                    string orgCode = "";
                    string dir = "";
                    // From a name like A_B_C_D.jpg: orgCode "A", dir "C", workno "D"; with no '_'
                    // the whole name minus .jpg is both orgCode and workno.
                    string[] sArray = cutName.Split('_');
                    if (sArray.Length > 0)
                    {
                        orgCode = sArray[0];
                    }
                    if (sArray.Length > 2)
                    {
                        dir = sArray[2];
                    }
                    string workno = "";
                    workno = sArray[sArray.Length - 1];
                    workno = workno.Replace(".jpg", "");
                    // When the image-server URL is longer than 10 characters, its result replaces
                    // the FTP result; a URL of exactly 10 characters uses neither branch unless
                    // local upload is enabled.
                    if (RenbeviaParams.Instance.imageUploadUrl.Length > 10)
                    {
                        ret = PacketInfo.Instance.uploadImageToServer(filename, orgCode, workno, dir);
                        if (ret)
                        {
                            PacketInfo.Instance.WriteLog("Debug", "upload to imageServer:" + orgCode + " " + RenbeviaParams.Instance.imageUploadUrl);
                        }
                    }

                    // The local file is deleted only on success; a failed file stays and is
                    // retried on a later run.
                    if (ret)
                    {
                        File.Delete(filename);
                        changeProgress("正在上传图片" + fileInfoArray[i].Name, i + 1, loopCount);
                    }
                    else
                    {
                        //上传失败
                        changeProgress("上传图片失败" + fileInfoArray[i].Name, i + 1, loopCount);
                    }
                }
                // Reached only when the loop finishes; early returns leave the flags, which the
                // completion handler then resets.
                uploading = false;
                UploadQueryFromButtonClick = false;

            }
            catch (Exception ex)
            {
                uploading = false;
                Logger.LogError("workerBackgroundHandler", "workerBackgroundHandler Catch Exception : " + ex.Message);
            }
            
        }
        /// <summary>
        /// Integer percentage: file 3 of 7 gives 100 * 3 / 7 = 42.
        /// </summary>
        public void changeProgress(string title,int successNumber,int count)
        {
            if(worker!=null)
                worker.ReportProgress(FtpUploadProcess.shortTimeUploadPictureNumber * successNumber / count, title);
        }
        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured by RunWorkerAsync,
        /// so the dialog is updated from the thread that started it.
        /// </summary>
        private void workerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            dialog.ProgressValue = e.ProgressPercentage;
            dialog.ProgressText = e.ProgressPercentage + "%";
            // The title changes only when a non-empty message is supplied.
            if (e.UserState != null && !e.UserState.Equals(""))
            {
                dialog.ProgressTitle = e.UserState + "......";
            }
        }
        /// <summary>
        /// 后台线程处理完成事件,关闭进度条窗口
        /// </summary>
        /// <param name="sender">发送消息对象</param>
        /// <param name="e">参数</param>
        private void workerRunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
          // Closing the dialog ends the blocking ShowDialog in DoFileUpload and fires
          // Dialog_Closing.
          dialog.Close();
          uploading = false;
          UploadQueryFromButtonClick = false;
        }
    }
}

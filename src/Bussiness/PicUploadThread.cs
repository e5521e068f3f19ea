/*
 * Runs one background worker that uploads the picture directory to FTP while scanning is idle.
 * After a 10-second start delay it checks every 5 seconds and acts only when
 * PacketInfo.Instance.dtLastScan is at least 2 minutes old. It then uploads the files one at a
 * time into folders named by year, month, day and hour. Oversized files are deleted without
 * upload, and each uploaded file is deleted locally. initUploadThread starts the worker, and
 * shutdownThread aborts the most recently started one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlleRel.Common;
using AlleRel.Common.Config;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Database.Beans;
using AlleRel.FileUpload;
using AlleRel.HttpClient;
using AlleRel.Transaction.Impl;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

namespace AlleRel.Bussiness
{
    public class PicUploadThread
    {

        public Thread uploadThread;
        private static PicUploadThread instance;
        /// <summary>
        /// Creates the single instance on first access; the constructor is private, so this getter
        /// is the only way to get one.
        /// </summary>
        public static PicUploadThread Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PicUploadThread();
                }
                return instance;
            }
        }
        private PicUploadThread()
        {

        }

        /// <summary>
        /// Each call starts a new thread running handlePic and replaces the reference that
        /// shutdownThread aborts, so only the latest worker is tracked.
        /// </summary>
        public void initUploadThread()
        {
            uploadThread = new Thread(new ThreadStart(handlePic));
            uploadThread.Start();

        }
        public void shutdownThread() {
            try
            {
                uploadThread.Abort();

                // Polls every 100 ms until the thread has ended, by the abort or before it. Any
                // exception, such as the thread never having been created, ends the wait silently.
                while (uploadThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// One record object shared by every WriteLog call; each call overwrites Key and Msg before
        /// queuing it.
        /// </summary>
        FileInterface.FileRecordInfo recordInfo = new FileInterface.FileRecordInfo();
        /// <summary>
        /// The 2-minute gate before a pass and the 1.5-minute check before each file together keep
        /// uploads out of scanning: if a scan updates dtLastScan partway through a pass, the next
        /// file's check sees less than 1.5 minutes and the pass stops until scanning has been idle
        /// for 2 minutes again.
        /// </summary>
        private void handlePic()
        {
            try
            {
                Thread.Sleep(10000);
            
                while (true)
                {
                    
                    Thread.Sleep(5000);
                    if ((DateTime.Now-PacketInfo.Instance.dtLastScan).TotalMinutes < 2)
                    {
                        continue;
                    }
                    DirectoryInfo dir = new DirectoryInfo(RenbeviaParams.Instance.strPicDir);
                    FileInfo[] fsinfos = dir.GetFiles();
                    for (int i = 0; i < fsinfos.Length; i++)
                    {

                        try
                        {
                            if ((DateTime.Now - PacketInfo.Instance.dtLastScan).TotalMinutes < 1.5)
                            {
                                break;
                            }
                            // The path is built by plain concatenation, so strPicDir must already
                            // end with a directory separator.
                            string strPicPath = RenbeviaParams.Instance.strPicDir + fsinfos[i].Name;
                            // Length is divided by 1024 with integer division, so a 5,109,760-byte
                            // file gives 4990 and is deleted, while one byte less gives 4989 and
                            // is uploaded.
                            if (fsinfos[i].Length / 1024 >= 4990)
                            {

                                File.Delete(strPicPath);
                                continue;
                            }
                            if (RenbeviaParams.Instance.FtpPath.Equals("ftp:///"))
                            {
                                File.Delete(strPicPath);
                                continue;
                            }
                            FileInfo NewFileInfo = new FileInfo(strPicPath);
                            DateTime dtGen = NewFileInfo.CreationTime;
                            string strYear = dtGen.Year.ToString();
                            string strMonth = dtGen.Month.ToString();
                            string strDay = dtGen.Day.ToString();
                            string strHour = dtGen.Hour.ToString();
                            string str4DayDir = strYear + "/" + strMonth + "/" + strDay + "/" + strHour + "/";
                            // The default is written back into the shared parameters, so later
                            // files and other readers see it too.
                            if (RenbeviaParams.Instance.FtpRemoteDir == "")
                            {
                                RenbeviaParams.Instance.FtpRemoteDir = "renbevia";
                            }
                            // Numbers are not zero-padded, so hour 9 becomes "9//" rather than
                            // "09//"; the folder comes from the file's creation time, not from the
                            // upload time.
                            string strFtpRemoteDirCur = RenbeviaParams.Instance.FtpRemoteDir + "//" + strYear + "//" + strMonth + "//" + strDay + "//" + strHour + "//";
                            // On success the local copy is deleted; on failure the file is kept
                            // and is tried again on the next pass.
                            bool bSuccess = PacketInfo.Instance.ftpFluentHelper.UploadFile(strPicPath, strFtpRemoteDirCur);
                            if (bSuccess)
                            {
                                File.Delete(strPicPath);
                            }
                            else
                            {
                                Logger.LogError("上传图片失败", fsinfos[i].Name);
                            }
                            Thread.Sleep(200);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged and the loop moves on to the next
                            // file.
                            Logger.LogError("handlePic exx", ex.ToString());

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // The while loop sits inside this try, so reaching here ends the worker and no
                // more uploads run until initUploadThread is called again.
                Logger.LogError("handlePic",ex.ToString());

            }
        }
        private void WriteLog(string logLevel, string logMsg)
        {
            try
            {
                // "hh" is the 12-hour clock, so 13:05 and 01:05 produce the same stamp.
                logMsg = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff") + " " + logMsg;
                // Only the levels "Debug" and "Error" are queued; any other level is dropped.
                if (logLevel == "Debug")
                {
                    recordInfo.Key = "Debug";
                    recordInfo.Msg = logMsg;
                    FileInterface.FileRecordTask.OfferFileRecord(recordInfo);
                }
                else if (logLevel == "Error")
                {
                    recordInfo.Key = "Error";
                    recordInfo.Msg = logMsg;
                    FileInterface.FileRecordTask.OfferFileRecord(recordInfo);
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}

/*
 * Defines the event payloads for transfer progress: uploads carry bytes sent and a total,
 * downloads carry bytes received, a total and the received byte array. Both are plain mutable
 * property bags with parameterless constructors, so whoever raises the event sets the values after
 * construction.
 */
using System;
using AlleRel.Common.Config;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Common.Utility;

namespace AlleRel.HttpClient
{
   /// <summary>
   /// 上传文件数据类
   /// </summary>
   public class UploadEventArgs : EventArgs
   {
      private int bytesSent;
      public int BytesSent
      {
         get { return bytesSent; }
         set { bytesSent = value; }
      }

      private int totalBytes;
      public int TotalBytes
      {
         get { return totalBytes; }
         set { totalBytes = value; }
      }
      public UploadEventArgs() { }
   }

   /// <summary>
   /// 下载文件数据类
   /// </summary>
   public class DownloadEventArgs : EventArgs
   {
      private int bytesReceived;
      public int BytesReceived
      {
         get { return bytesReceived; }
         set { bytesReceived = value; }
      }

      private int totalBytes;
      public int TotalBytes
      {
         get { return totalBytes; }
         set { totalBytes = value; }
      }

      /// <summary>
      /// Holds whichever array is assigned, and its length is kept separate from BytesReceived and
      /// TotalBytes.
      /// </summary>
      private byte[] receivedData;
      public byte[] ReceivedData
      {
         get { return receivedData; }
         set { receivedData = value; }
      }

      public DownloadEventArgs() { }
   }
}

// Stand-in for the DWS camera SDK (LogisticsBaseCSharp); on a station the vendor's SDK replaces it.
// It holds only the members AlleRel's MainWindow calls, in the shapes it calls them. Initialization
// checks the configuration file, Start and StopApp switch the camera state, and no parcel is
// raised by the stand-in itself: CodeHandle fires only when a real device (or a test) raises it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using static LogisticsBaseCSharp.LogisticsAPIStruct;

namespace LogisticsBaseCSharp
{
    public class LogisticsWrapper
    {
        public const int RESULT_OK = 0;
        public const int RESULT_CFG_ERROR = -9;
        public const int RESULT_INITIAL_AGAIN_ERROR = -10;
        public const int RESULT_NOT_INITIALIZED = -11;

        private bool initialized;
        private bool started;

        public event EventHandler<LogisticsCodeEventArgs> CodeHandle;

        public event EventHandler<CameraStatusArgs> CameraDisconnectEventHandler;

        public int Initialization(string cfgPath)
        {
            if (initialized)
            {
                return RESULT_INITIAL_AGAIN_ERROR;
            }
            if (!File.Exists(cfgPath.Replace('\\', Path.DirectorySeparatorChar)))
            {
                return RESULT_CFG_ERROR;
            }
            initialized = true;
            return RESULT_OK;
        }

        public int Start()
        {
            if (!initialized)
            {
                return RESULT_NOT_INITIALIZED;
            }
            started = true;
            return RESULT_OK;
        }

        public bool StopApp()
        {
            bool wasStarted = started;
            started = false;
            initialized = false;
            return wasStarted;
        }

        public void AttachCameraDisconnectCB()
        {
        }

        public void DetachCameraDisconnectCB()
        {
        }

        /// <summary>
        /// Hands one read to the CodeHandle subscribers, as the device does, while the camera runs.
        /// </summary>
        public void RaiseCode(LogisticsCodeEventArgs args)
        {
            var handler = CodeHandle;
            if (started && handler != null)
            {
                handler(this, args);
            }
        }
    }

    public static class ErrorInfo
    {
        public static string GetErrorMessage(int code)
        {
            switch (code)
            {
                case LogisticsWrapper.RESULT_OK: return "成功";
                case LogisticsWrapper.RESULT_CFG_ERROR: return "配置文件加载失败";
                case LogisticsWrapper.RESULT_INITIAL_AGAIN_ERROR: return "重复初始化";
                case LogisticsWrapper.RESULT_NOT_INITIALIZED: return "未初始化";
                default: return "错误码 " + code;
            }
        }
    }

    public class CameraStatusArgs : EventArgs
    {
    }

    public class SingleCodeInfo
    {
    }

    public class LogisticsCodeEventArgs : EventArgs
    {
        public int OutputResult { get; set; }
        public string CameraID { get; set; }
        public List<string> CodeList { get; set; } = new List<string>();
        public List<Point[]> AreaList { get; set; } = new List<Point[]>();
        public int Weight { get; set; }
        public VslbVolumeInfo VolumeInfo { get; set; }
        public VslbImage OriginalImage { get; set; }
        public VslbImage WaybillImage { get; set; }
        public long CodeTimeStamp { get; set; }
        public SingleCodeInfo[] CodesInfo { get; set; }
        public VslbTimeInfo Bag_TimeInfo { get; set; }
        public VslbWeightData WeightData { get; set; }
    }

    public static class LogisticsAPI
    {
        public static void CopyMemory(IntPtr dest, IntPtr src, int count)
        {
            byte[] buffer = new byte[count];
            Marshal.Copy(src, buffer, 0, count);
            Marshal.Copy(buffer, 0, dest, count);
        }
    }

    public static class LogisticsAPIStruct
    {
        public enum EImageType
        {
            IMAGE_TYPE_YUV420P = 0,
            IMAGE_TYPE_BGR888_CUS_FOR_TEST = 1,
            IMAGE_TYPE_JPEG = 2
        }

        public struct VslbImage
        {
            public int width;
            public int height;
            public int type;
            public int dataSize;
            public IntPtr ImageData;
            public uint img_idx;

            /// <summary>
            /// Copies the pixels into a new unmanaged buffer, which the receiver frees with Marshal.FreeHGlobal.
            /// </summary>
            public VslbImage Clone()
            {
                VslbImage copy = this;
                copy.ImageData = IntPtr.Zero;
                if (ImageData != IntPtr.Zero && dataSize > 0)
                {
                    copy.ImageData = Marshal.AllocHGlobal(dataSize);
                    LogisticsAPI.CopyMemory(copy.ImageData, ImageData, dataSize);
                }
                return copy;
            }
        }

        public struct VslbVolumeInfo
        {
            public double length;
            public double width;
            public double height;
            public double volume;
        }

        public struct VslbTimeInfo
        {
            public long timeUp;
            public long timeDown;
            public long timeCodeParse;
            public long timeFrameSend;
            public long timeFrameGet;
            public long timeCollect;
            public long timWeight;
            public long timVol;
            public long timeCallback;
        }

        public struct VslbWeightData
        {
            public int weight;
            public byte[] origData;
            public long weightTimeStamp;
            public bool flag;
        }
    }
}

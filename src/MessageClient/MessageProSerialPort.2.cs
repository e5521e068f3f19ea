/*
 * Wraps a single SerialPort that talks to a scale and turns each fixed 12-byte frame it receives
 * into an OnMessageEvent. Port settings come either from ReadConfiguration, which reads config
 * keys prefixed with "Scale", or from the public properties, so one of these must run before Init.
 * Init copies the settings onto the port, opens it, attaches the receive handler and sends the
 * configured command through SendContent. Each frame is decoded as ASCII and raised with the key
 * ScaleWeight. The isSerialOpened flag is cleared in Init and set by the first received frame, and
 * IsSerialConnect reports it, so "connected" means data has actually arrived since the port was
 * opened.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO.Ports;

using AlleRel.MessageEargs;
using AlleRel.Common;
using AlleRel.Common.Log;

namespace AlleRel.MessageClient
{
    class MessageProSerialPort
    {
        #region 串口属性
        /// <summary>
        /// Backing field filled by ReadConfiguration or the BaudRate setter; Init reads it only
        /// when it configures the port, so later changes have no effect on an open port.
        /// </summary>
        private int baudRate;

        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        private string portName;

        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        private int dataBit;

        public int DataBit
        {
            get { return dataBit; }
            set { dataBit = value; }
        }
        #endregion

        private int stopBit;
    
        /// <summary>
        /// Exposes the underlying port object itself, so callers can query or change it directly.
        /// </summary>
        public SerialPort SerPort
        {
            get
            {
                return serialPort;
            }
        }

        public event EventHandler<EargsMessageReceives> OnMessageEvent;

        /// <summary>
        /// These three suffixes are appended to serverKey, giving config keys such as
        /// "ScaleSerialBaudRate".
        /// </summary>
        private const string SERIAL_BAUD_RATE = "SerialBaudRate";
        private const string SERIAL_PORT_NAME = "SerialPortName";
        private const string SERIAL_DATA_BIT = "SerialDataBit";
        /// <summary>
        /// One frame is 12 bytes. The value is both the DataReceived threshold and the exact count
        /// the handler reads.
        /// </summary>
        private const int SERIAL_BUFFER_SIZE = 12;
        public const string MESSAGE_KEY = "ScaleWeight";

        // 单例模式
        private static MessageProSerialPort instance;
        /// <summary>
        /// The instance is created lazily on first access. The constructor is private, so this
        /// property is the only way to obtain the object.
        /// </summary>
        public static MessageProSerialPort Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MessageProSerialPort();
                }
                return instance;
            }
        }

        /// <summary>
        /// Created by the field initializer and never reassigned in this class.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        private string serverKey = "Scale";

        /// <summary>
        /// Stays false until the first DataReceived call after Init. IsSerialConnect returns this
        /// flag, so an open but silent port reports false.
        /// </summary>
        private bool isSerialOpened = false;

        private float packWeight = 0.0f;

        private MessageProSerialPort()
        {

        }

        /// <summary>
        /// If Open throws (bad port name, port busy, or a second Init while the port is already
        /// open), the catch only logs. In that case the handler is not attached again and the
        /// command is not sent.
        /// </summary>
        public void Init()
        {
            try
            {
                serialPort.PortName = this.PortName;
                serialPort.BaudRate = this.BaudRate;
                serialPort.DataBits = this.DataBit;
                serialPort.ReceivedBytesThreshold = SERIAL_BUFFER_SIZE;
                serialPort.Open();
                // Reset after Open, so only data that arrives after this point marks the port as
                // connected.
                this.isSerialOpened = false;
                serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);

                //2013-11-5 增加字符串发送，获取条码或者重量//                
                SendContent(RenbeviaParams.Instance.ScaleCommandContent);

            }
            catch (Exception ex)
            {
                Logger.LogError("JsonAccessProClient.Init()", "【MessageClient】： Init Error--ex ： " + ex.Message);
            }

        }
        
        /// <summary>
        /// SerialPort raises this on a secondary thread rather than the UI thread. Any exception is
        /// logged and no event is raised for that frame.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {            
            try
            {
                if (!isSerialOpened)
                {
                    this.isSerialOpened = true;
                }
                // A fresh buffer is used for each frame, so no bytes carry over from a previous
                // read.
                byte[] buf = new byte[SERIAL_BUFFER_SIZE];
                // Read may return fewer than 12 bytes; it reads on until the whole frame is in, so
                // no zero tail decodes to NUL characters in the weight string.
                int count = 0;
                // With the default infinite ReadTimeout, Read blocks until bytes arrive. For
                // example, if the first Read returns 7, count becomes 7 and the next call asks for
                // the remaining 5 at offset 7.
                while (count < SERIAL_BUFFER_SIZE)
                {
                    count += serialPort.Read(buf, count, SERIAL_BUFFER_SIZE - count);
                }
                

                // ASCIIEncoding maps any byte above 127 to '?', so the result is always 12
                // characters.
                System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                //2013-11-5
                string strValue = asciiEncoding.GetString(buf);

                // The whole decoded frame is passed on unchanged as the weight, including any line
                // terminators or padding the scale sends.
                string strWeight = strValue;
                EargsMessageReceives newMessageEventArgs = new EargsMessageReceives(MESSAGE_KEY, strWeight);
                TriggerMessageReceivedEvent(this, newMessageEventArgs);
            }
            catch (Exception ex)
            {
                Logger.LogError("SerialPort_DataReceived()", "【MessageClient】： DataReceived error： " + ex.ToString());
            }
        }

        /// <summary>
        /// Writes the backing fields directly. Each read runs in order, so an exception leaves the
        /// earlier fields updated and the later ones at their previous values.
        /// </summary>
        public void ReadConfiguration()
        {
            string strModuleName = "JsonAccessClient.ReadConfguration";
            
            //从配置文件读取串口参数
            try
            {
                baudRate = ConfigHelper.GetConfigInt(serverKey + SERIAL_BAUD_RATE);
                portName = ConfigHelper.GetConfigString(serverKey + SERIAL_PORT_NAME);
                dataBit = ConfigHelper.GetConfigInt(serverKey + SERIAL_DATA_BIT);
            }
            catch (Exception ex)
            {
                Logger.LogError(strModuleName, "【MessageProSerialPort】： Read Configuration Failed : Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// sendContent (发送内容)
        /// </summary>
        /// <param name="sendBuffer"></param>
        /// <returns></returns>
        public int SendContent(byte[] sendBuffer)
        {
            // Result codes are 0 for sent, 1 for a null or empty buffer, 2 for a closed port, and
            // 3 when the write throws.
            int retValue = 0;
            if (sendBuffer == null || sendBuffer.Length == 0)
            {
                retValue = 1; //发送消息为空
            }
            else if (serialPort.IsOpen == false)
            {
                retValue = 2; // 串口未打开
            }
            else
            {
                // With the default SerialPort settings, Encoding is ASCII and NewLine is "\n". The
                // bytes are decoded to text, then re-encoded with a newline appended.
                try
                {
                    // The caller's buffer is written as one line.
                    serialPort.WriteLine(serialPort.Encoding.GetString(sendBuffer));
                    retValue = 0; //发送成功
                }
                catch (Exception e)
                {
                    retValue = 3; //发送失败
                }
            }

            return retValue;
        }

        /// <summary>
        /// The null check skips dispatch when nothing is subscribed. Invocation itself is delegated
        /// to EventHandlerTrigger.
        /// </summary>
        private void TriggerMessageReceivedEvent(Object sender, EargsMessageReceives args)
        {
            if (OnMessageEvent != null)
            {
                EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
            }
        }



        /// <summary>
        /// Returns true only after at least one frame has been received since Init; an open port
        /// with no traffic yields false.
        /// </summary>
        public bool IsSerialConnect()
        {
            if (serialPort != null && isSerialOpened)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

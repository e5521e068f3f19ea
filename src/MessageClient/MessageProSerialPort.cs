/*
 * Reads scale weights from a serial port as fixed 12-byte ASCII records and raises each as a text
 * message event. ReadConfiguration loads baud rate, port name and data bits. Init applies them,
 * opens the port, hooks SerialPort_DataReceived and sends the scale command from RenbeviaParams.
 * Each DataReceived event reads one 12-byte record and raises OnMessageEvent under MESSAGE_KEY.
 * isSerialOpened is set false in Init and true at the first received data, so IsSerialConnect
 * reports that data has arrived rather than that the port is open.
 */
using System;
using System.IO.Ports;
using System.Text;
using AlleRel.Common;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Common.Threads;
using AlleRel.MessageEargs;

namespace AlleRel.MessageClient
{
    /// <summary>
    /// 提供电子秤使用的串口连接功能
    /// </summary>
    class MessageProSerialPort
    {
        #region Constants
        private int baudRate;
        private string portName;
        private int dataBit;
        private int stopBit;

        private const String SERIAL_BAUD_RATE = "SerialBaudRate";
        private const String SERIAL_PORT_NAME = "SerialPortName";
        private const String SERIAL_DATA_BIT = "SerialDataBit";
        /// <summary>
        /// Used both as the DataReceived threshold and as the size of each record read; a record is
        /// exactly this many bytes.
        /// </summary>
        private const Int32 SERIAL_BUFFER_SIZE = 12;
        #endregion

        #region 字段
        /// <summary>
        /// Created with the object; Init applies the settings to it before opening.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Prefix for the configuration keys, so ReadConfiguration looks up "ScaleSerialBaudRate",
        /// "ScaleSerialPortName" and "ScaleSerialDataBit".
        /// </summary>
        private String serverKey = "Scale"; //全局Appsetting.config的key值

        #endregion

        #region 属性

        private Boolean isSerialOpened = false;
        private float packWeight;
        public const string MESSAGE_KEY = "ScaleWeight";

        #endregion

        #region 事件

        public event EventHandler<EargsMessageReceives> OnMessageEvent;
        #endregion
        #region 构造函数


        private static MessageProSerialPort instance;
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

        private MessageProSerialPort()
        {
        }
        #endregion

        public int BaudRate {
            get
            {
                return baudRate;
            }

            set
            {
                baudRate = value;
            }
        }
        public string PortName
        {
            get
            {
                return portName;
            }

            set
            {
                portName = value;
            }
        }
        public int DataBit
        {
            get
            {
                return dataBit;
            }

            set
            {
                dataBit = value;
            }
        }

        public SerialPort SerPort
        {
            get
            {
                return serialPort;
            }
        }

        #region Public Methods

        /// <summary>
        /// The properties must already hold valid values, normally from ReadConfiguration. Settings
        /// are applied before Open, and the handler is attached before the command is sent. If Open
        /// throws, for example for a missing port, the rest is skipped and the error is only
        /// logged.
        /// </summary>
        public void Init()
        {
            try
            {
                serialPort.PortName = PortName;
                serialPort.BaudRate = BaudRate;
                serialPort.DataBits = DataBit;
                // DataReceived fires once at least 12 bytes wait in the input buffer.
                serialPort.ReceivedBytesThreshold = SERIAL_BUFFER_SIZE;
                serialPort.Open();
                isSerialOpened = false;
                serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                // The return code of SendContent is ignored here.
                SendContent(RenbeviaParams.Instance.ScaleCommandContent);
            }
           catch (Exception ex)
            {
                Logger.LogError("JsonAccessProClient.Init()", "【MessageClient】： Init Error--ex ： " + ex.Message);
            }
        }  

        /// <summary>
        /// SerialPort raises this on a secondary thread, not the thread that called Init.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (!isSerialOpened)
                {
                    isSerialOpened = true;
                }

                // Read may return fewer than 12 bytes, so it reads on until the whole reading is
                // in and no position is left as a NUL character in the weight text.
                byte[]  buffer = new byte[SERIAL_BUFFER_SIZE];
                int count = 0;
                // Read blocks until at least one byte is available, so the loop ends once 12 bytes
                // are in. Any bytes beyond them stay buffered for the next event.
                while (count < SERIAL_BUFFER_SIZE)
                {
                    count += serialPort.Read(buffer, count, SERIAL_BUFFER_SIZE - count);
                }
                // ASCII decoding turns any byte above 0x7F into '?'. The 12 characters are passed
                // on unparsed, with whatever padding or terminators the scale sends.
                string weight = new ASCIIEncoding().GetString(buffer);
                EargsMessageReceives args = new EargsMessageReceives(MESSAGE_KEY,weight);
                TriggerMessageReceivedEvent(this, args);
            }
            catch (Exception ex)
            {
                Logger.LogError("SerialPort_DataReceived()", "【MessageClient】： DataReceived error： " + ex.ToString());
            }
        }

        public void ReadConfiguration()
        {
            String MethodName = "JsonAccessClient.ReadConfguration";
            try
            {
                // A failed lookup leaves that field and the ones after it unchanged.
                baudRate = ConfigHelper.GetConfigInt(serverKey + SERIAL_BAUD_RATE);
                portName = ConfigHelper.GetConfigString(serverKey + SERIAL_PORT_NAME);
                dataBit = ConfigHelper.GetConfigInt(serverKey + SERIAL_DATA_BIT);
            }
            catch (Exception ex)
            {
                Logger.LogError(MethodName, "【MessageProSerialPort】： Read Configuration Failed : Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 when written, 1 for a null or empty buffer, 2 when the port is closed and 3
        /// when writing throws.
        /// </summary>
        public int SendContent(byte[] sendBuffer)
        {
            if ((sendBuffer == null) || (sendBuffer.Length == 0))
            {
                return 1;
            }
            //仓库key可以作为入参
            if (!serialPort.IsOpen)
            {
                return 2;
            }
            try
            {
                // The bytes are turned back into text with the port's encoding, ASCII by default.
                // WriteLine appends the port's NewLine, a line feed by default.
                serialPort.WriteLine(serialPort.Encoding.GetString(sendBuffer));
                return 0;
            }
            catch (Exception)
            {               
                // The exception is discarded without logging.
                return 3;
            }
        }
        #endregion

        #region Event Methods
        private void TriggerMessageReceivedEvent(object sender, EargsMessageReceives args)
        {
            if (OnMessageEvent != null)
                EventHandlerTrigger.TriggerEvent<EargsMessageReceives>(OnMessageEvent, sender, args);
        }
        #endregion
        public bool IsSerialConnect()
        {
            // serialPort is assigned once at construction and never replaced, so the result
            // follows isSerialOpened alone.
            if (serialPort != null && isSerialOpened)
            {
                return true;
            }
            return false;
        }
    }
}

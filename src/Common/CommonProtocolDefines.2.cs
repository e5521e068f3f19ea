/*
 * Shared protocol constants for the sorting messages: attribute names used as keys in message
 * bodies, byte values for reply headers and commands, and sizes and slot numbers for packing or
 * reading message buffers. Nothing here runs on its own; other code reads these values when
 * building or parsing messages.
 */
using System;
namespace AlleRel.Common
{
    /// <summary>
    /// Members declared const are copied into the code that uses them at compile time, so changing
    /// one here needs every consuming project rebuilt.
    /// </summary>
    public class CommonProtocolDefines
    {
        //内件无码
        public const String PROTOCOL_BARCODE_APPEND = "                 ";

        /// <summary>
        /// Declared static rather than const or readonly, so this one array object is shared by
        /// every user. Writing into its elements changes the header for all callers.
        /// </summary>
        public static byte[] REPLY_HEADER = new byte[] { 0x02, 0x01 };

        /// <summary>
        /// Command byte value, held next to the sizes below that describe where fields sit in a
        /// buffer.
        /// </summary>
        public const byte COMMAND_0X03_GET_RESULT = 0x03;

        //消息体中的参数名称（
        //此参数为快件的条码
        public const string ATTR_MESSAGE_BARCODE = "barcode";

        //消息体参数，消息内容
        public const string ATTR_MESSAGE_RECEIVE_CONTENT = "content";
        //消息体参数，生成此消息体的时间
        public const string ATTR_MESSAGE_RECEIVE_DATE = "date";
        //消息体参数，回应消息时的处理结果
        public const string ATTR_MESSAGE_RESULT = "result";
        /// <summary>
        /// Message-body key for the sorter connection status. Like every ATTR_ key, it must be
        /// spelled identically wherever the body is written or read.
        /// </summary>
        public const string ATTR_MESSAGE_SORTER_CONNECT_STATUS = "sorterConnect";

        //此参数为小车的ID，取值范围在0~3之间
        public const string ATTR_MESSAGE_CAR_ID = "carId";

        //消息体参数，与服务器进行通讯的连接Id，此参数重复定义！
        public const string ATTR_MESSAGE_CONNECTION_ID = "connId";

        //消息内容的总长度
        public const string ATTR_MESSAGE_CONTENT_LENGTH = "contentLen";

        //滑块小车跨越的跨桥号
        public const string ATTR_MESSAGE_DROPPED_SLOT_ID = "droppedSlot";


        //邮件类型
        public const string ATTR_MESSAGE_MAIL_TYPE = "mailType";

        //工作场地ID
        public const string ATTR_MESSAGE_WORK_SPACE_CODE = "workspace";
        
        //系统时间
        public const string SYSTEM_TIME = "SystemTime";
        //消息体参数，消息处理期间发生的错误信息
        public const string ATTR_MESSAGE_ERROR_INFO = "errorInfo";

        #region 场地批次一觉定义的属性

        //逻辑格口编号
        public const string ATTR_MESSAGE_LOGIC_SLOT = "logicSlot";

        //逻辑格口名称
        public const string ATTR_MESSAGE_LOGIC_SLOT_NAME = "logicSlotName";

        //物理格口编号
        public const string ATTR_MESSAGE_PHYSICAL_SLOT = "physicalSlot";

        //物理格口名称
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_NAME = "slotName";

        //物理格口类型
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_TYPE = "slotType";

        //物理格口当前数量
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_CURRENT_NUM = "currentNum";

        //物理格口最大数量
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_MAX_NUM = "maxNum";

        //物理格口是否锁定
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_IS_LOCKED = "isLocked";

        //物理格口运行状态
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_ERROR_CODE = "errorCode";


        //物理格口累计数量
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_TOTAL_NUM = "totalNum";

        //发送给快件编号
        public const string ATTR_MESSAGE_FACTUAL_SLOT_ID = "factualSlotId";

        /// <summary>
        /// Message-body key for the arrive code, kept in the same group as the slot attributes.
        /// </summary>
        public const string ATTR_MESSAGE_ARRIVE_CODE = "arriveCode";

        #endregion

        // 不存在的值
        public const string NONE_DEFINE = "NONE";

        /// <summary>
        /// 空值
        /// </summary>
        public const string NULL_DEFINE = "null";

        //服务器版本
        public const string ATTR_MESSAGE_SERVER_VERSION = "serverVersion";

        //对于条码编码长度13（12位数字+1位校验码）
        public const Int32 PROTOCOL_BARCODE_LENGTH = 13;

        //小车编号长度
        public const Int32 PROTOCOL_CAR_ID_SIZE = 2;

        //命令位
        public const Int32 PROTOCOL_COMMAND_POSITION = 2;

        //报文内容中，序号长度，序号为1个字节
        public const Int32 PROTOCOL_SERIAL_NUMBER_BUFFER_SIZE = 1;

        //报文内容中，表示格口的字节数
        public const Int32 PROTOCOL_SLOT_BUFFER_SIZE = 2;

        //数学：设置格口被锁定
        public const Int32 PROTOCOL_SLOT_IS_LOCKED = 1;
        //数学：设置格口未被锁定
        public const Int32 PROTOCOL_SLOT_IS_UNLOCKED = 0;

        //常量，当前工作场地实际格口数为： 87
        public const Int32 PHYSICAL_SLOT_NUMBER = 87;

        //专门用于丢包的格口号
        public const Int32 PROTOCOL_TRASH_SLOT_ID = 9996;
    }
}

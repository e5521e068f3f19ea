/*
 * Shared constants. They are text keys under which message attributes are stored, two literal
 * placeholder words, and sizes, positions and flag values used by byte-level message handling.
 */
namespace AlleRel.Common
{
    public class CommonProtocolDefines
    {
        /// <summary>
        /// These strings are the keys themselves, so renaming a constant is harmless, but changing
        /// its value changes the key that every reader and writer uses.
        /// </summary>
        public const string ATTR_MESSAGE_ARRIVE_CODE = "arriveCode";
        public const string ATTR_MESSAGE_BARCODE = "barcode";
        public const string ATTR_MESSAGE_CAR_ID = "carId";
        public const string ATTR_MESSAGE_CONNECTION_ID = "connId";

        public const string ATTR_MESSAGE_CONTENT_LENGTH = "contentLen";

        public const string ATTR_MESSAGE_DROPPED_SLOT_ID = "droppedSlot";
        public const string ATTR_MESSAGE_ERROR_INFO = "errorInfo";
        public const string ATTR_MESSAGE_LOGIC_SLOT = "logicSlot";
        public const string ATTR_MESSAGE_LOGIC_SLOT_NAME = "logicSlotName";
        public const string ATTR_MESSAGE_MAIL_TYPE = "mailType";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT = "physicalSlot";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_CURRENT_NUM = "currentNum";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_ERROR_CODE = "errorCode";
        public const string ATTR_MESSAGE_FACTUAL_SLOT_ID = "factualSlotId";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_IS_LOCKED = "isLocked";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_MAX_NUM = "maxNum";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_NAME = "slotName";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_TOTAL_NUM = "totalNum";
        public const string ATTR_MESSAGE_PHYSICAL_SLOT_TYPE = "slotType";

        public const string ATTR_MESSAGE_RECEIVE_CONTENT = "content";
        public const string ATTR_MESSAGE_RECEIVE_DATE = "date";



        public const string ATTR_MESSAGE_RESULT = "result";

        public const string ATTR_MESSAGE_SERVER_VERSION = "serverVersion";

        public const string ATTR_MESSAGE_SORTER_CONNECT_STATUS = "sorterConnect";
        public const string ATTR_MESSAGE_WORK_SPACE_CODE = "workspace";
        /// <summary>
        /// Typed as byte, unlike the int sizes below, so it compares directly with a byte taken
        /// from a buffer.
        /// </summary>
        public const byte COMMAND_0X03_GET_RESULT = 3;
        /// <summary>
        /// Both are ordinary text values, so comparing against them is a string comparison,
        /// distinct from testing for a null reference.
        /// </summary>
        public const string NONE_DEFINE = "NONE";
        public const string NULL_DEFINE = "null";
        public const int PHYSICAL_SLOT_NUMBER = 87;
        public const string PROTOCOL_BARCODE_APPEND = "                 ";
        public const int PROTOCOL_BARCODE_LENGTH = 13;
        public const int PROTOCOL_CAR_ID_SIZE = 2;
        public const int PROTOCOL_COMMAND_POSITION = 2;
        public const int PROTOCOL_SERIAL_NUMBER_BUFFER_SIZE = 1;
        public const int PROTOCOL_SLOT_BUFFER_SIZE = 2;
        public const int PROTOCOL_SLOT_IS_LOCKED = 1;
        public const int PROTOCOL_SLOT_IS_UNLOCKED = 0;
        /// <summary>
        /// An array cannot be const, so this header is a static field; the one array instance is
        /// shared by every reader, and a change to its elements is seen everywhere.
        /// </summary>
        public  static byte[] REPLY_HEADER = new byte[] { 2, 1 };
        public const int PROTOCOL_TRASH_SLOT_ID = 0x270c;
        public const string SYSTEM_TIME = "SystemTime";
    }
}

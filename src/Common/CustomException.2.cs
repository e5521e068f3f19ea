/*
 * An application exception that carries a severity of type ExceptionType and an optional detail
 * text in addition to the base message. The one-argument constructor defaults the severity to
 * Warn, and DetailMessage stays null unless the three-argument constructor or the setter supplies
 * it.
 */
using System;

namespace AlleRel.Common
{
    /// <summary>
    /// 自定义异常！
    /// </summary>
    public class CustomException : ApplicationException
    {
        private ExceptionType _Type;
        private String _DetailMessage;

        public ExceptionType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public String DetailMessage
        {
            set { _DetailMessage = value; }
            get { return _DetailMessage; }
        }


        public CustomException(string message) : base(message)
        {
            // Without an explicit severity, Warn is assumed.
            Type = ExceptionType.Warn;
        }

        public CustomException(String message, ExceptionType type)
            : base(message)
        {
            this.Type = type;
        }

        public CustomException(String message, ExceptionType type, String detailMessage)
            : base(message)
        {
            this.Type = type;
            this.DetailMessage = detailMessage;
        }
    }
}

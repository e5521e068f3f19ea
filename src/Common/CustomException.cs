/*
 * An application exception that carries an ExceptionType severity and an optional detail text
 * beside the base message; the three constructors differ only in which of these they set.
 */
using System;
namespace AlleRel.Common
{
    /// <summary>
    /// 自定义异常
    /// </summary>
    public class CustomException:System.ApplicationException
    {
        #region 属性

        /// <summary>
        /// Backing field for Type, which has a public setter, so the severity can still change
        /// after construction.
        /// </summary>
        private ExceptionType _Type;
        public ExceptionType Type
        {
            set { _Type = value; }
            get { return _Type; }
        }

        /// <summary>
        /// Stays null unless the three-argument constructor or the setter supplies it, so readers
        /// must allow for null.
        /// </summary>
        private string _DetailMessage;
        public string DetailMessage
        {
            set { _DetailMessage = value; }
            get { return _DetailMessage; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">异常信息</param>
        public CustomException(string message)
            : base(message)
        {
            Type = ExceptionType.Warn;//默认为警告
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">异常信息</param>
        /// <param name="type">异常类型</param>
        public CustomException(string message, ExceptionType type)
            : base(message)
        {
            Type = type;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">异常信息</param>
        /// <param name="type">异常类型</param>
        /// <param name="detailMessage">详细信息</param>
        public CustomException(string message, ExceptionType type, string detailMessage)
            : base(message)
        {
            // The detail is kept apart from the message passed to the base class, so it does not
            // appear in the base exception text.
            Type = type;
            DetailMessage = detailMessage;
        }
        #endregion


    }
}

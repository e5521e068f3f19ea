using AlleRel.Common.Log;

namespace AlleRel.Common
{
    /// <summary>
    /// Severity of a logged event. Info is not an error.
    /// </summary>
    public enum ExceptionType
    {
        /// <summary>
        /// 信息（不属于异常）
        /// </summary>
        Info,

        /// <summary>
        /// 警告
        /// </summary>
        Warn,

        /// <summary>
        ///Error 错误
        /// </summary>
        Error
    }

   

}

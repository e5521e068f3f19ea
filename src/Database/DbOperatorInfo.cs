using System;

namespace AlleRel.Database
{
    /// <summary>
    /// Name and state of a connection, with the state held as text rather than ConnectionState.
    /// </summary>
    public class DbOperatorInfo
    {
        /// <summary>
        /// 连接的名称
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 连接的状态
        /// </summary>
        public String State { get; set; }
    }
}

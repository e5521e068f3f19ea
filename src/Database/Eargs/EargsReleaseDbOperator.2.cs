/*
 * Event data carrying the name of a database operator when it is released.
 */
using System;

namespace AlleRel.Database.Eargs
{
    /// <summary>
    /// 释放数据库连接触发事件
    /// </summary>
    public class EargsReleaseDbOperator : EventArgs
    {
        public EargsReleaseDbOperator() { }

        public string OperatorName { get; set; }//更改连接的状态
    }
}

/*
 * Event data carrying the name of a database operator when it is obtained.
 */
using System;

namespace AlleRel.Database.Eargs
{
    /// <summary>
    /// 获得dbOperator时触发事件
    /// </summary>
    public class EargsGetDbOperator : EventArgs
    {
        public EargsGetDbOperator() { }

        public string OperatorName { get; set; } //更改连接的名称
    }
}

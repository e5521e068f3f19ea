/*
 * Event arguments carrying a single operator name string; no other data travels with them.
 */
using System;

namespace AlleRel.Database.Eargs
{
    public class EargsReleaseDbOperator : EventArgs
    {
        /// <summary>
        /// 请求返回连接操作对象的对象的名称
        /// </summary>
        public string OperatorName { get; set; }
    }
}

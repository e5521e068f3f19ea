using System;

namespace AlleRel.Common.Eargs
{
    /// <summary>
    /// 数据库更新事件
    /// </summary>
    public class EargsDatabaseUpdate : EventArgs
    {
    }
}

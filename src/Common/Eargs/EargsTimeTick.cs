using System;

namespace AlleRel.Common.Eargs
{
    /// <summary>
    /// 定时器时间戳事件
    /// </summary>
    public class EargsTimeTick : EventArgs
    {
    }
}

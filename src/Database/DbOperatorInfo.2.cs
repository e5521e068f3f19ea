using AlleRel.Common.Log;
using AlleRel.Database.Eargs;
using System.Data.Common;

namespace AlleRel.Database
{
    //单个数据库连接类
    public class DbOperatorInfo
    {
        //构造方法
        public DbOperatorInfo() { }

        //连接名称
        public string Name { set; get; }

        //连接的状态
        public string State { set; get; }
    }
}

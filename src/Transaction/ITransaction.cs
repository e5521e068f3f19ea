/*
 * Implementations get their database access only through the DbOperatorFactory handed to Init.
 */
using AlleRel.Database;

namespace AlleRel.Transaction
{
    /// <summary>
    /// 事务接口：初始化、读取配置、关闭
    /// </summary>
    public interface ITransaction
    {
        void Init(DbOperatorFactory dbFactory);

        void ReadConfiguration();

        void ShutDown();
    }
}

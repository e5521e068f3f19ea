/*
 * The roles are numbered 0 to 2, so default(ProgramRole) is BAS.
 */
namespace AlleRel.Common
{
    /// <summary>
    /// 客户端程序角色，由登录应答的orgType和orgAirType决定
    /// </summary>
    public enum ProgramRole
    {
        BAS = 0,
        L0 = 1,
        L1 = 2
    }
}

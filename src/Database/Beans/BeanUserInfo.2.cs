namespace AlleRel.Database.Beans
{
    /// <summary>
    /// 用户登录表
    /// </summary>
    public class BeanUserInfo
    {
        /// <summary>
        /// One row of tb_user_info. clientprogramrole is stored as an integer.
        /// </summary>
        public int id { get; set; }  //id
        public string username { get; set; }  //用户名
        public string userpwd { get; set; }  //用户密码
        public string userid { get; set; }  //工号
        public string status { get; set; }  //账号状态
        public int clientprogramrole { get; set; }  //自动登录
    }
}

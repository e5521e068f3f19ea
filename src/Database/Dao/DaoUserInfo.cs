/*
 * Names the user table and its columns as string constants. When constructed, it keeps the camera
 * DbHelper from the DbManager singleton in a private field.
 */
namespace AlleRel.Database.Dao
{
    public class DaoUserInfo : DaoBaseClass
    {

        DbHelper dbHelper;

        /// <summary>
        /// Same text as DbManager.TABLE_USER_INFO, but the two are separate constants, so a change
        /// to one is not seen through the other.
        /// </summary>
        public const string DATABASE_TABLE_NAME = "tb_user_info";
        /// <summary>
        /// ID
        /// </summary>
        public const string COLUMN_ID = "id";
        /// <summary>
        /// useid
        /// </summary>
        public const string COLUMN_USERID = "userid";
        /// <summary>
        /// 用户名
        /// </summary>
        public const string COLUMN_USERNAME = "username";
        /// <summary>
        /// 用户密码
        /// </summary>
        public const string COLUMN_USERPWD = "userpwd";
        /// <summary>
        /// 用户状态
        /// </summary>
        public const string COLUMN_STATUS = "status";

        /// <summary>
        /// 用户程序权限
        /// </summary>
        public const string COLUMN_CLIENTPROGRAMROLE = "clientprogramrole";


        /// <summary>
        /// DbManager.Instance.Init must run first; before that, CameraDbHelper is null, and so is
        /// this field.
        /// </summary>
        public DaoUserInfo()
        {
            this.dbHelper = DbManager.Instance.CameraDbHelper;
        }
    }

}

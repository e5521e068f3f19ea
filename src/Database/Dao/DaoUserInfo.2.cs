/*
 * Data access for the tb_user_info table, exposing its table and column names as constants. It
 * holds a helper taken from DbManager at construction and defines no queries of its own.
 */
using System;
using AlleRel.Common.Log;

namespace AlleRel.Database.Dao
{
    /// <summary>
    /// 用户登录记录类
    /// </summary>
    public class DaoUserInfo : DaoBaseClass
    {

        private DbHelper dbHelper;

        public DaoUserInfo()
        {
            // Null if DbManager.Init has not yet run when this object is created.
            dbHelper = DbManager.Instance.CameraDbHelper;
        }
        public const String DATABASE_TABLE_NAME = "tb_user_info";

        public const string COLUMN_ID = "id";
        public const string COLUMN_USERID = "userid";
        public const string COLUMN_USERNAME = "username";
        public const string COLUMN_USERPWD = "userpwd";
        public const string COLUMN_STATUS = "status";
        public const string COLUMN_CLIENTPROGRAMROLE = "clientprogramrole";


    }
}

/*
 * A process-wide singleton holding the one configured database. ReadConfiguration loads the
 * provider name and connection string from the "Database" configuration section. Init then builds
 * the DbOperatorFactory and a DbHelper over it, and ShutDown passes shutdown on to the factory.
 * ReadConfiguration must run before Init, or the factory is initialised with null settings, and
 * CameraDbHelper stays null until Init succeeds. Failures in either step are logged, not thrown.
 */
using AlleRel.Common.Config;
using AlleRel.Common.Log;
using System;
using System.Configuration;

namespace AlleRel.Database
{
    public class DbManager
    {
        private String dbConnStrCamera;

        private DbOperatorFactory cameraDbFactory;
        private String dbCameraProvider;

        /// <summary>
        /// DbHelper prefixes its placeholders with this, giving names such as ?p0, ?c1 and ?w.
        /// </summary>
        public const string PARAMETER_OCCUPY_PREFIX = "?";//用于生成sql语句时占位符的前缀名称
        public const string TABLE_PACKET_INFO = "tb_packet_info";      //快递条码表
        public const string TABLE_USER_INFO = "tb_user_info";      //用户信息表

        public const string TABLE_BILL_INFO = "tb_bill_info";//几面称绑定的单子表

        public const string TABLE_SORT_PLAN = "tb_sort_plan"; //分拣计划表

        private static DbManager instance;

        /// <summary>
        /// 单例获取对象
        /// </summary>
        public static DbManager Instance
        {
            get
            {
                if (instance == null)
                {

                    instance = new DbManager();

                }
                return instance;
            }
        }

        private DbHelper cameraDbHelper;

        private DbManager()
        {
        }

        public void Init()
        {
            try
            {
                #region 初始化CAMERA数据库
                cameraDbFactory = new DbOperatorFactory();
                // The third argument names this factory "camera".
                cameraDbFactory.Init(this.dbConnStrCamera, this.dbCameraProvider, "camera");
                this.cameraDbHelper = new DbHelper(this.cameraDbFactory);
                #endregion
            }
            catch (Exception e)
            {
                Logger.LogError("DbManager.Init", e.Message);
            }

        }

        public void ReadConfiguration()
        {
            string pos = "DbManager.ReadConfiguration";
            try
            {
                // A missing section makes the cast yield null, so the member access throws; that
                // is logged and leaves both settings null.
                ConfigSectionDatabase configSectionDatabase =
                    (ConfigSectionDatabase)ConfigurationManager.GetSection("Database");

                //驱动
                this.dbCameraProvider = configSectionDatabase.Mysql.Provider;
                //数据库连接
                this.dbConnStrCamera = configSectionDatabase.Mysql.ConnectionStrCamera;

            }
            catch (Exception e)
            {
                Logger.LogError(pos, "读取配置文件失败！" + e.Message);
            }
        }

        public void ShutDown()
        {
            // Allows ShutDown before Init, or after a failed Init, without error.
            if (this.cameraDbFactory != null)
            {
                this.cameraDbFactory.ShutDown();
            }
        }

        public DbOperatorFactory CameraDbFactory
        {
            get
            {
                return cameraDbFactory;
            }
        }

        public DbHelper CameraDbHelper
        {
            get
            {
                return cameraDbHelper;
            }
        }
    }
}

/*
 * Process-wide entry point to the MySQL camera database. The expected order is ReadConfiguration,
 * which loads the provider name and connection string from the "Database" configuration section,
 * then Init, which builds the connection factory and the DbHelper that the Dao classes use, and
 * finally ShutDown. Both setup steps only log their errors, so after a failure CameraDbHelper
 * stays null and later database calls through it fail with a null reference.
 */
using AlleRel.Common;
using AlleRel.Common.Config;
using AlleRel.Common.Log;
using AlleRel.Database.Eargs;
using System;
using System.Configuration;


/// <summary>
/// 数据库管理，读取配置文件
/// </summary>
namespace AlleRel.Database
{
    public class DbManager
    {
        private string dbConnStrCamera;   //mysql数据库连接字符串
        private DbOperatorFactory cameraDbFactory;  //mysql相机数据库连接池工厂
        private string dbCameraProvider;   //mysql相机数据库访问驱动


        //参数占位符前缀
        public const string PARAMETER_OCCUPY_PREFIX = "?";

        //mysql相机数据库 表名
        public const string TABLE_PACKET_INFO = "tb_packet_info";  //内件扫描表
        /// <summary>
        /// The same table names also appear as DATABASE_TABLE_NAME in the Dao classes; both must
        /// change together.
        /// </summary>
        public const string TABLE_USER_INFO = "tb_user_info";  //用户记录表
        public const string TABLE_BILL_INFO = "tb_bill_info";  //内件信息表
        public const string TABLE_SORT_PLAN = "tb_sort_plan";  //分拣计划表

        private DbHelper cameraDbHelper; //mysql相机数据库Helper
        private static DbManager instance;

        public static DbManager Instance
        {
            get
            {
                // Created on first access; the private constructor prevents other instances from
                // being made elsewhere.
                if (instance == null)
                {
                    instance = new DbManager();
                }
                return instance;
            }
        }

        private DbManager()
        {
        }



        //初始数据库操作
        public void Init()
        {
            try
            {
                cameraDbFactory = new DbOperatorFactory();
                // Uses whatever ReadConfiguration stored; called before it, both arguments are
                // still null.
                cameraDbFactory.Init(dbConnStrCamera, dbCameraProvider, "camera");  //名称叫camera
                cameraDbHelper = new DbHelper(cameraDbFactory);
            }
            catch (Exception e)
            {
                Logger.LogError("DbManager.Init", e.Message);
            }
        }


        //读取配置文件
        public void ReadConfiguration()
        {
            string fname = "DbManager.ReadConfiguration";
            try
            {
                // Expects a "Database" section whose Mysql element supplies Provider and
                // ConnectionStrCamera. A missing section makes config null, and the resulting
                // error is logged.
                ConfigSectionDatabase config = (ConfigSectionDatabase)ConfigurationManager.GetSection("Database");
                dbCameraProvider = config.Mysql.Provider;
                dbConnStrCamera = config.Mysql.ConnectionStrCamera;
            }
            catch (Exception e)
            {
                Logger.LogError(fname, "读取配置文件失败！" + e.Message);
            }
        }

        /// <summary>
        /// 关闭数据库管理客户端！
        /// </summary>
        public void ShutDown()
        {
            if (cameraDbFactory != null)
            {
                // Does nothing if Init never created a factory.
                cameraDbFactory.ShutDown();   //关闭数据库连接池工厂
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

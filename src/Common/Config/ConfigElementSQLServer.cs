/*
 * Element read as the SQLServer child of ConfigSectionDatabase, with the required attributes
 * ConnectionStrPost and Provider; a missing one makes loading the section fail. Unlike the Mysql
 * and Oracle elements, this class is not sealed, so it can be subclassed.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// 单库SQL Server数据库连接配置
    /// </summary>
    public class ConfigElementSQLServer : ConfigurationElement
    {
        /// <summary>
        /// 获取连接SQL Server数据库的字符串
        /// </summary>
        [ConfigurationProperty("ConnectionStrPost", IsRequired = true)]
        public string ConnectionStrPost
        {
            get
            {
                return this["ConnectionStrPost"].ToString();
            }
            set
            {
                this["ConnectionStrPost"] = value;
            }
        }

        /// <summary>
        /// 获取连接SQL Server数据库的提供器
        /// </summary>
        [ConfigurationProperty("Provider", IsRequired = true)]
        public string Provider
        {
            get
            {
                return this["Provider"].ToString();
            }
            set
            {
                this["Provider"] = value;
            }
        }
    }
}

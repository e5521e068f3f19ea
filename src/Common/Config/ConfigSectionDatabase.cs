/*
 * Database section grouping three child elements, Mysql, SQLServer and Oracle, each mapped to its
 * own element class and each marked IsRequired. The getters read through the indexer and cast with
 * as, returning the element object the configuration system created for that name. That element's
 * own required attributes then apply when the section is loaded.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// 自定义数据库配置节
    /// </summary>
    public sealed class ConfigSectionDatabase : ConfigurationSection
    {
        /// <summary>
        /// 用来获取App.config配置文件中Mysql配置节的设定值
        /// </summary>
        /// <returns>App.config配置文件中Mysql配置节的设定值</returns>
        [ConfigurationProperty("Mysql", IsRequired = true)]
        public ConfigElementMysql Mysql
        {
            get
            {
                return this["Mysql"] as ConfigElementMysql;
            }
        }

        /// <summary>
        /// 用来获取App.config配置文件中SQLServer配置节的设定值
        /// </summary>
        /// <returns>App.config配置文件中SQLServer配置节的设定值</returns>
        [ConfigurationProperty("SQLServer", IsRequired = true)]
        public ConfigElementSQLServer SQLServer
        {
            get
            {
                return this["SQLServer"] as ConfigElementSQLServer;
            }
        }

        /// <summary>
        /// 用来获取App.config配置文件中Oracle配置节的设定值
        /// </summary>
        /// <returns>App.config配置文件中Oracle配置节的设定值</returns>
        [ConfigurationProperty("Oracle", IsRequired = true)]
        public ConfigElementOracle Oracle
        {
            get
            {
                return this["Oracle"] as ConfigElementOracle;
            }
        }
    }
}

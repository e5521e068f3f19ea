/*
 * Element read as the Oracle child of ConfigSectionDatabase. It has the same shape as the Mysql
 * element but stores its connection text under ConnectionString. Both attributes are required, so
 * loading fails when either is absent, and both are returned as text.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// Oracle数据库连接配置
    /// </summary>
    public sealed class ConfigElementOracle : ConfigurationElement
    {
        /// <summary>
        /// 获取连接Oracle数据库的字符串
        /// </summary>
        [ConfigurationProperty("ConnectionString", IsRequired = true)]
        public string ConnectionString
        {
            get
            {
                return this["ConnectionString"].ToString();
            }
            set
            {
                this["ConnectionString"] = value;
            }
        }

        /// <summary>
        /// 获取连接Oracle数据库的提供器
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

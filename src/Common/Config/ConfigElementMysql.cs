/*
 * Element read as the Mysql child of ConfigSectionDatabase. Both attributes, ConnectionStrCamera
 * and Provider, are required, so loading fails with a configuration error if either is absent.
 * Both getters return the stored value as text through ToString.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// Mysql数据库连接配置
    /// </summary>
    public sealed class ConfigElementMysql : ConfigurationElement
    {
        /// <summary>
        /// 获取连接Mysql数据库的字符串
        /// </summary>
        [ConfigurationProperty("ConnectionStrCamera", IsRequired = true)]
        public string ConnectionStrCamera
        {
            get
            {
                return this["ConnectionStrCamera"].ToString();
            }
            set
            {
                this["ConnectionStrCamera"] = value;
            }
        }

        /// <summary>
        /// 获取连接Mysql数据库的提供器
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

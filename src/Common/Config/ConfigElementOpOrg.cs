/*
 * Element read as the OpOrg child of ConfigSectionOpOrg, carrying the three required attributes
 * SerVerIP, OpOrgId and OpOrgCode. A missing attribute makes loading the section fail with a
 * configuration error. Each getter returns the stored value through ToString, so OpOrgId comes
 * back as text and any numeric use needs a conversion by the caller. The setters write through the
 * same indexer keys that the getters read.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// OpOrg自定义配置节
    /// </summary>
    public sealed class ConfigElementOpOrg : ConfigurationElement
    {
        /// <summary>
        /// App.config配置文件中OpOrg配置节下的属性SerVerIP的映射
        /// </summary>
        /// <returns>服务器IP地址</returns>
        [ConfigurationProperty("SerVerIP", IsRequired = true)]
        public string SerVerIP
        {
            get
            {
                return this["SerVerIP"].ToString();
            }
            set
            {
                this["SerVerIP"] = value;
            }
        }

        /// <summary>
        /// App.config配置文件中OpOrg配置节下的属性OpOrgId的映射
        /// </summary>
        /// <returns>营业点Id</returns>
        [ConfigurationProperty("OpOrgId", IsRequired = true)]
        public string OpOrgId
        {
            get
            {
                return this["OpOrgId"].ToString();
            }
            set
            {
                this["OpOrgId"] = value;
            }
        }

        /// <summary>
        /// App.config配置文件中OpOrg配置节下的属性OpOrgCode的映射
        /// </summary>
        /// <returns>营业点编码</returns>
        [ConfigurationProperty("OpOrgCode", IsRequired = true)]
        public string OpOrgCode
        {
            get
            {
                return this["OpOrgCode"].ToString();
            }
            set
            {
                this["OpOrgCode"] = value;
            }
        }
    }
}

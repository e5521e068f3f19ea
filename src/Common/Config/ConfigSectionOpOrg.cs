/*
 * Section that exposes one OpOrg child element, marked IsRequired; its server and organisation
 * attributes are read through ConfigElementOpOrg.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// OpOrg自定义节点配置类
    /// </summary>
    public sealed class ConfigSectionOpOrg : ConfigurationSection
    {
        /// <summary>
        /// 用来获取App.config配置文件中OpOrg配置节的设定值
        /// </summary>
        /// <returns>App.config配置文件中OpOrg配置节的设定值</returns>
        [ConfigurationProperty("OpOrg", IsRequired = true)]
        public ConfigElementOpOrg OpOrg
        {
            get
            {
                return this["OpOrg"] as ConfigElementOpOrg;
            }
        }
    }
}

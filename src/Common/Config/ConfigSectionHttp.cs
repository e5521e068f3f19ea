/*
 * Section that exposes one Url child element, marked IsRequired; the address itself is read as
 * Url.Value through ConfigElementHttpUrl.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// Http服务自定义节点配置类
    /// </summary>
    public sealed class ConfigSectionHttp : ConfigurationSection
    {
        /// <summary>
        /// 用来获取App.config配置文件中Url配置节的设定值
        /// </summary>
        /// <returns>App.config配置文件中Url配置节的设定值</returns>
        [ConfigurationProperty("Url", IsRequired = true)]
        public ConfigElementHttpUrl Url
        {
            get
            {
                return this["Url"] as ConfigElementHttpUrl;
            }
        }
    }
}

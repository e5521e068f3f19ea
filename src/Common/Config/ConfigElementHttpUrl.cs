/*
 * Holds the single required Value attribute of the Url element under ConfigSectionHttp. An entry
 * without it fails to load, and the getter returns the text as written.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    /// <summary>
    /// Http服务地址
    /// </summary>
    public sealed class ConfigElementHttpUrl : ConfigurationElement
    {
        /// <summary>
        /// App.config配置文件中Url配置节下的属性Value的映射
        /// </summary>
        /// <returns>Url地址</returns>
        [ConfigurationProperty("Value", IsRequired = true)]
        public string Value
        {
            get
            {
                return this["Value"].ToString();
            }
            set
            {
                this["Value"] = value;
            }
        }
    }
}

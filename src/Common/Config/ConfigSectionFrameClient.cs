/*
 * Section whose FrameClient entries sit directly inside it: the empty-named default collection
 * maps them to ConfigCollectionFrameClient without a wrapper element.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    public class ConfigSectionFrameClient : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ConfigCollectionFrameClient FrameClients
        {
            get
            {
                //[""]： 无属性，那么就直接写成空，默认取这个类，
                return (ConfigCollectionFrameClient)this[""];
            }
        }
    }
}

/*
 * Collection behind the FrameClient section: each child element named FrameClient is read into a
 * new ConfigElementFrameClient, and GetElementKey indexes the entries by their Id attribute.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    [ConfigurationCollection(typeof(ConfigElementFrameClient), AddItemName = "FrameClient")]
    public class ConfigCollectionFrameClient : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ConfigElementFrameClient();
        }
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as ConfigElementFrameClient).Id;
        }
    }
}

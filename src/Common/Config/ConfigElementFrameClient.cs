/*
 * Attributes of one FrameClient entry. Id is the key used by ConfigCollectionFrameClient. IP, Port
 * and ParserName are required attributes, so a missing one makes loading the section fail with a
 * configuration error. All four come back as strings, so Port must be converted by whoever uses
 * it.
 */
using System.Configuration;

namespace AlleRel.Common.Config
{
    public class ConfigElementFrameClient : ConfigurationElement
    {
        [ConfigurationProperty("Id", IsKey = true)]
        public string Id
        {
            get { return (string)this["Id"]; }
            set { this["Id"] = value; }
        }

        [ConfigurationProperty("IP", IsRequired = true)]
        public string IP
        {
            get { return this["IP"].ToString(); }
            set { this["IP"] = value; }
        }

        [ConfigurationProperty("Port", IsRequired = true)]
        public string Port
        {
            get { return this["Port"].ToString(); }
            set { this["Port"] = value; }
        }

        [ConfigurationProperty("ParserName", IsRequired = true)]
        public string ParserName
        {
            get { return this["ParserName"].ToString(); }
            set { this["ParserName"] = value; }
        }
    }
}

/*
 * Describes the client's configuration section listing the servers it can connect to, read through
 * System.Configuration. The section holds one collection whose entries are written as service
 * elements, each keyed by its name, with server required and port and protocol falling back to
 * defaults.
 */
using System.Configuration;

namespace Infusion.CommonUtilities.ConfigSections
{
    /// <summary>The client's settings section "infusion.client": the servers it knows.</summary>
    public class ClientConfigSection : ConfigurationSection
    {
        public const string SectionName = "infusion.client";

        /// <summary>
        /// AddItemName makes entries appear as service elements instead of the default add
        /// elements.
        /// </summary>
        [ConfigurationProperty("services", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(ConfigServices), AddItemName = "service")]
        public ConfigServices Services
        {
            get { return (ConfigServices)base["services"]; }
        }
    }

    public class ConfigServices : ConfigurationElementCollection
    {
        public ConfigService this[int index]
        {
            get { return (ConfigService)BaseGet(index); }
        }

        public void Add(ConfigService service)
        {
            BaseAdd(service);
        }

        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// The configuration system calls this for each service element it reads, before filling it
        /// from the attributes.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ConfigService();
        }

        /// <summary>
        /// Name is the key, so entries are told apart by name.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConfigService)element).Name;
        }
    }

    /// <summary>One server definition: a display name, the host, its port and protocol.</summary>
    public class ConfigService : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("server", IsRequired = true)]
        public string Server
        {
            get { return (string)this["server"]; }
            set { this["server"] = value; }
        }

        /// <summary>
        /// Port is kept as text; without the attribute it reads "14742".
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = "14742")]
        public string Port
        {
            get { return (string)this["port"]; }
            set { this["port"] = value; }
        }

        /// <summary>
        /// Without the attribute the protocol reads "TCP".
        /// </summary>
        [ConfigurationProperty("protocol", DefaultValue = "TCP")]
        public string Protocol
        {
            get { return (string)this["protocol"]; }
            set { this["protocol"] = value; }
        }
    }
}

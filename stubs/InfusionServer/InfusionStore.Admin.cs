// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace InfusionServer
{
    public partial class InfusionStore
    {
        /// <summary>Writes every table to the stream: a backup of the company database.</summary>
        public void Save(Stream stream)
        {
            var root = new XElement("InfusionStore");
            foreach (var table in _tables)
            {
                // Written as text first: an XDocument's own writer cannot take binary members (byte[]).
                var data = new StringBuilder();
                using (var writer = XmlWriter.Create(data, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    Serializer(table.Key).WriteObject(writer, table.Value);
                root.Add(new XElement("Table", new XAttribute("Type", table.Key.AssemblyQualifiedName), XElement.Parse(data.ToString())));
            }
            root.Save(stream);
        }

        /// <summary>Replaces every table with those of a backup read from the stream.</summary>
        public void Load(Stream stream)
        {
            var root = XElement.Load(stream);
            _tables.Clear();
            foreach (var table in root.Elements("Table"))
            {
                Type type = Type.GetType((string)table.Attribute("Type"), true);
                using (var reader = table.Elements().First().CreateReader())
                    _tables[type] = Serializer(type).ReadObject(reader);
            }
        }

        /// <summary>Empties the tables of the data objects of the given type names.</summary>
        public void Purge(params string[] typeNames)
        {
            foreach (var table in _tables.Where(t => typeNames.Contains(t.Key.Name)))
                ((IList)table.Value).Clear();
        }

        private static DataContractSerializer Serializer(Type rowType)
        {
            return new DataContractSerializer(typeof(List<>).MakeGenericType(rowType));
        }
    }
}

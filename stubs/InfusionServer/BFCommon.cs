// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Infusion.BFProxy;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFCommon : IBFCommon
    {
        private readonly Server _server;

        public BFCommon(Server server)
        {
            _server = server;
        }

        public string CreateTemporaryFile()
        {
            return Path.GetTempFileName();
        }

        public void SaveFileFromStreamAppend(MemoryStream stream, string folder, string fileName)
        {
            ResourceManagementHelper.SaveFileFromStreamAppend(stream, folder, fileName);
        }

        public long GetFileLength(string fileName)
        {
            return new FileInfo(fileName).Length;
        }

        public void SaveResourceFromFileStream(string folder, string fileName)
        {
            DOResource resource;
            using (var stream = File.OpenRead(Path.Combine(folder, fileName)))
                resource = (DOResource)new DataContractSerializer(typeof(DOResource)).ReadObject(stream);
            var resources = _server.Store.Table<DOResource>();
            if (resource.ResourceID == 0)
                resource.ResourceID = resources.Select(r => r.ResourceID).DefaultIfEmpty().Max() + 1;
            resources.RemoveAll(r => r.ResourceID == resource.ResourceID);
            resources.Add(resource);
        }
    }
}

// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.IO;
using Infusion.BFProxy;

namespace InfusionServer
{
    public partial class BFAdmin : IBFAdmin
    {
        private readonly Server _server;

        public BFAdmin(Server server)
        {
            _server = server;
        }

        public MemoryStream GetFileFromStream(string folder, string fileName, int length, long offset)
        {
            using (var file = File.OpenRead(Path.Combine(folder, fileName)))
            {
                var buffer = new byte[length];
                file.Position = offset;
                int read = file.Read(buffer, 0, length);
                // Its buffer is readable (GetBuffer), as the stream of a service call's answer is.
                return new MemoryStream(buffer, 0, read, false, true);
            }
        }

        public Version GetServiceVersion()
        {
            return _server.Version;
        }

        public string GetCurrentDatabaseName()
        {
            return _server.CurrentSession.CurrentDatabase.PhysicalDatabaseName;
        }

        public string GetServerMachineName()
        {
            return Environment.MachineName;
        }

        public string GetServerInstallPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}

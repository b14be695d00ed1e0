/*
 * ClientAdmin binds to IBFAdmin through ClientBase and forwards every call to Channel. The other
 * ClientAdmin parts add more forwarders of the same kind. The methods here read server facts: the
 * service version, the current database name, the machine name and the install path, plus a stream
 * read that takes a length and an offset.
 */
using System;
using System.IO;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientAdmin : ClientBase<IBFAdmin>, IBFAdmin
    {
        /// <summary>
        /// The base constructor looks up IBFAdmin on server and throws InvalidOperationException if
        /// it is absent, so each method here can use Channel without a null check.
        /// </summary>
        public ClientAdmin(IServiceProvider server) : base(server) { }

        public MemoryStream GetFileFromStream(string folder, string fileName, int length, long offset)
        {
            return Channel.GetFileFromStream(folder, fileName, length, offset);
        }

        public Version GetServiceVersion()
        {
            return Channel.GetServiceVersion();
        }

        public string GetCurrentDatabaseName()
        {
            return Channel.GetCurrentDatabaseName();
        }

        public string GetServerMachineName()
        {
            return Channel.GetServerMachineName();
        }

        public string GetServerInstallPath()
        {
            return Channel.GetServerInstallPath();
        }
    }
}

/*
 * Binds ClientCommon to IBFCommon through ClientBase and forwards the temporary-file and
 * file-stream calls. The other ClientCommon parts add report, note, email and admin forwarders.
 */
using System;
using System.IO;
using Infusion.BFProxy;

namespace Infusion.BFClient
{
    public partial class ClientCommon : ClientBase<IBFCommon>, IBFCommon
    {
        public ClientCommon(IServiceProvider server) : base(server) { }

        public string CreateTemporaryFile()
        {
            return Channel.CreateTemporaryFile();
        }

        /// <summary>
        /// The stream, folder and file name go to Channel unchanged. This wrapper neither rewinds
        /// nor disposes the stream.
        /// </summary>
        public void SaveFileFromStreamAppend(MemoryStream stream, string folder, string fileName)
        {
            Channel.SaveFileFromStreamAppend(stream, folder, fileName);
        }

        public long GetFileLength(string fileName)
        {
            return Channel.GetFileLength(fileName);
        }

        public void SaveResourceFromFileStream(string folder, string fileName)
        {
            Channel.SaveResourceFromFileStream(folder, fileName);
        }
    }
}

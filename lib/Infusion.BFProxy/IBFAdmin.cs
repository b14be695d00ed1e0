using System;
using System.IO;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>Reads length bytes of the server file from the offset.</summary>
        MemoryStream GetFileFromStream(string folder, string fileName, int length, long offset);

        Version GetServiceVersion();

        string GetCurrentDatabaseName();

        string GetServerMachineName();

        string GetServerInstallPath();
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Infusion.BFClient
{
    public partial interface IClientHelper
    {
        /// <summary>The names of the backup files in a folder of this (the client's) machine.</summary>
        List<string> GetBackupFilesClientSide(string folder);
    }

    public partial class ClientHelper
    {
        public List<string> GetBackupFilesClientSide(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<string>();
            return Directory.GetFiles(folder)
                .Where(f => f.EndsWith(".zip") || f.EndsWith(".bak"))
                .Select(Path.GetFileName).OrderBy(f => f).ToList();
        }
    }
}
